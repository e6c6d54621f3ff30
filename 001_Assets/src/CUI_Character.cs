/*
 * Drives the character screen, where the player spends unspent attribute points on Strength,
 * Dexterity, Focus and Vitality before committing them through the network manager. Awake looks up
 * every label and button by name, caches the player's character data and builds a number box that
 * it owns. Each frame Update rereads base and combined stats from the player and redraws every
 * label, so values that change elsewhere show up without extra calls. Button clicks and number-box
 * confirmations only change the pending per-attribute counts and the remaining pool. The commit
 * button sends those counts and then clears them.
 */
using System;
using UnityEngine;

// Manages the UI interaction and content for the character screen.
class CUI_Character : MonoBehaviour, INumBoxOwner, IButtonHandler
{

	// The following IButtonHandler members allow buttons to register with the GUIInput script. When a button is clicked,
	// the GUIInput script will call the ButtonPressed method on your script.

	// Your script must return the GameObject containing the button. It can also return null if your script ignores events.
	GameObject IButtonHandler.ButtonContainingObject { get { return gameObject; } }
	/// <summary>
	/// Numbering starts at 1, so no attribute maps to 0. The numeric values double as the info ID
	/// given to the number box and read back in NumBox_ConfirmPressed.
	/// </summary>
	private enum eATTRIBUTE { Strength = 1, Dexterity, Focus, Vitality }

	// This function gets fired when a button is clicked.
	void IButtonHandler.ButtonPressed(GameObject button)
	{
		// Each branch compares the clicked object by reference with a cached button, so only
		// buttons found in Awake are recognised; any other object falls through to the final
		// updateStats.
		if (button == m_btnBack)
		{
			// Leaves the screen without sending anything; pending counts are not sent.
			m_game.setNextScreen(CGame.GameScreen.Game);
		}
		else if (button == m_btnCommit)
		{
			// The pending counts are sent as they stand, as amounts to add to the base values,
			// together with the points still left unspent in the pool.
			int strDiff = m_tempStr;
			int dexDiff = m_tempDex;
			int focDiff = m_tempFoc;
			int vitDiff = m_tempVit;
			int attDiff = m_tempAttributePoints;
			m_game.m_controller.m_networkManager.requestAttributeUpdate(strDiff, dexDiff, focDiff, vitDiff, attDiff);
			// Pending counts are cleared right after the request, so the next updateStats shows
			// base values again and showCommitButton disables the commit button. The pool value is
			// not changed here.
			m_tempDex = m_tempFoc = m_tempStr = m_tempVit = 0;
		}
		else if (button == m_btnDexPlus)
		{
			// A plus click moves one point from the pool to the attribute; with an empty pool
			// nothing happens (updateStats also hides the plus buttons then).
			if (m_tempAttributePoints > 0)
			{
				m_tempDex = m_tempDex + 1;
				m_tempAttributePoints = m_tempAttributePoints - 1;
			}
		}
		else if (button == m_btnDexMinus)
		{

			// No check here: updateStats deactivates this minus button whenever the pending
			// Dexterity count is zero.
			m_tempDex = m_tempDex - 1;
			m_tempAttributePoints = m_tempAttributePoints + 1;

		}
		else if (button == m_btnFocPlus)
		{
			if (m_tempAttributePoints > 0)
			{
				m_tempFoc = m_tempFoc + 1;
				m_tempAttributePoints = m_tempAttributePoints - 1;
			}
		}
		else if (button == m_btnFocMinus)
		{

			m_tempFoc = m_tempFoc - 1;
			m_tempAttributePoints = m_tempAttributePoints + 1;

		}
		else if (button == m_btnStrPlus)
		{
			if (m_tempAttributePoints > 0)
			{
				m_tempStr = m_tempStr + 1;
				m_tempAttributePoints = m_tempAttributePoints - 1;
			}
		}
		else if (button == m_btnStrMinus)
		{

			m_tempStr = m_tempStr - 1;
			m_tempAttributePoints = m_tempAttributePoints + 1;

		}
		else if (button == m_btnVitPlus)
		{
			if (m_tempAttributePoints > 0)
			{
				m_tempVit = m_tempVit + 1;
				m_tempAttributePoints = m_tempAttributePoints - 1;
			}
		}
		else if (button == m_btnVitMinus)
		{
			m_tempVit = m_tempVit - 1;
			m_tempAttributePoints = m_tempAttributePoints + 1;
		}
		else if (button == m_btnDexNum)
		{
			// The number box opens only while points are left in the pool, even if this attribute
			// already holds pending points.
			if (m_tempAttributePoints > 0)
			{
				ShowNumbox(eATTRIBUTE.Dexterity);
			}
		}
		else if (button == m_btnFocNum)
		{
			if (m_tempAttributePoints > 0)
			{
				ShowNumbox(eATTRIBUTE.Focus);
			}
		}
		else if (button == m_btnStrNum)
		{
			if (m_tempAttributePoints > 0)
			{
				ShowNumbox(eATTRIBUTE.Strength);
			}
		}
		else if (button == m_btnVitNum)
		{
			if (m_tempAttributePoints > 0)
			{
				ShowNumbox(eATTRIBUTE.Vitality);
			}

		}
		// Redraws right away so the click shows in the same frame rather than waiting for the next
		// Update.
		updateStats();
	}

