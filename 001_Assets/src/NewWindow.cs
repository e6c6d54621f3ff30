using UnityEngine;

/// <summary>
/// Base of the old on-screen windows and of the icon dragged between them.
/// </summary>
public class NewWindow : MonoBehaviour {
}
