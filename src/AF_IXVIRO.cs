using System;

/// <summary>
/// 공용 리소스 관리
/// </summary>
public class AF_IXVIRO
{
	private static AF_IXVIRO instance = new AF_IXVIRO();
	public static AF_IXVIRO I
	{
		get { return instance; }
	}

	/// <summary>
	/// Releases what a closed scene left behind.
	/// </summary>
	public void Resource_Clear()
	{
		GC.Collect();
	}
}
