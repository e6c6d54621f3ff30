/*
 * Builds NativeX iOS and Android descriptors at start, keyed by the device's unique identifier,
 * and hands both to NativeXCore initialization. Each GUI pass draws a button that shows and then
 * fetches the player-generated placement, plus a label showing the static resultText.
 */
using UnityEngine;
using System.Security.Cryptography;

public class TestUI : MonoBehaviour
{
   public static NativeXAndroid android;
   public static NativeXiOS iOS;

	/// <summary>
	/// Public and static so other code can replace the label text; it reads "default" until then.
	/// </summary>
	public static string resultText = "default";
	
	
	void Start()
{

		string uniqueId = SystemInfo.deviceUniqueIdentifier;

		iOS = new NativeXiOS(20875, "Celtic Heroes", uniqueId);
		android = new NativeXAndroid(21222, "torbetia.celticheroes", "Celtic Heroes", uniqueId);

		Debug.Log("NativeX " + iOS.ToString());
		Debug.Log("NativeX " + android.ToString());
		Debug.Log("NativeX - Unity has Started");

		// Runs after both static descriptors exist; a second TestUI starting would overwrite them.
		NativeXCore.initialization(android, iOS);

	}


	void OnGUI () {

		float screen_left_x = 5;
		float screen_top_y = 5;
		float button_width = Screen.width / 2 - Screen.width / 15;
		float button_height = Screen.height / 10;
		float label_height = button_height + 10;

		GUI.skin.button.fontSize = 30;
		GUI.skin.button.fontStyle = FontStyle.Bold;
		if (GUI.Button(new Rect(screen_left_x, screen_top_y, button_width, button_height), "Click button")) {
         
         
         Debug.Log("NativeXCore.showAd() START");
			NativeXCore.showAd( NativeXAdPlacement.PLAYERGENERATED );
			 Debug.Log("NativeXCore.showAd() STOPX");
   
         
         Debug.Log("NativeXCore.fetchAd() START");
         NativeXCore.fetchAd( NativeXAdPlacement.PLAYERGENERATED );
         Debug.Log("NativeXCore.fetchAd() STOPX");
   
		}
		GUI.skin.label.fontSize = 50;
		GUI.Label(new Rect(screen_left_x, screen_top_y += label_height, button_width, button_height), resultText);

	}

}
