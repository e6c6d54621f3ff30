/*
 * Fires one weighted-random child Lightning after a random delay, with a longer delay giving a
 * longer flash.
 */
using UnityEngine;

public class LightningController : MonoBehaviour 
{	
	Lightning[] lightning;
	
	float lastFired;
	float currentDelay;
	float totalWeighting;

    public float minDelay = 1f;
    public float maxDelay = 4f;
	public bool enabled = true;
	
	void Awake()
	{
		lastFired = Time.time;
	}
	
	void Start()
	{
		lightning = GetComponentsInChildren<Lightning>(true);
		foreach (Lightning l in lightning) 
		{
			l.Initialize();
			l.gameObject.SetActive(false);
			totalWeighting += l.firingChance;
		}
	}
	
	void Update()
	{			
		// currentDelay starts at zero, so the first fire happens on the first enabled frame.
		if(enabled && Time.time - lastFired > currentDelay)
		{
			Fire();
			currentDelay = UnityEngine.Random.Range(minDelay, maxDelay);
		}
	}
	
	void Fire()
	{	
		// With delays of 1 to 4, a delay of 2.5 maps to 0.5 and gives a power of 1.25, which is
		// used as the flash duration.
		float power = Mathf.Lerp(0.5f, 2f, Mathf.InverseLerp(minDelay, maxDelay, currentDelay));
		
		lastFired = Time.time;
		float rand = UnityEngine.Random.value * totalWeighting;		
		
		// Select a lightning from the heirarchy
		foreach (Lightning l in lightning) 
		{
			// Chances of 1 and 3 give a total of 4; a draw of 2.5 skips the first, leaving 1.5,
			// which is below 3 and picks the second.
			if(rand < l.firingChance) 
			{
				l.Fire(power);
				break;
			}
			rand -= l.firingChance;
		}
	}
	
	void OnTriggerLODDisable()
	{
		enabled = false;
	}
	
	void OnTriggerLODEnable()
	{
		enabled = true;
	}
}
