/*
 * On Awake, each child is activated only when the publisher-type match with ActiveCondition equals
 * isTrue.
 */
using UnityEngine;

public class BuildConditionActiveChild : BuildConditionActive
{
	protected void Awake()
	{
		for (int i = 0, max = transform.childCount; i < max; ++i)
			transform.GetChild (i).gameObject.SetActive (G.BuildSettings.PublisherType == ActiveCondition == isTrue);
	}
}