	// Load/Initialize variables
	// - set up ui elements (position based on screen aspect ratio)
	// - calculate combined stats (base + equipped + active)
	void Awake()
	{
		// Registers this screen with the button manager before anything else, so ButtonPressed can
		// receive clicks; sigil counts are requested early so they can arrive while the rest
		// loads.
		CUtilities.SetUpButtonManager(this);
		CController.instance.m_networkManager.requestSigilCounts();

		// Every lookup is by object name under this screen, so renaming an object in the scene
		// breaks the matching lookup here.
		m_statsCamera = CUtilities.RecursiveFind(this.gameObject, "StatsCamera").GetComponent<Camera>();
		m_XPBarRoot = CUtilities.RecursiveFind(this.gameObject, "XPBarRoot");
		m_btnBack = CUtilities.RecursiveFind(this.gameObject, "btnBack");
		m_btnCommit = CUtilities.RecursiveFind(this.gameObject, "btnCommit");
		m_btnCommitImage = m_btnCommit.GetComponent<UIImageButton>();
		// Starts disabled; showCommitButton re-enables it once any pending count is above zero.
		m_btnCommitImage.isEnabled = false;
		m_btnDexPlus = CUtilities.RecursiveFind(this.gameObject, "btnDexPlus");
		m_btnDexNum = CUtilities.RecursiveFind(this.gameObject, "btnDexNum");
		m_btnDexMinus = CUtilities.RecursiveFind(this.gameObject, "btnDexMinus");
		m_btnFocPlus = CUtilities.RecursiveFind(this.gameObject, "btnFocPlus");
		m_btnFocNum = CUtilities.RecursiveFind(this.gameObject, "btnFocNum");
		m_btnFocMinus = CUtilities.RecursiveFind(this.gameObject, "btnFocMinus");
		m_btnStrPlus = CUtilities.RecursiveFind(this.gameObject, "btnStrPlus");
		m_btnStrNum = CUtilities.RecursiveFind(this.gameObject, "btnStrNum");
		m_btnStrMinus = CUtilities.RecursiveFind(this.gameObject, "btnStrMinus");
		m_btnVitPlus = CUtilities.RecursiveFind(this.gameObject, "btnVitPlus");
		m_btnVitNum = CUtilities.RecursiveFind(this.gameObject, "btnVitNum");
		m_btnVitMinus = CUtilities.RecursiveFind(this.gameObject, "btnVitMinus");
		m_lblAttributePoints = CUtilities.RecursiveFind(this.gameObject, "lblAttributePoints").GetComponent<UILabel>();
		m_lblArmour = CUtilities.RecursiveFind(this.gameObject, "lblArmour").GetComponent<UILabel>();
		m_lblAttack = CUtilities.RecursiveFind(this.gameObject, "lblAttack").GetComponent<UILabel>();
		m_lblCarriedItems = CUtilities.RecursiveFind(this.gameObject, "lblCarriedItems").GetComponent<UILabel>();
		m_lblDamage = CUtilities.RecursiveFind(this.gameObject, "lblDamage").GetComponent<UILabel>();
		m_lblDefence = CUtilities.RecursiveFind(this.gameObject, "lblDefence").GetComponent<UILabel>();
		m_lblDexVal = CUtilities.RecursiveFind(this.gameObject, "lblDexVal").GetComponent<UILabel>();
		m_lblDexExt = CUtilities.RecursiveFind(this.gameObject, "lblDexExt").GetComponent<UILabel>();
		m_lblEnergy = CUtilities.RecursiveFind(this.gameObject, "lblEnergy").GetComponent<UILabel>();
		m_lblEquipedWeight = CUtilities.RecursiveFind(this.gameObject, "lblEquipedWeight").GetComponent<UILabel>();
		m_lblFocVal = CUtilities.RecursiveFind(this.gameObject, "lblFocVal").GetComponent<UILabel>();
		m_lblFocExt = CUtilities.RecursiveFind(this.gameObject, "lblFocExt").GetComponent<UILabel>();
		m_lblGold = CUtilities.RecursiveFind(this.gameObject, "lblGold").GetComponent<UILabel>();
		m_lblHealth = CUtilities.RecursiveFind(this.gameObject, "lblHealth").GetComponent<UILabel>();
		m_lblLevel = CUtilities.RecursiveFind(this.gameObject, "lblLevel").GetComponent<UILabel>();
		m_lblName = CUtilities.RecursiveFind(this.gameObject, "lblName").GetComponent<UILabel>();
		m_lblPlat = CUtilities.RecursiveFind(this.gameObject, "lblPlat").GetComponent<UILabel>();
		m_lblStrVal = CUtilities.RecursiveFind(this.gameObject, "lblStrVal").GetComponent<UILabel>();
		m_lblStrExt = CUtilities.RecursiveFind(this.gameObject, "lblStrExt").GetComponent<UILabel>();
		m_lblVitVal = CUtilities.RecursiveFind(this.gameObject, "lblVitVal").GetComponent<UILabel>();
		m_lblVitExt = CUtilities.RecursiveFind(this.gameObject, "lblVitExt").GetComponent<UILabel>();
		m_lblCommit = CUtilities.RecursiveFind(this.gameObject, "lblCommit").GetComponent<UILabel>();
		m_MainXPBar = CUtilities.RecursiveFind(this.gameObject, "MainXPBar").GetComponent<UISlider>();
		m_SegmentXPBar = CUtilities.RecursiveFind(this.gameObject, "SegmentXPBar").GetComponent<UISlider>();
		m_pnlLeft = CUtilities.RecursiveFind(this.gameObject, "LeftPanel");
		m_pnlRight = CUtilities.RecursiveFind(this.gameObject, "RightPanel");
		m_objVit = CUtilities.RecursiveFind(this.gameObject, "Vitality");
		m_objFoc = CUtilities.RecursiveFind(this.gameObject, "Focus");
		m_objDex = CUtilities.RecursiveFind(this.gameObject, "Dexterity");
		m_objStr = CUtilities.RecursiveFind(this.gameObject, "Strength");
		m_pnlMain = CUtilities.RecursiveFind(this.gameObject, "pnlMain");
		m_resistanceTemplate = (GameObject)Resources.Load("prefabs/tmpResistance");
		this.m_lblSigilHealth = CUtilities.RecursiveFind(this.gameObject, "lblSigilHealth").GetComponent<UILabel>();
		this.m_lblSigilEnergy = CUtilities.RecursiveFind(this.gameObject, "lblSigilEnergy").GetComponent<UILabel>();


		// Pending counts start at zero, so opening the screen never carries earlier unsent
		// changes.
		m_tempDex = m_tempStr = m_tempFoc = m_tempVit = 0;


		// Populate character the information
		try
		{
			// Game and player lookups sit in a try block, so a missing controller or player is
			// logged and loading still goes on to Resize, the number box and
			// screenFinishedLoading.
			m_game = GameObject.Find("GameController").GetComponent<CGame>();
			m_game.m_UI_Character = this;

			m_charData = CGame.ThePlayer.CharacterData;
			m_details = m_charData.CharacterDetails;
			// The pool starts at the character's unspent attribute points; plus and minus buttons
			// then move points between this pool and the pending counts.
			m_tempAttributePoints = m_details.GetAttributePoints();


			m_dex = m_game.GetPlayer().GetBaseDexterity();
			m_str = m_game.GetPlayer().GetBaseStrength();
			m_foc = m_game.GetPlayer().GetBaseFocus();
			m_vit = m_game.GetPlayer().GetBaseVitality();

			m_dexCombined = m_details.m_dexterity;
			m_strCombined = m_details.m_strength;
			m_focCombined = m_details.m_focus;
			m_vitCombined = m_details.m_vitality;

			CPlayableCharacter pc = CGame.ThePlayer as CPlayableCharacter;

			updateStats();
		}
		catch (System.Exception e)
		{
			CUtilities.logDebug(e.Message + "\n" + e.StackTrace);
		}

		// Resize multiplies label scales, so it runs once here after all labels are cached.
		Resize();

		// Remove UI highlighting
		GUIHighlightElements guiHighlightElements = CGame.GameHUD.m_HudCamera.GetComponentInChildren<GUIHighlightElements>();
		guiHighlightElements.flash_stats = false;

		// Remove level-up popup
		CGame.GameHUD.m_notifications.HideLevelupPopup();


		// The number box is created once per screen instance and kept in m_numbox; SetUp passes
		// this screen as its owner so the NumBox_ callbacks below receive its events.
		GameObject numBoxPrefab = (GameObject)Resources.Load("Prefabs/pnlNumBox");
		GameObject numBoxObject = (GameObject)GameObject.Instantiate(numBoxPrefab);
		m_numbox = numBoxObject.GetComponent<UI_NumBox>();
		if (m_pnlMain != null)
		{
			// If pnlMain was not found, the box keeps no parent and the local position and scale
			// below apply in world space.
			m_numbox.transform.parent = m_pnlMain.transform.parent;
		}
		m_numbox.transform.localPosition = new Vector3(0.0f, 0.0f, -25.0f);
		m_numbox.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		m_numbox.name = "pnlNumBox";
		m_numbox.SetUp(this);


		// Make the cameras draw (deactivated at start to save them rendering the first frame when we don't have a complete character cached)
		EnableCameras();

		// Tell the game object that this screen is done and doesn't need to pause
		m_game.screenFinishedLoading(CGame.GameScreen.Character);
	}


