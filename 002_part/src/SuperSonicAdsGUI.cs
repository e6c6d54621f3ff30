/*
 * Initializes the Supersonic SDK at start, then each GUI pass draws a portrait button and a label;
 * the first press shows the offer wall and latches runOnce, which the label displays.
 */
using System.Collections.Generic;
using UnityEngine;

public class SuperSonicAdsGUI : MonoBehaviour
{

	string applicationKey;
	string applicationUserId;
	bool runOnce = false;


	void Start()
	{
		Supersonic.init();
	}

	void OnGUI()
	{
		Screen.orientation = ScreenOrientation.Portrait;

		float screen_left_x = 5;
		float screen_top_y = 5;
		// Integer division on Screen.width: at 1080 pixels, 540 - 72 = 468.
		float button_width = Screen.width / 2 - Screen.width / 15;
		float button_height = Screen.height / 4;
		float label_height = button_height + 10;

		GUI.skin.button.fontSize = 30;
		GUI.skin.button.fontStyle = FontStyle.Bold;
		if (GUI.Button(new Rect(screen_left_x, screen_top_y, button_width, button_height), "Show Offer Wall"))
		{
			// Later presses skip this block, so the offer wall opens once per component.
			if (!runOnce)
			{
				runOnce = true;

				applicationKey = "YOUR_SUPERSONIC_APPLICATION_KEY";
				applicationUserId = "YOUR_APPLICATION_USER_ID";

				Supersonic.showOfferWall(applicationKey, applicationUserId, (Dictionary<string, object>)null);

			}
		}
		GUI.skin.label.fontSize = 50;
		GUI.Label(new Rect(screen_left_x, screen_top_y += label_height, button_width, button_height), runOnce.ToString());

	}



}
