/*
 * Keeps an items document's archive files in memory. Each entry created for writing gets its own
 * MemoryStream under a unique path, and WriteToXml embeds the non-empty ones as binary data under
 * a Files element. PrepareFromXml reads such an element back into a name-to-bytes table, which
 * OpenReadStream checks before looking for files under the base directory.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ComponentExtensions;
using Xml;
namespace Calendars;

internal class MemoryFileArchive : IArchiveStore
{
	/// <summary>
	/// Returns the one stream it was built with, so every OpenWriteStream call on an entry writes
	/// to that same stream.
	/// </summary>
	private class MemoryArchiveEntry : IArchiveEntry
	{
		private string name;

		private Stream stream;

		public string Name => name;

		public MemoryArchiveEntry(string name, Stream stream)
		{
			this.name = name;
			this.stream = stream;
		}

		public Stream OpenWriteStream()
		{
			return stream;
		}
	}

	/// <summary>
	/// When false, entries write to Stream.Null and nothing is recorded, so WriteToXml has nothing
	/// to emit.
	/// </summary>
	private readonly bool keepStreams;

	private readonly string baseDirectory;

	private const string FilesElementName = "Files";

	private Dictionary<string, MemoryStream> writtenStreams = new Dictionary<string, MemoryStream>();

	private Dictionary<string, byte[]> loadedFiles = new Dictionary<string, byte[]>();

	public MemoryFileArchive(bool keepStreams, string baseDirectory)
	{
		this.keepStreams = keepStreams;
		this.baseDirectory = baseDirectory;
	}

	public MemoryFileArchive()
		: this(true, null)
	{
	}

	public IArchiveEntry CreateEntry(string path)
	{
		path = Steps2.PathNormalizer.NormalizePath(path);
		string directoryName = Path.GetDirectoryName(path);
		string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(path);
		string extension = Path.GetExtension(path);
		string text = path;
		int num = 1;
		// Finds a free key by numbering the file name: if "a.png" is taken it tries "a1.png", then
		// "a2.png", until one is unused.
		while (directoryName != null && writtenStreams.ContainsKey(text))
		{
			text = Path.Combine(directoryName, fileNameWithoutExtension + num.ToString() + extension);
			num++;
		}
		Stream stream;
		if (keepStreams)
		{
			MemoryStream memoryStream = new MemoryStream();
			writtenStreams[text] = memoryStream;
			stream = memoryStream;
		}
		else
		{
			stream = Stream.Null;
		}
		return new MemoryArchiveEntry(text, stream);
	}

	public Stream OpenReadStream(string name)
	{
		// Files loaded by PrepareFromXml win over files on disk; null is returned when neither
		// source has the name.
		if (loadedFiles.TryGetValue(name, out byte[] value))
		{
			return new MemoryStream(value);
		}
		if (baseDirectory != null)
		{
			string path = Path.Combine(Steps2.PathNormalizer.ToPlatformPath(baseDirectory), Steps2.PathNormalizer.ToPlatformPath(name));
			if (File.Exists(path))
			{
				return StreamTransforms.Unwrap(File.OpenRead(path));
			}
		}
		return null;
	}

	/// <summary>
	/// Lists only names loaded from XML, not entries written through CreateEntry.
	/// </summary>
	public IEnumerable<string> AvailableStreams => loadedFiles.Keys;

	public void WriteToXml(XmlWriter writer)
	{
		// With no written entries no Files element appears at all; if entries exist but all are
		// empty, an empty Files element is still written.
		if (writtenStreams.Count <= 0)
		{
			return;
		}
		writer.WriteStartElement("Files");
		foreach (KeyValuePair<string, MemoryStream> item in writtenStreams)
		{
			byte[] array = item.Value.ToArray();
			if (array != null && array.Length != 0)
			{
				writer.WriteStartElement("File");
				writer.WriteAttributeString("Name", item.Key);
				XmlFormatter.WriteBinaryData(writer, array);
				writer.WriteEndElement();
			}
		}
		writer.WriteEndElement();
	}

	public bool PrepareFromXml(XmlReader reader)
	{
		string name = null;
		return XmlFormatter.ReadSimpleElement(reader, "Files", null, (XmlReader filesReader) => XmlFormatter.ReadSimpleElement(filesReader, "File", delegate(XmlReader fileReader)
		{
			// The attribute value is kept in the shared local so the binary-data callback below
			// can key the bytes by it; a later file with the same name replaces the earlier bytes.
			name = reader.GetAttribute("Name");
		}, (XmlReader contentReader) => XmlFormatter.ReadBinaryData(reader, delegate(byte[] bytes)
		{
			if (bytes != null && name != null)
			{
				loadedFiles[name] = bytes;
			}
		})));
	}
}
