/// <summary>
/// An int holder; arithmetic and comparisons go through its two conversions.
/// </summary>
public struct D_Int32
{
	private int m_value;

	public static implicit operator D_Int32(int value)
	{
		D_Int32 result;
		result.m_value = value;
		return result;
	}

	public static implicit operator int(D_Int32 value)
	{
		return value.m_value;
	}

	public override string ToString()
	{
		return m_value.ToString();
	}
}
