// Part of the stand-in for NGUI.
using UnityEngine;

/// <summary>
/// Helpers working on the object hierarchy: adding children, finding components above an object,
/// and fitting colliders to widgets.
/// </summary>
public static class NGUITools
{
	private static float s_soundVolume = 1f;

	/// <summary>Volume of the UI sounds, 0 to 1.</summary>
	public static float soundVolume
	{
		get { return s_soundVolume; }
		set { s_soundVolume = Mathf.Clamp01(value); }
	}

	public static bool GetActive(GameObject go)
	{
		return go != null && go.activeInHierarchy;
	}

	/// <summary>
	/// A copy of the prefab placed under the parent at its origin, on the parent's layer.
	/// </summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = new Vector3(0f, 0f, 0f);
			t.localRotation = Quaternion.identity;
			t.localScale = new Vector3(1f, 1f, 1f);
			go.layer = parent.layer;
		}
		return go;
	}

	/// <summary>
	/// The component of type T on the object or the nearest object above it.
	/// </summary>
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null)
		{
			return null;
		}
		Transform t = go.transform;
		while (t != null)
		{
			T comp = Get<T>(t.gameObject);
			if (comp != null)
			{
				return comp;
			}
			t = t.parent;
		}
		return null;
	}

	/// <summary>
	/// A trigger box collider fitted to the widgets on the object and under it.
	/// </summary>
	public static BoxCollider AddWidgetCollider(GameObject go)
	{
		if (go == null)
		{
			return null;
		}
		BoxCollider box = Get<BoxCollider>(go);
		if (box == null)
		{
			box = go.AddComponent<BoxCollider>();
		}
		box.isTrigger = true;
		UpdateWidgetCollider(box, false);
		return box;
	}

	/// <summary>
	/// Fits the box to the widgets on its object and under it.
	/// </summary>
	public static void UpdateWidgetCollider(BoxCollider box, bool considerInactive)
	{
		if (box == null)
		{
			return;
		}
		Bounds b = CalculateRelativeWidgetBounds(box.transform, box.transform, considerInactive);
		box.center = b.center;
		box.size = new Vector3(b.size.x, b.size.y, 0f);
	}

	/// <summary>
	/// Bounds of the widgets on content and under it, in relativeTo's space.
	/// </summary>
	internal static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content, bool considerInactive)
	{
		Bounds result = new Bounds();
		if (content == null || relativeTo == null)
		{
			return result;
		}
		UIWidget[] widgets = content.GetComponentsInChildren<UIWidget>(considerInactive);
		bool any = false;
		Vector3 min = new Vector3(0f, 0f, 0f);
		Vector3 max = new Vector3(0f, 0f, 0f);
		for (int i = 0; i < widgets.Length; i++)
		{
			UIWidget w = widgets[i];
			if (w == null || (!considerInactive && !w.enabled))
			{
				continue;
			}
			Vector3 lo;
			Vector3 hi;
			w.GetLocalCorners(out lo, out hi);
			Transform wt = w.transform;
			for (int c = 0; c < 4; c++)
			{
				Vector3 corner = new Vector3((c & 1) == 0 ? lo.x : hi.x, (c & 2) == 0 ? lo.y : hi.y, 0f);
				Vector3 p = relativeTo.InverseTransformPoint(wt.TransformPoint(corner));
				if (!any)
				{
					min = p;
					max = p;
					any = true;
				}
				else
				{
					min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
					max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
				}
			}
		}
		if (any)
		{
			result.center = (min + max) * 0.5f;
			result.size = max - min;
		}
		return result;
	}

	/// <summary>
	/// The object's component of type T if it has one; never adds one.
	/// </summary>
	internal static T Get<T>(GameObject go) where T : Component
	{
		T[] found = go.GetComponents<T>();
		return found.Length > 0 ? found[0] : null;
	}

	/// <summary>
	/// The first component of type T on the object or under it, active or not; never adds one.
	/// </summary>
	internal static T GetInChildren<T>(GameObject go) where T : Component
	{
		T[] found = go.GetComponentsInChildren<T>(true);
		return found.Length > 0 ? found[0] : null;
	}
}