	// Makes the cameras enabled (draw).
	private void EnableCameras()
	{
		// Only the stats camera is switched on here.
		m_statsCamera.enabled = true;
	}


	// Helper Functions
	// - create labels
	// - show commit button if points added
	// - updates player stats

	// Creates a label from a given string, position and parent object. Mostly used dynamically with
	// ability, cooldown and stat listing.
	internal GameObject CreateLabel(string text, Vector3 position, GameObject parent)
	{
		// Builds a bare GameObject with a centred UILabel that uses the game's number font, named
		// "lbl_" plus its text so it can be found by name. It is parented before its local scale
		// and position are set, so those values are relative to the given parent.
		GameObject textObject = new GameObject();
		UILabel guiText = (UILabel)textObject.AddComponent("UILabel");
		guiText.font = m_game.m_NumberFont;
		guiText.text = text;
		guiText.pivot = UIWidget.Pivot.Center;
		textObject.name = "lbl_" + text;
		textObject.transform.parent = parent.transform;
		textObject.transform.localScale = new Vector3(28.0f, 28.0f, 1.0f);
		textObject.transform.localPosition = position;

		return textObject;
	}

	// Constantly update character stats and show commit button
	private void Update()
	{
		// Runs every frame, so the commit button state and all labels follow the pending counts
		// and any stat changes without explicit refresh calls.
		showCommitButton();
		updateStats();
	}

