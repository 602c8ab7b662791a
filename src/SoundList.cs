/// <summary>
/// Sound ids; the values are the Ids of GameData/SoundList.json.
/// </summary>
public enum SoundList
{
	None = 0,
	Sound_BGM_MainScene_01 = 1,
	Sound_BGM_MainScene_02 = 2,
	Sound_Effect_BlockOn = 3,
	Sound_Effect_BlockOff = 4,
	Sound_Effect_Bonus = 5,
	Sound_Effect_Clear = 6,
	Sound_Effect_Finish = 7,
	Sound_Effect_Item = 8,
}
