using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Schedules;
namespace Xml;

/// <summary>
/// Splits expression text into tokens for the expression compiler and the reference resolvers,
/// finds the parts of a token list (dotted names with their subscripts, the arguments between
/// brackets), and writes tokens back as text.
/// </summary>
internal static class ExpressionParser
{
	/// <summary>
	/// The tokens of an expression, or the reason it could not be split.
	/// </summary>
	public sealed class ParseResult
	{
		private readonly Token2[] tokens;

		private readonly string error;

		public ParseResult(Token2[] tokens, string error)
		{
			this.tokens = tokens;
			this.error = error;
		}

		/// <summary>
		/// Null when the text could not be split.
		/// </summary>
		public Token2[] GetTokens()
		{
			return tokens;
		}

		/// <summary>
		/// Null when the text was split.
		/// </summary>
		public string GetError()
		{
			return error;
		}
	}

	/// <summary>
	/// A run of tokens from Start to End, both included. For a name, NameEnd is its last dotted
	/// part, and End reaches over the subscripts that follow it. A range with End before Start
	/// holds no token.
	/// </summary>
	public struct TokenSegment
	{
		public int Start;

		public int End;

		public int NameEnd;

		public TokenSegment(int start, int end, int nameEnd)
		{
			Start = start;
			End = end;
			NameEnd = nameEnd;
		}

		public int TokenCount()
		{
			return Math.Max(0, End - Start + 1);
		}

		public int NameCount()
		{
			return Math.Max(0, NameEnd - Start + 1);
		}
	}

	private const ArchiveEntryKind None = ArchiveEntryKind.Entry0;
	private const ArchiveEntryKind Identifier = ArchiveEntryKind.Entry1;
	private const ArchiveEntryKind Number = ArchiveEntryKind.Entry2;
	private const ArchiveEntryKind Text = ArchiveEntryKind.Entry3;
	private const ArchiveEntryKind NothingKeyword = ArchiveEntryKind.Entry4;
	private const ArchiveEntryKind ParentKeyword = ArchiveEntryKind.Entry5;
	private const ArchiveEntryKind OpenParenthesis = ArchiveEntryKind.Entry6;
	private const ArchiveEntryKind CloseParenthesis = ArchiveEntryKind.Entry7;
	private const ArchiveEntryKind Plus = ArchiveEntryKind.Entry8;
	private const ArchiveEntryKind Minus = ArchiveEntryKind.Entry9;
	private const ArchiveEntryKind Times = ArchiveEntryKind.Entry10;
	private const ArchiveEntryKind Divide = ArchiveEntryKind.Entry11;
	private const ArchiveEntryKind Comma = ArchiveEntryKind.Entry12;
	private const ArchiveEntryKind Equal = ArchiveEntryKind.Entry13;
	private const ArchiveEntryKind Less = ArchiveEntryKind.Entry14;
	private const ArchiveEntryKind LessOrEqual = ArchiveEntryKind.Entry15;
	private const ArchiveEntryKind Greater = ArchiveEntryKind.Entry16;
	private const ArchiveEntryKind GreaterOrEqual = ArchiveEntryKind.Entry17;
	private const ArchiveEntryKind Not = ArchiveEntryKind.Entry18;
	private const ArchiveEntryKind NotEqual = ArchiveEntryKind.Entry19;
	private const ArchiveEntryKind Or = ArchiveEntryKind.Entry20;
	private const ArchiveEntryKind And = ArchiveEntryKind.Entry21;
	private const ArchiveEntryKind OpenBracket = ArchiveEntryKind.Entry22;
	private const ArchiveEntryKind CloseBracket = ArchiveEntryKind.Entry23;
	private const ArchiveEntryKind Power = ArchiveEntryKind.Entry24;

	public const string NothingText = "Nothing";

	public const string ParentText = "Parent";

