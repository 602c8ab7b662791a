using UnityEngine;

/// <summary>
/// A sprite animation; the scene gives the id of the animation it plays.
/// </summary>
public class AF_SPRITE_ANI : MonoBehaviour
{
	[SerializeField]
	private int m_AnimationID;

	public int GetAnimationID()
	{
		return m_AnimationID;
	}
}
