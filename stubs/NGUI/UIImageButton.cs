// Part of the stand-in for NGUI.
using UnityEngine;

/// <summary>
/// A button shown by swapping sprites; disabling it turns off its collider so it can no longer
/// be tapped.
/// </summary>
public class UIImageButton : MonoBehaviour
{
	public bool isEnabled
	{
		get
		{
			Collider c = NGUITools.Get<Collider>(gameObject);
			return c == null ? enabled : c.enabled;
		}
		set
		{
			Collider c = NGUITools.Get<Collider>(gameObject);
			if (c != null)
			{
				c.enabled = value;
			}
			else
			{
				enabled = value;
			}
		}
	}
}