	/// <summary>
	/// The keyword constants, and those written after Math., that are read as numbers.
	/// </summary>
	private static readonly Dictionary<string, double> Constants = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase) { { "True", 1.0 }, { "False", 0.0 }, { "Infinity", double.PositiveInfinity } };

	private static readonly Dictionary<string, double> MathConstants = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase) { { "E", Math.E }, { "PI", Math.PI }, { "Epsilon", double.Epsilon }, { "NaN", double.NaN } };

	#region Parsing

	/// <summary>
	/// Splits the text into tokens. The buffer, when given, is cleared and used to collect them,
	/// so a caller can reuse one list for many expressions.
	/// </summary>
	public static ParseResult Parse(string text, List<Token2> buffer)
	{
		List<Token2> tokens = buffer ?? new List<Token2>();
		tokens.Clear();
		if (text == null)
		{
			return new ParseResult(tokens.ToArray(), null);
		}
		int index = 0;
		bool dotPending = false;
		while (index < text.Length)
		{
			char c = text[index];
			if (char.IsWhiteSpace(c))
			{
				index++;
				continue;
			}
			int start = index;
			if (c == '`')
			{
				// A name that is not a plain identifier is written between backticks.
				int close = text.IndexOf('`', index + 1);
				if (close < 0 || close == index + 1)
				{
					return Failed(tokens);
				}
				tokens.Add(new Token2(Identifier, text.Substring(index + 1, close - index - 1), 0.0, start, dotPending));
				dotPending = false;
				index = close + 1;
				continue;
			}
			if (char.IsLetter(c) || c == '_')
			{
				while (index < text.Length && (char.IsLetterOrDigit(text[index]) || text[index] == '_'))
				{
					index++;
				}
				string name = text.Substring(start, index - start);
				ArchiveEntryKind kind = Identifier;
				double constant = 0.0;
				if (!dotPending && Constants.TryGetValue(name, out constant))
				{
					kind = Number;
				}
				else if (dotPending && tokens[tokens.Count - 1].GetKind() == Identifier && !tokens[tokens.Count - 1].IsDotted() && string.Equals(tokens[tokens.Count - 1].Text, "Math", StringComparison.OrdinalIgnoreCase) && MathConstants.TryGetValue(name, out constant))
				{
					// Math.PI and the like become one number token that keeps the text as written.
					start = tokens[tokens.Count - 1].GetPosition();
					name = tokens[tokens.Count - 1].Text + "." + name;
					tokens.RemoveAt(tokens.Count - 1);
					dotPending = false;
					kind = Number;
				}
				else if (!dotPending && string.Equals(name, NothingText, StringComparison.OrdinalIgnoreCase))
				{
					kind = NothingKeyword;
				}
				else if (!dotPending && string.Equals(name, ParentText, StringComparison.OrdinalIgnoreCase) && NextNonSpace(text, index) == '.')
				{
					kind = ParentKeyword;
				}
				tokens.Add(new Token2(kind, name, constant, start, dotPending));
				dotPending = false;
				continue;
			}
			if (dotPending)
			{
				return Failed(tokens);
			}
			if (char.IsDigit(c) || (c == '.' && index + 1 < text.Length && char.IsDigit(text[index + 1]) && !EndsOperand(tokens)))
			{
				index = ReadNumber(text, index);
				string numberText = text.Substring(start, index - start);
				double value;
				if (!double.TryParse(numberText, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					return Failed(tokens, Localization.ResourceStrings.ErrorInvalidNumericString());
				}
				tokens.Add(new Token2(Number, numberText, value, start, false));
				continue;
			}
			if (c == '.')
			{
				// A dot joins the name after it to the operand before it.
				if (!EndsOperand(tokens))
				{
					return Failed(tokens);
				}
				dotPending = true;
				index++;
				continue;
			}
			if (c == '"')
			{
				StringBuilder literal = new StringBuilder();
				index++;
				bool closed = false;
				while (index < text.Length)
				{
					if (text[index] == '"')
					{
						// A doubled quote stands for one quote inside the string.
						if (index + 1 < text.Length && text[index + 1] == '"')
						{
							literal.Append('"');
							index += 2;
							continue;
						}
						closed = true;
						index++;
						break;
					}
					literal.Append(text[index]);
					index++;
				}
				if (!closed)
				{
					return Failed(tokens, Localization.ResourceStrings.ErrorInvalidStringLiteral());
				}
				tokens.Add(new Token2(Text, literal.ToString(), 0.0, start, false));
				continue;
			}
			ArchiveEntryKind operatorKind;
			string operatorError;
			int length = ReadOperator(text, index, out operatorKind, out operatorError);
			if (length == 0)
			{
				return Failed(tokens, operatorError ?? Localization.ResourceStrings.ErrorInvalidSyntax());
			}
			tokens.Add(new Token2(operatorKind, text.Substring(index, length), 0.0, start, false));
			index += length;
		}
		if (dotPending)
		{
			return Failed(tokens);
		}
		return new ParseResult(tokens.ToArray(), null);
	}

	private static ParseResult Failed(List<Token2> tokens)
	{
		return Failed(tokens, Localization.ResourceStrings.ErrorInvalidSyntax());
	}

	private static ParseResult Failed(List<Token2> tokens, string error)
	{
		tokens.Clear();
		return new ParseResult(null, error);
	}

	private static char NextNonSpace(string text, int index)
	{
		while (index < text.Length && char.IsWhiteSpace(text[index]))
		{
			index++;
		}
		return index < text.Length ? text[index] : '\0';
	}

	/// <summary>
	/// True when the last token ends an operand, so a dot after it is member access.
	/// </summary>
	private static bool EndsOperand(List<Token2> tokens)
	{
		if (tokens.Count == 0)
		{
			return false;
		}
		ArchiveEntryKind kind = tokens[tokens.Count - 1].GetKind();
		return kind == Identifier || kind == ParentKeyword || kind == CloseParenthesis || kind == CloseBracket;
	}

	private static int ReadNumber(string text, int index)
	{
		while (index < text.Length && char.IsDigit(text[index]))
		{
			index++;
		}
		if (index < text.Length && text[index] == '.' && index + 1 < text.Length && char.IsDigit(text[index + 1]))
		{
			index++;
			while (index < text.Length && char.IsDigit(text[index]))
			{
				index++;
			}
		}
		if (index < text.Length && (text[index] == 'e' || text[index] == 'E'))
		{
			int exponent = index + 1;
			if (exponent < text.Length && (text[exponent] == '+' || text[exponent] == '-'))
			{
				exponent++;
			}
			if (exponent < text.Length && char.IsDigit(text[exponent]))
			{
				index = exponent;
				while (index < text.Length && char.IsDigit(text[index]))
				{
					index++;
				}
			}
		}
		return index;
	}

	/// <summary>
	/// The length of the operator at the index, 0 when there is none. Equality is "==", and "&&"
	/// and "||" are doubled; a single "=", "&" or "|", or "<" and ">" written against each other,
	/// give the error for the character that follows.
	/// </summary>
	private static int ReadOperator(string text, int index, out ArchiveEntryKind kind, out string error)
	{
		char c = text[index];
		char next = index + 1 < text.Length ? text[index + 1] : '\0';
		kind = None;
		error = null;
		switch (c)
		{
			case '(':
				kind = OpenParenthesis;
				return 1;
			case ')':
				kind = CloseParenthesis;
				return 1;
			case '[':
				kind = OpenBracket;
				return 1;
			case ']':
				kind = CloseBracket;
				return 1;
			case ',':
				kind = Comma;
				return 1;
			case '+':
				kind = Plus;
				return 1;
			case '-':
				kind = Minus;
				return 1;
			case '*':
				kind = Times;
				return 1;
			case '/':
				kind = Divide;
				return 1;
			case '^':
				kind = Power;
				return 1;
			case '=':
				if (next == '=')
				{
					kind = Equal;
					return 2;
				}
				error = Localization.ResourceStrings.ErrorInvalidCharFollowingEQ();
				return 0;
			case '<':
				if (next == '=')
				{
					kind = LessOrEqual;
					return 2;
				}
				if (next == '<' || next == '>')
				{
					error = Localization.ResourceStrings.ErrorInvalidCharFollowingLT();
					return 0;
				}
				kind = Less;
				return 1;
			case '>':
				if (next == '=')
				{
					kind = GreaterOrEqual;
					return 2;
				}
				if (next == '<' || next == '>')
				{
					error = Localization.ResourceStrings.ErrorInvalidCharFollowingGT();
					return 0;
				}
				kind = Greater;
				return 1;
			case '!':
				if (next == '=')
				{
					kind = NotEqual;
					return 2;
				}
				kind = Not;
				return 1;
			case '|':
				if (next == '|')
				{
					kind = Or;
					return 2;
				}
				error = Localization.ResourceStrings.ErrorInvalidCharFollowingOR();
				return 0;
			case '&':
				if (next == '&')
				{
					kind = And;
					return 2;
				}
				error = Localization.ResourceStrings.ErrorInvalidCharFollowingAND();
				return 0;
			default:
				return 0;
		}
	}

	#endregion

	#region Segments

	/// <summary>
	/// The name starting at the index with its dotted parts, and the subscripts and further
	/// dotted parts that follow it.
	/// </summary>
	public static TokenSegment GetSegment(Token2[] tokens, int index)
	{
		int nameEnd = index;
		while (nameEnd + 1 < tokens.Length && tokens[nameEnd + 1].GetKind() == Identifier && tokens[nameEnd + 1].IsDotted())
		{
			nameEnd++;
		}
		int end = nameEnd;
		while (end + 1 < tokens.Length)
		{
			if (tokens[end + 1].GetKind() == OpenBracket)
			{
				int close = FindClose(tokens, end + 1);
				end = close < 0 ? tokens.Length - 1 : close;
				continue;
			}
			if (tokens[end + 1].GetKind() == Identifier && tokens[end + 1].IsDotted())
			{
				end++;
				continue;
			}
			break;
		}
		return new TokenSegment(index, end, nameEnd);
	}

	/// <summary>
	/// The index of the token closing the bracket or parenthesis at the index, or -1.
	/// </summary>
	private static int FindClose(Token2[] tokens, int open)
	{
		int depth = 0;
		for (int i = open; i < tokens.Length; i++)
		{
			ArchiveEntryKind kind = tokens[i].GetKind();
			if (kind == OpenParenthesis || kind == OpenBracket)
			{
				depth++;
			}
			else if (kind == CloseParenthesis || kind == CloseBracket)
			{
				depth--;
				if (depth == 0)
				{
					return i;
				}
			}
		}
		return -1;
	}

	/// <summary>
	/// The arguments between the opener at start and its closer, split at the commas outside
	/// nested brackets. An empty argument between commas is the comma alone; empty brackets give
	/// one segment that holds no token.
	/// </summary>
	public static TokenSegment[] SplitArguments(Token2[] tokens, int start, ArchiveEntryKind openKind)
	{
		List<TokenSegment> arguments = new List<TokenSegment>();
		int depth = 0;
		int argumentStart = start + 1;
		int i = start + 1;
		for (; i < tokens.Length; i++)
		{
			ArchiveEntryKind kind = tokens[i].GetKind();
			if (kind == OpenParenthesis || kind == OpenBracket)
			{
				depth++;
			}
			else if (kind == CloseParenthesis || kind == CloseBracket)
			{
				if (depth == 0)
				{
					break;
				}
				depth--;
			}
			else if (kind == Comma && depth == 0)
			{
				arguments.Add(argumentStart <= i - 1 ? new TokenSegment(argumentStart, i - 1, i - 1) : new TokenSegment(i, i, i));
				argumentStart = i + 1;
			}
		}
		int last = Math.Min(i, tokens.Length) - 1;
		if (argumentStart <= last)
		{
			arguments.Add(new TokenSegment(argumentStart, last, last));
		}
		else if (arguments.Count > 0)
		{
			// A trailing comma leaves an empty last argument, kept as that comma.
			arguments.Add(new TokenSegment(argumentStart - 1, argumentStart - 1, argumentStart - 1));
		}
		else
		{
			arguments.Add(new TokenSegment(argumentStart, argumentStart - 1, argumentStart - 1));
		}
		return arguments.ToArray();
	}

	#endregion

	#region Text

	/// <summary>
	/// True when both lists hold the same tokens; names compare without regard to case.
	/// </summary>
	public static bool SameTokens(Token2[] first, Token2[] second)
	{
		if (first == null || second == null)
		{
			return first == second;
		}
		if (first.Length != second.Length)
		{
			return false;
		}
		for (int i = 0; i < first.Length; i++)
		{
			if (first[i].GetKind() != second[i].GetKind() || first[i].IsDotted() != second[i].IsDotted())
			{
				return false;
			}
			switch (first[i].GetKind())
			{
				case Number:
					if (first[i].GetNumber() != second[i].GetNumber())
					{
						return false;
					}
					break;
				case Text:
					if (!string.Equals(first[i].Text, second[i].Text, StringComparison.Ordinal))
					{
						return false;
					}
					break;
				default:
					if (!string.Equals(first[i].Text, second[i].Text, StringComparison.OrdinalIgnoreCase))
					{
						return false;
					}
					break;
			}
		}
		return true;
	}

	/// <summary>
	/// Writes the tokens from first to last as expression text: names keep their dots, strings
	/// get their quotes back, and binary operators are set off by spaces.
	/// </summary>
	public static string ToText(Token2[] tokens, int first, int last)
	{
		StringBuilder text = new StringBuilder();
		ArchiveEntryKind previous = None;
		for (int i = first; i <= last && i < tokens.Length; i++)
		{
			Token2 token = tokens[i];
			ArchiveEntryKind kind = token.GetKind();
			if (token.IsDotted())
			{
				text.Append('.');
			}
			else if (IsBinary(kind, previous))
			{
				text.Append(' ').Append(token.Text).Append(' ');
				previous = kind;
				continue;
			}
			else if (kind == Comma)
			{
				text.Append(", ");
				previous = kind;
				continue;
			}
			if (kind == Text)
			{
				text.Append('"').Append(token.Text.Replace("\"", "\"\"")).Append('"');
			}
			else if (kind == Identifier && !IsPlainName(token.Text))
			{
				text.Append('`').Append(token.Text).Append('`');
			}
			else
			{
				text.Append(token.Text);
			}
			previous = kind;
		}
		return text.ToString().Replace("  ", " ").Trim();
	}

	private static bool IsPlainName(string name)
	{
		if (string.IsNullOrEmpty(name) || !(char.IsLetter(name[0]) || name[0] == '_'))
		{
			return false;
		}
		foreach (char c in name)
		{
			if (!char.IsLetterOrDigit(c) && c != '_')
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The names from start to end joined by dots; empty when start is past end.
	/// </summary>
	public static string JoinTokens(Token2[] tokens, int start, int end)
	{
		StringBuilder name = new StringBuilder();
		for (int i = start; i <= end && i < tokens.Length; i++)
		{
			if (name.Length > 0)
			{
				name.Append('.');
			}
			name.Append(tokens[i].Text);
		}
		return name.ToString();
	}

	/// <summary>
	/// A minus or not is unary at the start, after an operator, a comma or an opener.
	/// </summary>
	private static bool IsBinary(ArchiveEntryKind kind, ArchiveEntryKind previous)
	{
		bool afterOperand = previous == Identifier || previous == Number || previous == Text || previous == NothingKeyword || previous == ParentKeyword || previous == CloseParenthesis || previous == CloseBracket;
		switch (kind)
		{
			case Minus:
				return afterOperand;
			case Plus:
			case Times:
			case Divide:
			case Power:
			case Equal:
			case Less:
			case LessOrEqual:
			case Greater:
			case GreaterOrEqual:
			case NotEqual:
			case Or:
			case And:
				return true;
			default:
				return false;
		}
	}

	#endregion
}
