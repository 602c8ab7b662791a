/// <summary>
/// What QUICK_JOIN and QUICK_LOGIN hand their callback.
/// </summary>
public class Net_Result
{
	public bool IsSuccess = false;
}
