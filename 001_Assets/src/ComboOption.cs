/*
 * Shows a text value on its own GUI text and keeps an arbitrary key beside it.
 */
using UnityEngine;

public class ComboOption : MonoBehaviour {
	
	public GUIText LabelText;
	protected object key;
	public object Key {
		get { return key; }		
	}
	
	public void SetValue(object key, string value) {
		gameObject.guiText.text = value;
		this.key = key;
	}
}
