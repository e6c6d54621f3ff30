/*
 * Adds random positional and rotational jitter to the local transform of its object from any
 * number of overlapping shakes. The static Shake calls queue a shake on the single instance and
 * enable it. Each Update advances every shake's timer, ramps its strength up over the fade-in and
 * down over the fade-out, sums the random offsets and drops shakes whose strength reached zero.
 * Once none remain, the local position and rotation are left at zero and identity and the
 * component disables itself.
 */
using UnityEngine;
using System.Collections.Generic;

public class CameraShake : MonoBehaviour 
{
	private struct ShakeDefinition
	{
		internal float positionIntensity;
		internal float rotationIntensity;
		internal float fadeInDuration;
		internal float fadeOutDuration;
		internal float timer;
	}
	
	private static CameraShake s_instance;
	
	private List<ShakeDefinition> shakes = new List<ShakeDefinition>();
	
	void Awake()
	{
		if (s_instance != null)
		{
			Destroy (s_instance);
		}
		s_instance = this;
	}
	
	void Update()
	{	
		Vector3 currentPosition = Vector3.zero;
		Quaternion currentRotation = Quaternion.identity;
		
		// Iterates backwards so RemoveAt does not skip the next entry.
		for (int i = shakes.Count - 1; i >= 0; i--)
		{
			ShakeDefinition definition = shakes[i];
			definition.timer += Time.deltaTime;
			// The struct is a copy, so the advanced timer must be written back into the list.
			shakes[i] = definition;
			
			float positionScale = 0f;
			float rotationScale = 0f;
			
			if (definition.timer < definition.fadeInDuration)
			{
				positionScale = Mathf.Lerp(0f, definition.positionIntensity, definition.timer / definition.fadeInDuration);
				rotationScale = Mathf.Lerp(0f, definition.rotationIntensity, definition.timer / definition.fadeInDuration);
			}
			else if (definition.timer < (definition.fadeInDuration + definition.fadeOutDuration))
			{
				positionScale = Mathf.Lerp(definition.positionIntensity, 0, (definition.timer - definition.fadeInDuration) / definition.fadeOutDuration);
				rotationScale = Mathf.Lerp(definition.rotationIntensity, 0, (definition.timer - definition.fadeInDuration) / definition.fadeOutDuration);
			}
					
			// Past fade-in plus fade-out both scales stay 0 and the shake is removed; a shake with
			// zero intensities is removed on its first frame.
			if (positionScale <= 0f && rotationScale <= 0f)
			{
				shakes.RemoveAt(i);
				continue;
			}
			
			currentPosition += Random.insideUnitSphere * positionScale;
			currentRotation *= Quaternion.Euler(Random.Range(-rotationScale, rotationScale), Random.Range(-rotationScale, rotationScale), Random.Range(-rotationScale, rotationScale));
		}
		
		transform.localPosition = currentPosition;
		transform.localRotation = currentRotation;
		
		if (shakes.Count == 0)
		{
			this.enabled = false;
		}		
	}
	
	public static void Shake(float intensity)
	{
		// Fade-out grows with intensity, 0.2 s at 0 up to 1.5 s at 1, with a fixed 0.2 s fade-in.
		float fade = Mathf.Lerp(.2f, 1.5f, intensity);
		Shake(intensity, fade, 0.2f, intensity);
	}
	
	public static void Shake()
	{
		Shake(.2f, .5f, 0.2f, 0.2f);
	}
	
	public static void DistanceShake(float intensity, Vector3 position, float falloff, float minFalloff)
	{
		if (s_instance == null)
		{
			CUtilities.logDebug("Camera shake attempted but no supported camera is available");
			return;
		}
		
		Vector3 cameraPosition = s_instance.transform.position;
		float distance =  (position-cameraPosition).magnitude;
		
		if (distance < minFalloff)
		{
			Shake(intensity);
		}
		else if (distance < falloff)
		{
			// Linear falloff between the two distances: intensity 1, minFalloff 5 and falloff 15
			// at distance 10 give 0.5; beyond falloff nothing is queued.
			float intensityModifier = Mathf.Lerp(intensity, 0f, (distance - minFalloff)/(falloff - minFalloff));
			Shake(intensityModifier);	
		}		
	}
	
	public static void Shake(float positionIntensity, float fadeOutDuration, float fadeInDuration, float rotationIntensity)
	{
		if (s_instance == null)
		{
			CUtilities.logDebug("Camera shake attempted but no supported camera is available");
			return;
		}
		
		ShakeDefinition definition = new ShakeDefinition();
		// Position intensity is halved, and rotation intensity, in degrees per axis, is multiplied
		// by 5.
		definition.positionIntensity = positionIntensity * 0.5f;
		definition.rotationIntensity = rotationIntensity * 5f;
		definition.fadeInDuration = fadeInDuration;
		definition.fadeOutDuration = fadeOutDuration;
		definition.timer = 0;
		s_instance.shakes.Add(definition);
		
		s_instance.enabled = true;
	}
	
	public static Vector3 GetCameraPosition()
	{
		if (s_instance == null)
			return Vector3.zero;
		
		return s_instance.transform.position;
	}
}
