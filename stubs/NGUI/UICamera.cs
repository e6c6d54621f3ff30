// Part of the stand-in for NGUI.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sends the UI messages for the touches on the objects a camera shows. The host stands for the
/// player: Tap, Drag and Type deliver what a finger on the object would.
/// </summary>
public class UICamera : MonoBehaviour
{
	private static readonly List<UICamera> s_cameras = new List<UICamera>();
	private static GameObject s_selected;
	private static GameObject s_hovered;

	/// <summary>The camera that delivered the latest event.</summary>
	public static Camera currentCamera;

	/// <summary>Gets a copy of every event sent to any object.</summary>
	public static GameObject genericEventHandler;

	/// <summary>
	/// The object last touched; with none under the pointer, the generic event handler, as NGUI
	/// falls back to it.
	/// </summary>
	public static GameObject hoveredObject
	{
		get { return s_hovered != null ? s_hovered : genericEventHandler; }
		set { s_hovered = value; }
	}

	/// <summary>Movement of the drag being delivered.</summary>
	internal static Vector2 currentDelta;

	/// <summary>A press that moves less than this many pixels still counts as a click.</summary>
	public float mouseClickThreshold = 10f;

	/// <summary>
	/// The object that has the focus (an input being typed into). Changing it sends OnSelect(false)
	/// to the old one and OnSelect(true) to the new one.
	/// </summary>
	internal static GameObject selectedObject
	{
		get { return s_selected; }
		set
		{
			if (s_selected == value)
			{
				return;
			}
			GameObject old = s_selected;
			s_selected = value;
			if (old != null)
			{
				Notify(old, "OnSelect", false);
			}
			if (value != null)
			{
				Notify(value, "OnSelect", true);
			}
		}
	}

	void OnEnable()
	{
		if (!s_cameras.Contains(this))
		{
			s_cameras.Add(this);
		}
	}

	void OnDisable()
	{
		s_cameras.Remove(this);
	}

	/// <summary>
	/// Host side: a tap on the object. It becomes hoveredObject and gets OnPress(true), the focus,
	/// OnPress(false) and OnClick, each by SendMessage so every component handling it runs
	/// (UIButton, UIToggle, UIEventListener and the game's own handlers); genericEventHandler gets
	/// a copy of each. Returns false, sending nothing, when the object is inactive or its collider
	/// is off (a disabled button).
	/// </summary>
	public static bool Tap(GameObject go)
	{
		if (!CanReceive(go))
		{
			return false;
		}
		Begin(go);
		Notify(go, "OnPress", true);
		selectedObject = go;
		Notify(go, "OnPress", false);
		Notify(go, "OnClick", null);
		return true;
	}

	/// <summary>
	/// Host side: a finger put down on the object (OnPress(true)) or lifted from it (OnPress(false),
	/// no click), so a button can be held.
	/// </summary>
	public static bool Press(GameObject go, bool pressed)
	{
		if (!CanReceive(go))
		{
			return false;
		}
		Begin(go);
		Notify(go, "OnPress", pressed);
		if (pressed)
		{
			selectedObject = go;
		}
		return true;
	}

	/// <summary>
	/// Host side: a finger pressed on the object, moved by delta pixels and lifted. It gets
	/// OnPress(true), OnDrag(delta) and OnPress(false), and OnClick when the movement is under the
	/// camera's mouseClickThreshold.
	/// </summary>
	public static bool Drag(GameObject go, Vector2 delta)
	{
		return Drag(go, delta, 1, null);
	}

	/// <summary>
	/// Host side: the same drag in equal steps, one OnDrag each; before each, moving gets the
	/// step (the host moves the pointer and runs a frame, as a finger moves over frames).
	/// </summary>
	public static bool Drag(GameObject go, Vector2 delta, int steps, System.Action<Vector2> moving)
	{
		if (!CanReceive(go))
		{
			return false;
		}
		UICamera cam = Begin(go);
		Notify(go, "OnPress", true);
		selectedObject = go;
		Vector2 step = new Vector2(delta.x / steps, delta.y / steps);
		for (int i = 0; i < steps; i++)
		{
			if (moving != null)
			{
				moving(step);
			}
			currentDelta = step;
			Notify(go, "OnDrag", step);
		}
		currentDelta = new Vector2(0f, 0f);
		Notify(go, "OnPress", false);
		float threshold = cam != null ? cam.mouseClickThreshold : 10f;
		if (delta.magnitude < threshold)
		{
			Notify(go, "OnClick", null);
		}
		return true;
	}

	/// <summary>
	/// Host side: the player focuses the input on the object and types text into it, replacing
	/// what it held (up to its characterLimit); each character raises the input's onChange and is
	/// sent as OnInput. With submit the Return key follows: the input's onSubmit runs.
	/// </summary>
	public static bool Type(GameObject go, string text, bool submit)
	{
		if (!CanReceive(go))
		{
			return false;
		}
		Begin(go);
		selectedObject = go;
		// A blank text field gains its input as the game's own GetComponent would give it one.
		UIInput input = go.GetComponent<UIInput>();
		if (input != null)
		{
			input.value = string.Empty;
		}
		if (text != null)
		{
			for (int i = 0; i < text.Length; i++)
			{
				string typed = text[i].ToString();
				if (input != null)
				{
					input.Insert(typed);
				}
				Notify(go, "OnInput", typed);
			}
		}
		if (submit && input != null)
		{
			input.Submit();
		}
		return true;
	}

	private static bool CanReceive(GameObject go)
	{
		if (go == null || !go.activeInHierarchy)
		{
			return false;
		}
		Collider c = NGUITools.Get<Collider>(go);
		return c == null || c.enabled;
	}

	/// <summary>
	/// Makes the object the hovered one and the camera showing it the current one.
	/// </summary>
	private static UICamera Begin(GameObject go)
	{
		UICamera cam = FindCameraFor(go);
		if (cam != null)
		{
			currentCamera = NGUITools.Get<Camera>(cam.gameObject);
		}
		if (currentCamera == null)
		{
			currentCamera = Camera.main;
		}
		hoveredObject = go;
		return cam;
	}

	/// <summary>
	/// The enabled UI camera under the same root as the object, else the first one.
	/// </summary>
	private static UICamera FindCameraFor(GameObject go)
	{
		Transform root = RootOf(go.transform);
		UICamera first = null;
		for (int i = s_cameras.Count - 1; i >= 0; i--)
		{
			UICamera cam = s_cameras[i];
			if (cam == null)
			{
				s_cameras.RemoveAt(i);
				continue;
			}
			if (RootOf(cam.transform) == root)
			{
				return cam;
			}
			first = cam;
		}
		return first;
	}

	private static Transform RootOf(Transform t)
	{
		while (t.parent != null)
		{
			t = t.parent;
		}
		return t;
	}

	/// <summary>
	/// Sends the message to the object and a copy to genericEventHandler.
	/// </summary>
	internal static void Notify(GameObject go, string funcName, object param)
	{
		if (go != null && go.activeInHierarchy)
		{
			Send(go, funcName, param);
		}
		GameObject generic = genericEventHandler;
		if (generic != null && generic != go)
		{
			Send(generic, funcName, param);
		}
	}

	private static void Send(GameObject go, string funcName, object param)
	{
		if (param == null)
		{
			go.SendMessage(funcName);
		}
		else
		{
			go.SendMessage(funcName, param);
		}
	}
}