	// Sets up UI (especially after resize)
	// - positions the UI elements
	internal void Resize()
	{
		// Each attribute container is resized as a whole, which carries its plus, minus and number
		// buttons and value labels with it.
		CController.resizeObject(m_XPBarRoot);
		CController.resizeObject(m_btnBack);
		CController.resizeObject(m_btnCommit);
		CController.resizeObject(m_objDex);		// Structure underneath Dex, Str, Vit and Foc
		CController.resizeObject(m_objFoc);		// buttons and labels. Contains all the controls and
		CController.resizeObject(m_objStr);		// labels for each stat.
		CController.resizeObject(m_objVit);
		rescaleUiLabel(m_lblName, CController.m_uiScaling);
		rescaleUiLabel(m_lblLevel, CController.m_uiScaling);
		rescaleUiLabel(m_lblGold, CController.m_uiScaling);
		rescaleUiLabel(m_lblPlat, CController.m_uiScaling);
		rescaleUiLabel(m_lblAttributePoints, CController.m_uiScaling);
		rescaleUiLabel(m_lblCommit, CController.m_uiScaling);
		rescaleUiLabel(m_lblArmour, CController.m_uiScaling);
		rescaleUiLabel(m_lblAttack, CController.m_uiScaling);
		rescaleUiLabel(m_lblCarriedItems, CController.m_uiScaling);
		rescaleUiLabel(m_lblDamage, CController.m_uiScaling);
		rescaleUiLabel(m_lblDefence, CController.m_uiScaling);
		rescaleUiLabel(m_lblEnergy, CController.m_uiScaling);
		rescaleUiLabel(m_lblEquipedWeight, CController.m_uiScaling);
		rescaleUiLabel(m_lblHealth, CController.m_uiScaling);
		rescaleUiLabel(m_lblSigilEnergy, CController.m_uiScaling);
		rescaleUiLabel(m_lblSigilHealth, CController.m_uiScaling);


		// Rescale the clip panels around the guild lists
		Vector4 baseClip = m_pnlLeft.GetComponent<UIPanel>().clipRange;
		// Clip ranges are defined against a 480x320 reference screen and scaled to the real one.
		// Example: a clip width of 240 on a 960-pixel-wide screen gives 240 / 480 * 960 = 480.
		float ratioWidth = (baseClip.z / originalScreenWidth);
		float ratioHeight = (baseClip.w / originalScreenHeight);
		float xWidthRatio = (baseClip.x / originalScreenWidth);
		float xHeightRatio = (baseClip.y / originalScreenHeight);
		float w = ratioWidth * Screen.width;
		float h = ratioHeight * Screen.height;
		float x = xWidthRatio * Screen.width;
		float y = xHeightRatio * Screen.height;
		m_pnlLeft.GetComponent<UIPanel>().clipRange = new Vector4(x, y, w, h);

		baseClip = m_pnlRight.GetComponent<UIPanel>().clipRange;
		ratioWidth = (baseClip.z / originalScreenWidth);
		ratioHeight = (baseClip.w / originalScreenHeight);
		xWidthRatio = (baseClip.x / originalScreenWidth);
		xHeightRatio = (baseClip.y / originalScreenHeight);
		w = ratioWidth * Screen.width;
		h = ratioHeight * Screen.height;
		x = xWidthRatio * Screen.width;
		y = xHeightRatio * Screen.height;
		m_pnlRight.GetComponent<UIPanel>().clipRange = new Vector4(x, y, w, h);
	}

