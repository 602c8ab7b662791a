/// <summary>
/// 팝업 노출 상태
/// </summary>
public enum VIEW_STATE
{
	NONE,
	SHOWING,
	OPENED,
}
