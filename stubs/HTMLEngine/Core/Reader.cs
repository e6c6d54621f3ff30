// Part of the stand-in for the HTMLEngine library.

namespace HTMLEngine.Core
{
	/// <summary>
	/// Reads markup text one character at a time, for the compiler's parser.
	/// </summary>
	public class Reader
	{
		private readonly string m_text;
		private int m_pos;

		public Reader(string text)
		{
			m_text = text ?? string.Empty;
			m_pos = 0;
		}

		public int Position
		{
			get { return m_pos; }
			set { m_pos = value; }
		}

		public bool IsEof
		{
			get { return m_pos >= m_text.Length; }
		}

		/// <summary>
		/// The character offset characters ahead, or '\0' past the end.
		/// </summary>
		public char Peek(int offset = 0)
		{
			int i = m_pos + offset;
			return i < m_text.Length ? m_text[i] : '\0';
		}

		public char Read()
		{
			return IsEof ? '\0' : m_text[m_pos++];
		}

		public bool StartsWith(string s)
		{
			return string.CompareOrdinal(m_text, m_pos, s, 0, s.Length) == 0;
		}

		/// <summary>
		/// Skips past the next occurrence of end, or to the end of the text when there is none.
		/// </summary>
		public void SkipPast(string end)
		{
			int i = m_text.IndexOf(end, m_pos, System.StringComparison.Ordinal);
			m_pos = i < 0 ? m_text.Length : i + end.Length;
		}

		public void SkipWhiteSpace()
		{
			while (!IsEof && char.IsWhiteSpace(m_text[m_pos]))
			{
				m_pos++;
			}
		}

		/// <summary>
		/// Reads a tag or attribute name (letters, digits, '_', '-', ':', '.').
		/// </summary>
		public string ReadName()
		{
			int start = m_pos;
			while (!IsEof && IsNameChar(m_text[m_pos]))
			{
				m_pos++;
			}
			return m_text.Substring(start, m_pos - start);
		}

		/// <summary>
		/// Reads up to (not including) the first character for which stop is true.
		/// </summary>
		public string ReadUntil(System.Predicate<char> stop)
		{
			int start = m_pos;
			while (!IsEof && !stop(m_text[m_pos]))
			{
				m_pos++;
			}
			return m_text.Substring(start, m_pos - start);
		}

		internal static bool IsNameChar(char c)
		{
			return char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == ':' || c == '.';
		}
	}
}
