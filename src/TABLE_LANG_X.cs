/// <summary>
/// Columns of the lang table (StreamingAssets/table/lang.u8csv); each name is a language code
/// matched against Net_ST.I.m_LANG. Column 0 holds the source text, which is Korean.
/// </summary>
public enum TABLE_LANG_X
{
    KO = 0,
    EN = 1,
    JA = 2,
}