	/// <summary>
	/// Multiplies the label's current scale rather than setting it, so calling this twice on the
	/// same label scales it twice.
	/// </summary>
	private void rescaleUiLabel(UILabel label, float scale)
	{
		label.transform.localScale *= scale;
	}

	// Show the commit button when one or more of the player's attributes changes.
	internal void showCommitButton()
	{
		// Only positive pending counts enable the button; the remaining pool is ignored.
		if (m_tempVit > 0 || m_tempDex > 0 || m_tempFoc > 0 || m_tempStr > 0)
		{
			m_btnCommitImage.isEnabled = true;
		}
		else
		{
			m_btnCommitImage.isEnabled = false;
		}
	}

	/// <summary>
	/// Base values come from the player object and combined values from the character details;
	/// updateStats compares the two to decide whether to show each bracketed label.
	/// </summary>
	internal void updateBaseStats()
	{
		m_dex = m_game.GetPlayer().GetBaseDexterity();
		m_str = m_game.GetPlayer().GetBaseStrength();
		m_foc = m_game.GetPlayer().GetBaseFocus();
		m_vit = m_game.GetPlayer().GetBaseVitality();

		m_dexCombined = m_details.m_dexterity;
		m_strCombined = m_details.m_strength;
		m_focCombined = m_details.m_focus;
		m_vitCombined = m_details.m_vitality;
	}

