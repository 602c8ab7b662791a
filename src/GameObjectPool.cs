/*
 * Pools GameObjects cloned from one template and optionally parented under a target, using the
 * list kept by Pool<GameObject>; Initialize must set the template before Add creates clones.
 */
using System;
using UnityEngine;
using System.Linq;

public class GameObjectPool : Pool<GameObject>
{
	protected GameObject m_TemplateObject = null;
	protected Transform m_ParentTarget = null;

	public virtual void Initialize(GameObject poolGameObject, Transform parentTarget = null)
	{
		base.Initialize ();
		m_TemplateObject = poolGameObject;
		m_ParentTarget = parentTarget;
	}

	public virtual T GetDirectComponent<T>(int index) where T : MonoBehaviour
	{
		return Get (index).GetComponent<T>();
	}

	protected override GameObject Add(GameObject item = null)
	{
		if (item == null)
		{
			item = UnityEngine.Object.Instantiate (m_TemplateObject);
		}

		if (m_ParentTarget != null)
		{
			// worldPositionStays false keeps the clone's local transform relative to the new
			// parent.
			item.transform.SetParent (m_ParentTarget, false);
		}

		m_ObjectList.Add (item);
		return item;
	}

	public void DisableAllObjects()
	{
		for (int i = 0; i < m_ObjectList.Count; i++)
		{
			m_ObjectList [i].SetActive (false);
		}
	}

	protected override int IndexCheck(int index)
	{
		// Returns -1 below range, 1 at or past Count, 0 inside; with 3 items, index 3 gives 1.
		if (index < 0)
		{
			return -1;
		} else if (Count () <= index)
		{
			return 1;
		}

		return 0;
	}

	public virtual int ActiveCount()
	{
		return m_ObjectList.Count (x => x.activeSelf);
	}

	public void Clear()
	{
		for (int count = m_ObjectList.Count, index = 0; index < count; index++)
		{
			// Unity destroys these at the end of the frame; base.Clear then empties the list.
			UnityEngine.Object.Destroy (m_ObjectList [index]);
		}

		base.Clear ();
	}
}
