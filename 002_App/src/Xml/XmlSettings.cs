using System.Text;
using System.Xml;
namespace Xml;

/// <summary>
/// The reader and writer settings every document and fragment of the project files is read and
/// written with. Each call gives a fresh copy, so callers may change theirs.
/// </summary>
internal static class XmlSettings
{
	/// <summary>
	/// Whitespace and comments are skipped, so element readers see only elements and text; DTDs
	/// are refused.
	/// </summary>
	public static XmlReaderSettings ReaderSettings => new XmlReaderSettings
	{
		IgnoreWhitespace = true,
		IgnoreComments = true,
		IgnoreProcessingInstructions = true,
		DtdProcessing = DtdProcessing.Prohibit,
		CloseInput = false
	};

	/// <summary>
	/// Indented UTF-8 without a byte order mark.
	/// </summary>
	public static XmlWriterSettings WriterSettings => new XmlWriterSettings
	{
		Indent = true,
		Encoding = new UTF8Encoding(false),
		CloseOutput = false
	};

	/// <summary>
	/// As WriterSettings, without the XML declaration, for fragments that are read back at once.
	/// </summary>
	public static XmlWriterSettings FragmentWriterSettings => new XmlWriterSettings
	{
		Indent = true,
		Encoding = new UTF8Encoding(false),
		OmitXmlDeclaration = true,
		CloseOutput = false
	};
}
