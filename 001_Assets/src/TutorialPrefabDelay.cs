/*
 * Hides delayedObject, then after openDelay seconds shows it and fades this object in over
 * fadeDuration. When closeDelay is positive, it closes itself after closeDelay more seconds.
 * Remove fades the object out and destroys it once the fade finishes.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class TutorialPrefabDelay : TutorialPrefab
{
	[SerializeField]
	private float openDelay;

	[SerializeField]
	private float closeDelay = -1;

	[SerializeField]
	private float fadeDuration = 0.3f;

	[SerializeField]
	private GameObject delayedObject;

	/// <summary>
	/// Set only by Init; until then, Remove does nothing.
	/// </summary>
	private bool initialized = false;
	
	public override void Init(string[] _messages, List<float> _parameters, Transform parent)
	{
		base.Init(_messages, _parameters, parent);
		
		if (parameters.Count > 0)
		{
			openDelay = parameters[0];
		}
		if (parameters.Count > 1)
		{
			closeDelay = parameters[1];
		}
		initialized = true;
	}

	
	void Start()
	{
		// Negative open delays are clamped to 0; closeDelay stays -1 unless Init supplies
		// parameter 1, which leaves the prefab open until Remove is called.
		openDelay = Mathf.Max(0, openDelay);
		delayedObject.SetActive(false);
		
		StartCoroutine(OpenDelayCoroutine());
	}
	
	private IEnumerator OpenDelayCoroutine()
	{
		yield return new WaitForSeconds(openDelay);
		
		delayedObject.SetActive(true);
		
		TweenAlpha.Begin(gameObject, fadeDuration, 0.0f, 1.0f);
		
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
		if (initialized)
		{
			Debug.Log("TutorialPrefabDelay.Remove()");
			
			TweenAlpha fader = TweenAlpha.Begin(gameObject, fadeDuration, 1.0f, 0.0f);
			EventDelegate.Add(fader.onFinished, this.KillMe);
		}
	}
	
	private void KillMe()
	{
		Destroy(gameObject);
	}
}
