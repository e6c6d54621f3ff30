using UnityEngine;

/// <summary>
/// Forwards NGUI press and drag events on this touch area to the CharacterSelect on the
/// "UICharacterSelect" object.
/// </summary>
public class CharacterSelectTouch : MonoBehaviour {
	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
	
	void OnPress( bool down )
	{
		if( !down )
		{
			GameObject.Find( "UICharacterSelect" ).GetComponent<CharacterSelect>().PressUp();
		}
		else
		{
			GameObject.Find( "UICharacterSelect" ).GetComponent<CharacterSelect>().PressDown();
		}
	}
	
	/// <summary>
	/// NGUI calls this each drag step; the delta is ignored.
	/// </summary>
	void OnDrag()
	{
		GameObject.Find( "UICharacterSelect" ).GetComponent<CharacterSelect>().Drag();	
	}
}
