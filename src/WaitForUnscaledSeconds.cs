using UnityEngine;

/// <summary>
/// Waits the given seconds of real (unscaled) time.
/// </summary>
public class WaitForUnscaledSeconds : CustomYieldInstruction
{
	private float m_endTime;

	public WaitForUnscaledSeconds(float _seconds)
	{
		m_endTime = Time.unscaledTime + _seconds;
	}

	public override bool keepWaiting
	{
		get { return Time.unscaledTime < m_endTime; }
	}
}
