using System;
using System.Linq;

/// <summary>
/// 닉네임 금지어 검사 : GameData/NickNameFilter.txt holds one banned word a line.
/// </summary>
public static class NickNameChecker
{
	private static string[] m_badWords;

	/// <summary>
	/// True when the nickname holds a banned word, in any letter case.
	/// </summary>
	public static bool badNameCheck(string _nick)
	{
		if (m_badWords == null)
		{
			string _text = FileIOManager.ReadTextFile("NickNameFilter", ".txt") ?? string.Empty;
			m_badWords = _text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim().ToLower()).Where(x => x.Length > 0).ToArray();
		}

		string _lower = _nick.ToLower();
		return m_badWords.Any(x => _lower.Contains(x));
	}
}
