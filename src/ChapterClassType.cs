/// <summary>
/// Chapter difficulty. The values follow the chapter pages and backgrounds: page k shows class k.
/// </summary>
public enum ChapterClassType
{
    Basic = 0,
    Difficult = 1,
    Expert = 2,
    Challenge = 3,
    None = 4
}
