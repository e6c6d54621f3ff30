/*
 * Pairs a scene light with its distance from the player.
 */
using UnityEngine;

public class LightConfig
{
	internal GameObject m_lightObject;	
	
	internal Light m_light;
	
	internal float m_distance;
	
	internal LightConfig (GameObject lightObject)
	{
		m_lightObject = lightObject;
		m_light = m_lightObject.GetComponent<Light>();
		
	}
	
	/// <summary>
	/// Squared distance skips the square root and still compares correctly between lights.
	/// </summary>
	internal void setDistance(Vector3 playerPos)
	{
		m_distance = (m_lightObject.transform.position - playerPos).sqrMagnitude;
	}
	
}