	// Update active character stats (dynamic attributes like energy, health)
	internal void updateStats()
	{
		// The whole redraw is skipped while the game or any link in the player, character data,
		// details chain is null, so labels keep their last text until data exists.
		if ((m_game != null) && (CGame.ThePlayer != null) && (CGame.ThePlayer.CharacterData != null) && (CGame.ThePlayer.CharacterData.CharacterDetails != null))
		{
			// The cached data and details references are refreshed each call, so a replaced
			// character object is picked up on the next frame.
			m_charData = CGame.ThePlayer.CharacterData;
			m_details = m_charData.CharacterDetails;

			updateBaseStats();

			m_lblArmour.text = "Armour: " + m_details.GetArmourValue();
			m_lblAttack.text = "Attack: " + m_details.GetAttack();
			// Shows the inventory item count against the fast travel limit from the character
			// details.
			m_lblCarriedItems.text = "Carried Items: " + m_game.m_playersInvent.m_InventoryItems.Count + "/" + m_details.GetFastTravelLimit();
			m_lblDamage.text = "Damage: " + m_details.GetWeaponDamage();
			m_lblDefence.text = "Defence: " + m_details.GetDefence();
			m_lblAttributePoints.text = "" + m_tempAttributePoints;
			m_lblSigilEnergy.text = "Sigils of Energy: " + CGame.ThePlayer.CharacterData.CharacterDetails.SigilsOfEnergy;
			m_lblSigilHealth.text = "Sigils of Health: " + CGame.ThePlayer.CharacterData.CharacterDetails.SigilsOfHealth;
			// The value label shows base plus pending. Example: base 10 and 2 pending shows "12"
			// in green; with 0 pending it shows "10" in white and the minus button is hidden.
			m_lblDexVal.text = "" + (m_dex + m_tempDex);
			if (m_tempDex == 0)
			{
				m_btnDexMinus.SetActive(false);
				m_lblDexVal.color = Color.white;
			}
			else if (m_tempDex > 0)
			{
				m_btnDexMinus.SetActive(true);
				m_lblDexVal.color = Color.green;
			}
			// The bracketed label appears only when combined differs from base, and shows combined
			// plus pending. Example: base 10, combined 13, pending 2 shows "(15)" in green;
			// combined 8 would show "(10)" in red.
			if (m_dex == m_dexCombined)
			{
				m_lblDexExt.enabled = false;
			}
			else
			{
				m_lblDexExt.enabled = true;
				m_lblDexExt.text = "(" + (m_dexCombined + m_tempDex).ToString() + ")";

				if (m_dexCombined > m_dex)
				{
					m_lblDexExt.color = Color.green;
				}
				else
				{
					m_lblDexExt.color = Color.red;
				}
			}

			m_lblEnergy.text = "Energy: " + m_details.GetEnergy() + "/" + m_details.GetMaxEnergy();
			m_lblEquipedWeight.text = "Equipped Weight: " + m_details.GetEncumbrance();
			m_lblFocVal.text = "" + (m_foc + m_tempFoc);
			if (m_tempFoc == 0)
			{
				m_btnFocMinus.SetActive(false);
				m_lblFocVal.color = Color.white;
			}
			else if (m_tempFoc > 0)
			{
				m_btnFocMinus.SetActive(true);
				m_lblFocVal.color = Color.green;
			}
			if (m_foc == m_focCombined)
			{
				m_lblFocExt.enabled = false;
			}
			else
			{
				m_lblFocExt.enabled = true;
				m_lblFocExt.text = "(" + (m_tempFoc + m_focCombined).ToString() + ")";
				if (m_focCombined > m_foc)
				{
					m_lblFocExt.color = Color.green;
				}
				else
				{
					m_lblFocExt.color = Color.red;
				}
			}

			// Coin amounts use the "n0" format: group separators and no decimals.
			m_lblGold.text = string.Format("{0:n0}", m_game.m_playersInvent.getCoins());
			m_lblHealth.text = "Health: " + m_details.GetHealth() + "/" + m_details.GetMaxHealth();
			m_lblLevel.text = "Level " + m_charData.m_level.ToString();
			m_lblName.text = m_charData.GetName();
			m_lblPlat.text = string.Format("{0:n0}", m_game.m_playersInvent.getPlatCoins());
			m_lblStrVal.text = "" + (m_str + m_tempStr);
			if (m_tempStr == 0)
			{
				m_btnStrMinus.SetActive(false);
				m_lblStrVal.color = Color.white;
			}
			else if (m_tempStr > 0)
			{
				m_btnStrMinus.SetActive(true);
				m_lblStrVal.color = Color.green;
			}
			if (m_str == m_strCombined)
			{
				m_lblStrExt.enabled = false;
			}
			else
			{
				m_lblStrExt.enabled = true;
				m_lblStrExt.text = "(" + (m_tempStr + m_strCombined).ToString() + ")";
				if (m_strCombined > m_str)
				{
					m_lblStrExt.color = Color.green;
				}
				else
				{
					m_lblStrExt.color = Color.red;
				}
			}
			m_lblVitVal.text = "" + (m_vit + m_tempVit);
			if (m_tempVit == 0)
			{
				m_btnVitMinus.SetActive(false);
				m_lblVitVal.color = Color.white;
			}
			else if (m_tempVit > 0)
			{
				m_btnVitMinus.SetActive(true);
				m_lblVitVal.color = Color.green;
			}
			if (m_vit == m_vitCombined)
			{
				m_lblVitExt.enabled = false;
			}
			else
			{
				m_lblVitExt.enabled = true;
				m_lblVitExt.text = "(" + (m_tempVit + m_vitCombined).ToString() + ")";
				if (m_vitCombined > m_vit)
				{
					m_lblVitExt.color = Color.green;
				}
				else
				{
					m_lblVitExt.color = Color.red;
				}
			}


			// The main bar fills over 100 experience; the segment bar shows the last digit scaled
			// to tenths. Example: 47 experience gives 0.47 on the main bar and (47 % 10) * 10 /
			// 100 = 0.70 on the segment bar.
			float totalXP = m_details.GetExperience();
			float sectionXP = (totalXP % 10) * 10;
			m_MainXPBar.value = totalXP / 100;
			m_SegmentXPBar.value = sectionXP / 100;

			// With an empty pool all four plus buttons are hidden, which is what stops plus clicks
			// once the pool is used up.
			if (m_tempAttributePoints == 0)
			{
				m_btnStrPlus.SetActive(false);
				m_btnVitPlus.SetActive(false);
				m_btnDexPlus.SetActive(false);
				m_btnFocPlus.SetActive(false);
			}
			else
			{
				m_btnStrPlus.SetActive(true);
				m_btnVitPlus.SetActive(true);
				m_btnDexPlus.SetActive(true);
				m_btnFocPlus.SetActive(true);
			}
		}
	}
	static float debugExp = 0;

