using UnityEngine;

public class ZonePointCollisionHandler : MonoBehaviour
{
	void Start ()
	{
	
	}

	void Update ()
	{
	
	}

	/// <summary>
	/// Raises the trigger enter event.
	/// 
	/// This is called when a collider bumps into the ZonePoint
	/// </summary>
	/// <param name="collider">Collider from the object that is triggering</param>
	void OnTriggerEnter(Collider collider)
	{
		GameObject.Find("GameController").GetComponent<CGame>().ZonePointCollisionUpdate(collider, this.gameObject, true);
    }

	/// <summary>
	/// Raises the trigger exit event.
	/// 
	/// This is called when a collider leaves the ZonePoint
	/// </summary>
	/// <param name="collider">Collider from the object that is leaving the trigger</param>
	void OnTriggerExit(Collider collider)
	{
		GameObject.Find("GameController").GetComponent<CGame>().ZonePointCollisionUpdate(collider, this.gameObject, false);
	}
}
