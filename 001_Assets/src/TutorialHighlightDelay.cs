/*
 * Turns on a HUD highlight for elementID after openDelay seconds. When closeDelay is positive, it
 * removes itself after closeDelay more seconds. Remove turns the highlight off and destroys the
 * object.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class TutorialHighlightDelay : TutorialPrefab
{
	[SerializeField]
	private float openDelay;

	[SerializeField]
	private float closeDelay = -1;
	
	[SerializeField]
	private Assets.Main.HUD.GameHUD.ElementID elementID;

	public override void Init(string[] _messages, List<float> _parameters, Transform parent)
	{
		base.Init(_messages, _parameters, parent);

		// Parameters 0 and 1, when present, replace the serialized delays; with no parameter 1,
		// the default of -1 keeps the highlight on until Remove is called.
		if (parameters.Count > 0)
		{
			openDelay = parameters[0];
		}
		if (parameters.Count > 1)
		{
			closeDelay = parameters[1];
		}
	}

	void Start()
	{
		openDelay = Mathf.Max(0, openDelay);
		StartCoroutine(OpenDelayCoroutine());
	}

	private IEnumerator OpenDelayCoroutine()
	{
		yield return new WaitForSeconds(openDelay);
		CGame.GameHUD.Highlight(elementID, 0, true);
		
		if (closeDelay > 0)
		{
			StartCoroutine(CloseDelayCoroutine());
		}
	}

	private IEnumerator CloseDelayCoroutine()
	{
		yield return new WaitForSeconds(closeDelay);
		Remove();
	}

	internal override void Remove()
	{
		Debug.Log("TutorialHighlightDelay.Remove()");
		CGame.GameHUD.Highlight(elementID, 0, false);	
		Destroy(gameObject);
	}
}