	// Open the number box, supplying relevant information about the given stat
	private void ShowNumbox(eATTRIBUTE stat)
	{
		// For the chosen attribute, opens the box with the current pending count as its start
		// value and, as its maximum, the pool plus that pending count, so all points can be moved
		// in or out of this one attribute. The pending count is saved in m_oldSliderValue so the
		// confirm handler can work out the change.
		int numCount = 0;
		int numValue = 0;
		CUtilities.logDebug("ShowNumItem attempting to open");
		switch (stat)
		{
			case eATTRIBUTE.Strength:
				numCount = m_tempAttributePoints + m_tempStr;
				// Value labels hold only the number written by updateStats, so the parse reads
				// base plus pending.
				numValue = int.Parse(m_lblStrVal.text);
				m_oldSliderValue = m_tempStr;
				m_numbox.Open(m_tempStr, numCount, stat.ToString(), 0, (int)eATTRIBUTE.Strength);
				break;
			case eATTRIBUTE.Dexterity:
				numCount = m_tempAttributePoints + m_tempDex;
				numValue = int.Parse(m_lblDexVal.text);
				m_oldSliderValue = m_tempDex;
				m_numbox.Open(m_tempDex, numCount, stat.ToString(), 0, (int)eATTRIBUTE.Dexterity);
				break;
			case eATTRIBUTE.Focus:
				numCount = m_tempAttributePoints + m_tempFoc;
				numValue = int.Parse(m_lblFocVal.text);
				m_oldSliderValue = m_tempFoc;
				m_numbox.Open(m_tempFoc, numCount, stat.ToString(), 0, (int)eATTRIBUTE.Focus);
				break;
			case eATTRIBUTE.Vitality:
				numCount = m_tempAttributePoints + m_tempVit;
				numValue = int.Parse(m_lblVitVal.text);
				m_oldSliderValue = m_tempVit;
				m_numbox.Open(m_tempVit, numCount, stat.ToString(), 0, (int)eATTRIBUTE.Vitality);
				break;
		}
	}

	/// <summary>
	/// Ignores number changes; the result is applied only on confirm.
	/// </summary>
	public void NumBox_NumberChanged(ref int newNumber, UI_NumBox numBox)
	{
		// We don't need to check this.
	}

	/// <summary>
	/// Applies the difference between the confirmed value and the pending count saved when the box
	/// opened. Example: pool 3 and pending Strength 2 opens with a maximum of 5; confirming 4 sets
	/// the pool to 3 + 2 - 4 = 1 and pending Strength to 4.
	/// </summary>
	public void NumBox_ConfirmPressed(int finalValue, UI_NumBox numBox)
	{
		if (numBox != null)
		{
			m_tempAttributePoints = m_tempAttributePoints + m_oldSliderValue - finalValue;
			// The switch expects InfoID to be one of the enum values that ShowNumbox passes as its
			// last Open argument; any other ID still changes the pool but sets no attribute.
			switch (numBox.InfoID)
			{
				case (int)eATTRIBUTE.Strength:
					m_tempStr = finalValue;
					break;
				case (int)eATTRIBUTE.Dexterity:
					m_tempDex = finalValue;
					break;
				case (int)eATTRIBUTE.Focus:
					m_tempFoc = finalValue;
					break;
				case (int)eATTRIBUTE.Vitality:
					m_tempVit = finalValue;
					break;
			}
			m_numbox.Close();
		}
	}

	/// <summary>
	/// Cancel leaves the pool and pending counts as they were.
	/// </summary>
	public void NumBox_CancelPressed(UI_NumBox numBox)
	{
		// We don't need to do anything.
	}

	public void NumBox_BoxClosed(UI_NumBox numBox)
	{

	}

	// Private member variables
	private CGame m_game;								// Game object cached object reference
	private Camera m_statsCamera;						// Camera for character screen

