using UnityEngine;

/// <summary>
/// Attaching this script to an object will make it draggable.
/// Note that this should not be used in conjunction with dragging the panel.
/// </summary>

public class ChatWindowClicker : MonoBehaviour
{
	
	public UIScrollView draggablePanel;

	bool m_pressed = false;	

	/// <summary>
	/// This is kept only so old serialized references can be moved over to draggablePanel in Awake.
	/// </summary>
	[HideInInspector] [SerializeField] UIPanel panel; //depricated

	/// Automatically upgrade the reference to be on the correct gameObject.

	void Awake ()
	{
		// A serialized panel is turned into a scroll view reference, and one is added if the panel
		// has none. The old field is then cleared so this runs only once.
		if (panel != null)
		{
			if (draggablePanel == null)
			{
				draggablePanel = panel.GetComponent<UIScrollView>();
				if (draggablePanel == null)
					draggablePanel = panel.gameObject.AddComponent<UIScrollView>();
			}
			panel = null;
		}
	}

	/// Starting is a good time to initialize the starting offset,
	/// since widgets can be anchored by this point.

	void Start ()
	{
		// This falls back to the nearest scroll view in the parents when none was assigned or
		// migrated.
		if (draggablePanel == null)
		{
			draggablePanel = NGUITools.FindInParents<UIScrollView>(gameObject);
		}
	}

	void OnPress (bool pressed)
	{
		if (enabled && NGUITools.GetActive(gameObject) && draggablePanel != null)
		{
			draggablePanel.Press(pressed);
			if (!m_pressed && pressed)
			{
				m_pressed = true;
			}

			// A press followed by a release with no drag in between counts as a click, because any
			// drag clears m_pressed.
			if (m_pressed && !pressed)
			{
				CGame game = GameObject.Find("GameController").GetComponent<CGame>();
			}
		}
	}


	void OnDrag (Vector2 delta)
	{
		if (enabled && NGUITools.GetActive(gameObject) && draggablePanel != null)
		{
			draggablePanel.Drag();
			m_pressed = false;
		}
	}

	void OnScroll (float delta)
	{
		if (enabled && NGUITools.GetActive(gameObject) && draggablePanel != null)
			draggablePanel.Scroll(delta);
	}
}
