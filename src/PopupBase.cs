/*
 * Abstract popup base: subclasses implement PopupInitialize, and Callback_OnClose starts as an
 * empty delegate.
 */
using UnityEngine;

public abstract class PopupBase : MonoBehaviour
{
	public Callback_NoParam Callback_OnClose =
		delegate ()
		{

		};

	public abstract bool PopupInitialize(object data);

	public delegate void Callback_NoParam();
}