	private UILabel m_lblArmour;						// The ui label representing player stats
	private UILabel m_lblAttack;						// in the Inventory (top left)
	private UILabel m_lblCarriedItems;
	private UILabel m_lblDamage;
	private UILabel m_lblDefence;
	private UILabel m_lblDexVal;
	private UILabel m_lblDexExt;
	private UILabel m_lblEnergy;
	private UILabel m_lblEquipedWeight;
	private UILabel m_lblFocVal;
	private UILabel m_lblFocExt;
	private UILabel m_lblGold;							// Money and name labels
	private UILabel m_lblHealth;
	private UILabel m_lblLevel;
	private UILabel m_lblName;
	private UILabel m_lblPlat;
	private UILabel m_lblStrVal;
	private UILabel m_lblStrExt;
	private UILabel m_lblVitVal;
	private UILabel m_lblVitExt;
	/// <summary>
	/// Shows the remaining pool, not the total unspent points.
	/// </summary>
	private UILabel m_lblAttributePoints;				// Information numbers around the character (to increase character stats)
	private UILabel m_lblCommit;						// "Commit" button label
	private UISlider m_MainXPBar;						// 5 - 90+ level progress bar (shows level progress)
	private UISlider m_SegmentXPBar;					// 1 - 4 level progress bar (shows skill point tracking)
	private UIPanel m_pnlTextClip;						// Panel containing list of NPCs with level descriptors

	private GameObject m_btnBack;						// Back button (swap to other screen)
	private GameObject m_btnCommit;						// Commit attribute points button
	private UIImageButton m_btnCommitImage;				// Image of the commit button (changes on hover)
	private GameObject m_btnDexPlus;					// Plus, minus and number buttons (accessed through btn handler)
	private GameObject m_btnDexNum;						// Opens numeric keypad/numbox to select attribute points to use
	private GameObject m_btnDexMinus;
	private GameObject m_btnFocPlus;
	private GameObject m_btnFocNum;
	private GameObject m_btnFocMinus;
	private GameObject m_btnStrPlus;
	private GameObject m_btnStrNum;
	private GameObject m_btnStrMinus;
	private GameObject m_btnVitPlus;
	private GameObject m_btnVitNum;
	private GameObject m_btnVitMinus;

	private GameObject m_pnlLeft;						// Handle to Clipped, draggable table listing NPCs with level descriptions
	private GameObject m_pnlRight;

	private GameObject m_objDex;						// Container with structure for number or equipment ring slot
	private GameObject m_objStr;						// (for positioning labels, buttons and clickable space
	private GameObject m_objVit;						// surrounding each attribute)
	private GameObject m_objFoc;
	private GameObject m_pnlMain;

	private Vector2 m_screenSize = new Vector2(1.0f, 1.0f);
	private Vector2 m_totalDrag = new Vector2(0.0f, 0.0f);

	/// <summary>
	/// Reference screen size that clip ranges in Resize are scaled from.
	/// </summary>
	private float originalScreenHeight = 320;
	private float originalScreenWidth = 480;

	private UILabel m_lblSigilEnergy;
	private UILabel m_lblSigilHealth;

	/// <summary>
	/// Pending points per attribute, not yet committed; updateStats adds them to the base values
	/// for display and commit sends them as they stand.
	/// </summary>
	internal int m_tempDex;
	internal int m_tempStr;
	internal int m_tempFoc;
	internal int m_tempVit;
	/// <summary>
	/// Points still left to spend; plus clicks and number-box confirms take from it and minus
	/// clicks give back.
	/// </summary>
	internal int m_tempAttributePoints;
	/// <summary>
	/// Pending count of the attribute that was open when the number box opened; read back in
	/// NumBox_ConfirmPressed.
	/// </summary>
	private int m_oldSliderValue;

	/// <summary>
	/// Base attribute values from the player, refreshed each updateStats.
	/// </summary>
	private int m_dex;
	private int m_str;
	private int m_foc;
	private int m_vit;

	/// <summary>
	/// Attribute values from the character details; when one differs from its base, updateStats
	/// shows it in brackets.
	/// </summary>
	private int m_dexCombined;
	private int m_strCombined;
	private int m_focCombined;
	private int m_vitCombined;
	private GameObject m_objStatsContents;


	private GameObject m_resistanceTemplate;

	private GameObject m_XPBarRoot;

	private CCharacterData m_charData; // Redundant variable (holds reference to character data from player)
	private CCharacterDetails m_details; // Redundant variable (holds reference to character details from character data)

	/// <summary>
	/// Number box built in Awake and parented beside pnlMain; this screen is its owner.
	/// </summary>
	private UI_NumBox m_numbox;
};
