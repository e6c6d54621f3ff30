using UnityEngine;

/// <summary>
/// Added to each topic button at runtime; on click it tells the help page which topic was chosen.
/// </summary>
public class helpTopicPressed : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
	
	void OnClick () 
	{
		GameObject.Find("HelpPage").GetComponent<CUI_HelpPage>().topicChanged(this.gameObject);
	}
}
