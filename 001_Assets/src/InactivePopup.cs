using UnityEngine;

/// <summary>
/// Records when it was last enabled, for idle timing.
/// </summary>
public class InactivePopup : MonoBehaviour
{
	// Define variables
	private float lastInteraction;
	public GameObject watcher;
		
	// Called when the screen is shown after NGUI does it's thing
	private void OnEnable()
	{
		// Setup the current time as the last time interaction occured
		lastInteraction = Time.time;
	}
	
	// Called every frame for each display
	private void Update()
	{
	}
}
