/*
 * Base for tutorial overlay objects: Init stores the messages and parameters and attaches the
 * object under parent at zero local position and unit scale; Remove destroys it.
 */
using UnityEngine;
using System.Collections.Generic;
public class TutorialPrefab : MonoBehaviour
{
	internal string[] messages;
	
	internal List<float> parameters;
	
	public virtual void Init(string[] _messages, List<float> _parameters, Transform parent)
	{
		messages = _messages;
		parameters = _parameters;
		
		transform.parent = parent;
		transform.localPosition = Vector3.zero;
		transform.localScale = Vector3.one;
		
	}
	
	internal virtual void Remove()
	{
		Destroy(gameObject);
	}
	
}
