using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A list of reusable items. Get at the index just past the end adds a new item.
/// </summary>
public abstract class Pool<T> where T : class
{
	protected List<T> m_ObjectList = new List<T>();

	/// <summary>
	/// Items already made stay in the list, so a pool set up again reuses them instead of leaving
	/// them active outside it.
	/// </summary>
	public void Initialize()
	{
	}

	public T Get(int index)
	{
		int check = IndexCheck(index);
		if (check == 0)
		{
			return m_ObjectList[index];
		}
		if (check == 1 && index == Count())
		{
			return Add();
		}

		Debug.LogError("Pool index out of range : " + index);
		return null;
	}

	public int Count()
	{
		return m_ObjectList.Count;
	}

	protected virtual T Add(T item = null)
	{
		m_ObjectList.Add(item);
		return item;
	}

	protected virtual int IndexCheck(int index)
	{
		if (index < 0)
		{
			return -1;
		}
		return index < Count() ? 0 : 1;
	}

	public void Clear()
	{
		m_ObjectList.Clear();
	}
}
