using UnityEngine;

/// <summary>
/// Base of the objects shown or hidden by the build's publisher.
/// </summary>
public class BuildConditionActive : MonoBehaviour
{
	public PublisherType ActiveCondition;
	public bool isTrue = true;
}
