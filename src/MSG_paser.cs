using System.Text;

/// <summary>
/// Reads a server message token by token. The text is the message's tokens as they travel: joined
/// by tabs, with a backslash, tab, line feed or carriage return inside a token written as
/// "\\", "\t", "\n" or "\r".
/// </summary>
public class MSG_paser
{
	private string m_text;
	private int m_pos;

	/// <summary>
	/// Reads _text from the character at _startIndex.
	/// </summary>
	public MSG_paser(string _text, int _startIndex)
	{
		m_text = _text ?? string.Empty;
		m_pos = _startIndex < 0 ? 0 : _startIndex;
	}

	/// <summary>
	/// The next token, or an empty string when none is left.
	/// </summary>
	public string NextToken()
	{
		if (m_pos > m_text.Length)
		{
			return string.Empty;
		}
		int _end = m_text.IndexOf('\t', m_pos);
		if (_end < 0)
		{
			_end = m_text.Length;
		}
		string _token = Unescape(m_text.Substring(m_pos, _end - m_pos));
		m_pos = _end + 1;
		return _token;
	}

	public void Skip(int _count)
	{
		for (int i = 0; i < _count; i++)
		{
			NextToken();
		}
	}

	/// <summary>
	/// The tokens not read yet, as they travel: new MSG_paser(GetText(), 0) reads them again.
	/// </summary>
	public string GetText()
	{
		return m_pos < m_text.Length ? m_text.Substring(m_pos) : string.Empty;
	}

	//============================================================
	// 토큰 변환
	//============================================================
	public static string Escape(string _token)
	{
		if (string.IsNullOrEmpty(_token))
		{
			return string.Empty;
		}
		StringBuilder _sb = new StringBuilder(_token.Length + 8);
		foreach (char _c in _token)
		{
			switch (_c)
			{
				case '\\':	_sb.Append("\\\\"); break;
				case '\t':	_sb.Append("\\t"); break;
				case '\n':	_sb.Append("\\n"); break;
				case '\r':	_sb.Append("\\r"); break;
				default:	_sb.Append(_c); break;
			}
		}
		return _sb.ToString();
	}

	public static string Unescape(string _token)
	{
		if (_token.IndexOf('\\') < 0)
		{
			return _token;
		}
		StringBuilder _sb = new StringBuilder(_token.Length);
		for (int i = 0; i < _token.Length; i++)
		{
			char _c = _token[i];
			if (_c == '\\' && i + 1 < _token.Length)
			{
				i++;
				switch (_token[i])
				{
					case 't':	_sb.Append('\t'); break;
					case 'n':	_sb.Append('\n'); break;
					case 'r':	_sb.Append('\r'); break;
					default:	_sb.Append(_token[i]); break;
				}
			}
			else
			{
				_sb.Append(_c);
			}
		}
		return _sb.ToString();
	}

	/// <summary>
	/// Joins tokens into the text a message carries.
	/// </summary>
	public static string Join(params string[] _tokens)
	{
		StringBuilder _sb = new StringBuilder();
		for (int i = 0; i < _tokens.Length; i++)
		{
			if (i > 0)
			{
				_sb.Append('\t');
			}
			_sb.Append(Escape(_tokens[i]));
		}
		return _sb.ToString();
	}
}
