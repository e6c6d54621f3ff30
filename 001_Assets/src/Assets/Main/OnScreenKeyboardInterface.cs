using System;
using UnityEngine;
using Assets.Engine.Consts;

namespace Assets.Main
{
	
	/// <summary>
	/// IKeyboard over a drawn keyboard prefab. Text lives in editableString; done is set by Enter
	/// on one line, by Done, or by a tap outside (menus); Close tears down the keyboard, colliders
	/// and preview label.
	/// </summary>
	public class OnScreenKeyboardInterface : IKeyboard
	{
		private OnScreenKeyboard osk = null;
		private GameObject keyboardObject = null;
		private GameObject colliderObject = null;
		private GameObject offKeyboardCollider = null;
		private GameObject labelObject = null;
		private bool bLabelIsPassword = false;		
		private bool deletingChar = false;
		
		public bool bInGameChatCase = false;
		
		private bool labelRequired = false;
		
		private bool done = false;
		
		private string editableString = string.Empty;
		private string lastAdditionsToString = string.Empty;
		private int maxLines = 1;

		
		public OnScreenKeyboardInterface ()
		{
			
		}
		
		#region MonoBehaviour methods
		
		public int MaxLines
		{
			set { maxLines = value; }
		}

		public string GetEditableString()
		{
			return editableString;
		}

		public OnScreenKeyboard GetKeyboard()
		{
			return osk;
		}

		public GameObject GetKeyboardObject(){return keyboardObject;}
		

		private void InstantiateKeyboard()
		{
			GameObject prefabKeyboard = Resources.Load("OnScreenKeyboard/Prefabs/SimpleQWERTY_Square") as GameObject;
			// The prefab's component is sized before instantiation so the clone inherits the
			// screen-based key sizes.
			osk = prefabKeyboard.GetComponent<OnScreenKeyboard>();
			
			CalculateSize();
			
			keyboardObject = UnityEngine.Object.Instantiate(prefabKeyboard) as GameObject;
			
			// Re-point osk at the live clone; after this, setting sizes on the prefab no longer
			// affects the shown keyboard.
			osk = keyboardObject.GetComponent<OnScreenKeyboard>();
		}
		
		private void CreateColliders()
		{	
			CUtilities.logDebug("Creating colliders");
			// RecursiveFind is handed controller before the null check below, so ControllerObject
			// must exist by this point.
			GameObject controller = GameObject.Find("ControllerObject");
			CUtilities.RecursiveFind(controller,"ControllerOverlaysCamera").SetActive(true);
						
			if(controller != null && controller.GetComponentInChildren<UIPanel>() != null)
            {
				UIPanel panel = controller.GetComponentInChildren<UIPanel>();
				// The panel is raised to depth 10 while the keyboard is open; DestroyCollider puts
				// it back to 0.
				panel.depth = 10;
				
				// Create the collider that makes the Keyboard go away
				colliderObject = new GameObject();
				colliderObject.name = "chatKeyboardCollider";
				colliderObject.transform.parent = panel.transform;
				colliderObject.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
				colliderObject.layer = panel.gameObject.layer;
				
				BoxCollider boxCollider = (BoxCollider) colliderObject.AddComponent<BoxCollider> ();
				
				UIWidget w = colliderObject.AddComponent<UIWidget>();
				w.depth = 10;
				
				w.width = (int)osk.screenRect.width;
				w.height = (int)(Screen.height - osk.screenRect.height);
				boxCollider.size = new Vector3(osk.screenRect.width,osk.screenRect.height,0.0f);
				boxCollider.center = new Vector3(osk.screenRect.left,-osk.screenRect.top/2,-10);
				
				boxCollider.isTrigger = true;
                
				//collider that the keyboard disappears upon hitting
                offKeyboardCollider = new GameObject();
                offKeyboardCollider.name = "offKeyboardCollider";
                offKeyboardCollider.transform.parent = panel.transform;
                offKeyboardCollider.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
                offKeyboardCollider.layer = panel.gameObject.layer;
   
                BoxCollider offboxCollider = (BoxCollider) offKeyboardCollider.AddComponent<BoxCollider> ();
              	
                UIWidget w2 = offKeyboardCollider.AddComponent<UIWidget>();
                w2.depth = 10;
                
                w2.width = (int)osk.screenRect.width;
                w2.height = (int)(Screen.height - osk.screenRect.height);
				offboxCollider.size = new Vector3(osk.screenRect.width,osk.screenRect.height,0.0f);
                offboxCollider.center = new Vector3(osk.screenRect.left,(Screen.height - osk.screenRect.top)/2,-10);

                offboxCollider.isTrigger = true;
                
                offKeyboardCollider.AddComponent<UIEventListener>();     
                // Only the off-keyboard collider listens for presses; chatKeyboardCollider has no
                // listener.
                UIEventListener.Get(offKeyboardCollider).onPress += ColliderPressed;
            }
		}
		
		private void DestroyCollider()
		{
			GameObject controller = GameObject.Find("ControllerObject");
			// The depth reset goes through the child named "Panel", while CreateColliders raised
			// the first UIPanel child; these must be the same panel.
			UIPanel mainMenu = CUtilities.RecursiveFind(controller, "Panel").GetComponent<UIPanel>();
			mainMenu.depth = 0;
			CUtilities.RecursiveFind(controller,"ControllerOverlaysCamera").SetActive(false);
			
			UnityEngine.Object.Destroy(colliderObject);
			UnityEngine.Object.Destroy(offKeyboardCollider);				
		}
		
		private void ColliderPressed(GameObject go,bool isPressed)
		{
			// In menus a tap outside only marks the entry done and leaves the keyboard up; in
			// in-game chat it closes everything.
			if(isPressed && !bInGameChatCase)
			{
				Done();
			}	
			else if(isPressed)
				Close ();

				
		}
		
		private void CalculateSize()
		{
			// Sizes follow screen width only. At 1280 px wide: font 32, standard key 91x91, large
			// key 160x91, space 640x91.
			osk.keyStyle.fontSize = Screen.width/40;
			osk.lgeKeySize.x = Screen.width/8;
			osk.lgeKeySize.y = Screen.width/14;
			osk.stdKeySize.x = Screen.width/14;
			osk.stdKeySize.y = Screen.width/14;
			osk.spaceKeySize.x = Screen.width/2;
			osk.spaceKeySize.y = Screen.width/14;
		}
		
	#endregion
		
	#region Interface
			
		public void Open (string startString)
		{
			// Open reuses the existing keyboard and colliders, so calling it twice keeps one
			// keyboard and only resets the text and done.
			if(keyboardObject == null)
			{
				InstantiateKeyboard();
			}
			
			if(colliderObject == null)
			{
				CreateColliders();
			}
			
			editableString = startString;
			keyboardObject.SetActive(true);
			done = false;
		}
		
		public void Close ()
		{
			if(keyboardObject != null)
			{
				UnityEngine.Object.Destroy(keyboardObject);
				keyboardObject = null;
	            editableString = string.Empty;
				// done becomes true here, so a caller polling IsDone also sees a Close as
				// finished; WasCancelled is always false.
				done = true;
				bInGameChatCase = false;
				// These per-use settings are reset only when a keyboard was open.
				MaxLines = 1;
			}
			
			if(colliderObject != null)
			{
				DestroyCollider();
			}
			
			if (labelObject != null)
			{
				DestroyLabel();
				labelRequired = false;
			}
		}


	    public void HideInput (bool hide)
	    {
		
		}

	    public bool Visible ()
	    {
        
		    if(keyboardObject != null)
                return keyboardObject.active;
            return false;
	    }

	    public string GetText ()
	    {
		    return  editableString;
	    }
		
		public string GetInProgressText()
		{
			return lastAdditionsToString;
		}

	    public void SetText (string value)
	    {
		    editableString = value; 
	    }

	    public bool IsActive ()
	    {
		    if(keyboardObject != null)
                return keyboardObject.active;
            return false;
	    }

	    public void SetActive (bool active)
	    {
		    if(keyboardObject != null)
		    {
				// Showing or hiding again clears a previous done.
				done = false;
                keyboardObject.SetActive(active);
		    }
	    }

	    public bool IsDone ()
	    {
		    return done;
	    }

	    public bool WasCancelled ()
	    {
		    return false;
	    }
		
		
		private void Done()
		{
			done = true;
		}
		
	#endregion	
		
		/// <summary>
		/// Must be called every frame by the owner; it is not a MonoBehaviour. It needs osk, so it
		/// cannot run before the first Open.
		/// </summary>
		public void Update()
		{
		    string keyPressed = osk.GetKeyPressed();
			// Cleared each frame so GetInProgressText only reports what was typed this frame.
			lastAdditionsToString = string.Empty;
		    // Notes:
		    // You may want to append the text in "keyPressed" to your editable text
		    // Use the backspace to remove a character, shift to change to caps, etc...
		    if(keyPressed != string.Empty)
		    {   
			    deletingChar = false;
			    // Backspace on empty text does nothing, and deletingChar stays false.
			    if(keyPressed=="Backspace" || keyPressed == "Del")
			    {
				    if(editableString.Length > 0)
				    {
					    editableString = editableString.Substring(0,editableString.Length-1);
					    deletingChar = true;
				    }
			    }
			    else if(keyPressed=="Close")
			    {
				    Close();
			    }
			    else if(keyPressed=="Enter")
			    {
					// With more than one line allowed, Enter adds a newline; only Done or a tap
					// outside finishes.
					if(maxLines == 1)
					{
						Done ();
					}
					else
						editableString += "\n";
			    }
			    else if(keyPressed=="123")
			    {
				    osk.SetShiftState(ShiftState.Numbers);
			    }
			    else if(keyPressed=="ABC")
			    {
				    osk.SetShiftState(ShiftState.Off);
			    }
			    else if(keyPressed=="Space")
			    {
				    editableString+=" ";
			    }
			    else if(keyPressed=="Done")
			    {
				    Done();
			    }
				else if(keyPressed=="Caps")
				{
					osk.SetShiftState(osk.GetShiftState() == ShiftState.CapsLock? ShiftState.Off:ShiftState.CapsLock);
				}
				else if(keyPressed=="⇧ ")
				{
					// The key name includes the trailing space; it has to match the prefab's label
					// exactly.
					osk.SetShiftState(osk.GetShiftState() == ShiftState.Shift? ShiftState.Off:ShiftState.Shift);
				}
			    else // Add the text
			    {
					lastAdditionsToString = keyPressed;
				    editableString+=keyPressed;
			    }
				if(labelRequired)
				{
					UpdateLabel();
				}
		    }
		}

		
		public void CreateLabelIfNeeded(UIInput thisInput)
		{
			Vector3 screenPos = UICamera.currentCamera.WorldToScreenPoint(thisInput.transform.position);
			
			// Input y relative to the screen centre. It is compared with keyboardTopY, the keyboard top in
			// the same frame: for an 800 px screen with osk y at 500, keyboardTopY is -100.
			float thisInputY = screenPos.y - Screen.height/2;
			
			//have to adjust for the input having a different y position than the LABEL we're about to make
			//right now one the Input right now we have the UIInput object and the UILabel child objects
			
			CUtilities.logDebug("Trying to create label");
			bLabelIsPassword = false;
			Rect oskRect = osk.screenRect;
			UILabel thisLabel = thisInput.GetComponentInChildren<UILabel>();
			
	        if(thisInput.inputType == UIInput.InputType.Password)
	        {
				bLabelIsPassword = true;
			}
			// Only the input named inptBody gets the bodyAnchor offset.
			if(thisInput.name == "inptBody")
			{
				//THIS nonsense is UNFORTUNATELY the function that determines whose y position gets adjusted because 
				//NO OTHER parent calls its render thing in-y, and this is the only objecet that isnt in the mainPanel.
				//It has its own special OnGUI scroller
				//this will look bad if/when a new window of this stuff gets put in our game
				//we would need to generalize this function for more situations then
				CUtilities.logDebug("Special case: MAIL INPUT BODY");
				GameObject bodyAnchor = GameObject.Find ("bodyAnchor");
				if(bodyAnchor != null)
				{
					CUtilities.logDebug ("Adjusting input y position by taking away " + bodyAnchor.transform.localPosition.y);	
					thisInputY -= bodyAnchor.transform.localPosition.y;
				}
			}
			
			float labelHeight = thisLabel.height;
			
			int keyboardTopY = (int)(Screen.height/2 - oskRect.y);
			
			CUtilities.logDebug("Comparison = " + thisInputY + "<" + keyboardTopY);
			//gettign positions relative to the top right
			if(thisInputY < keyboardTopY)
			{
				
				//Create a label in the same spot as the Input label and make it as large as the keyboardRect its going to disappear to
				//this'll make it transparent to the keyboard. If I could, i'd even try to set a gradient texture
				CUtilities.logDebug("y position of keyboard IS greater than that of the input - creating the label now");
				labelRequired = true;
				GameObject controller = GameObject.Find("ControllerObject");
				CUtilities.RecursiveFind(controller,"ControllerOverlaysCamera").SetActive(true);
				
				if(controller != null && controller.GetComponentInChildren<UIPanel>() != null)
	            {
					UIPanel panel = controller.GetComponentInChildren<UIPanel>();
					
					//Create the label itself first	
					
					labelObject = new GameObject();
					labelObject.name = "KeyboardLabel";
					labelObject.transform.parent = panel.transform;
					labelObject.layer = panel.gameObject.layer;
					// Scale is set again at 0.66 once the components are added; this first value
					// only matters until then.
					labelObject.transform.localScale = new Vector3(CController.m_uiScaling, CController.m_uiScaling, CController.m_uiScaling);
					
					//y = keyboard spot is -osk.height - so somewhere around where it was but a little higher
					//the label is pivoted in the bottom left corner, so thats the pivot we translate at
					
					labelObject.transform.localPosition = new Vector3(0.0f,keyboardTopY,0.0f);
					
					
					UIWidget w = labelObject.AddComponent<UIWidget>();
					w.depth = 10;
					w.width = (int)oskRect.width;
					w.height = (int)labelHeight;
					w.pivot = UIWidget.Pivot.Bottom;
					
					UILabel labelComponent = labelObject.AddComponent<UILabel>();
					labelComponent.maxLineCount = maxLines;
					labelComponent.color = Color.black;
					labelComponent.pivot = UIWidget.Pivot.Bottom;
					
				    // With no font taken from an object named "Label" the preview is dropped.
				    // labelRequired is already true, but UpdateLabel does nothing without
				    // labelObject.
				    if(GameObject.Find("Label") != null && GameObject.Find("Label").GetComponent<UILabel>().font) 
				    {
					    labelComponent.font = GameObject.Find("Label").GetComponent<UILabel>().font; 
					}
					else
					{
						DestroyLabel ();
						return;
					}
					
				    
					//this is the way we do asterisks
				    if(bLabelIsPassword)
				    {
					    // Masking uses thisInput.value's length over editableString, so
					    // editableString must be at least as long or ToCharArray throws.
					    char[] nothing = new char[thisInput.value.Length];
						nothing = editableString.ToCharArray(0,thisInput.value.Length);
					    for(int i = 0; i < nothing.Length; i++)
					    {
						    nothing[i] = '*';
					    }
					    string somestars = new string(nothing);
					    labelComponent.text =somestars;
				    }
				    else
					    labelComponent.text =thisInput.value;
				
				    labelComponent.depth = 1;
				    
					labelComponent.overflowMethod = UILabel.Overflow.ResizeFreely;
					labelComponent.width = w.width;	
					
				    UITexture t = labelObject.AddComponent<UITexture>();
				
				    t.mainTexture = Resources.Load(Constants.TEXTURES_DIRECTORY + "/whitescreen") as Texture;
				    t.pivot = UIWidget.Pivot.Bottom;
					
					t.width = w.width;
					t.height = w.height;
					
					//hitting the resize button on Unity here 
					labelObject.transform.localScale = new Vector3(.66f*CController.m_uiScaling, .66f*CController.m_uiScaling,.66f*CController.m_uiScaling);
					labelObject.transform.localPosition = new Vector3(0.0f,keyboardTopY,0.0f);
				}
			}			
		}	

		private void DestroyLabel()
		{
			if(labelObject != null && labelObject.GetComponent<UITexture>() != null && labelObject.GetComponent<UITexture>().mainTexture != null)
	    			Resources.UnloadAsset(labelObject.GetComponent<UITexture>().mainTexture);
			
			UnityEngine.Object.Destroy(labelObject);
			
			// labelRequired is left as it is here; Close clears it.
			bLabelIsPassword = false;
		}
		
		private void UpdateLabel()
		{
			if(labelObject != null)
			{
				//this is the way we do asterisks - if we're bullets affecting the font then the catch is that you'll have to change the lenght of the whole
				//string cos thats what the asterisks refer to
				if(bLabelIsPassword)
				{
			    	char[] nothing = new char[editableString.Length];
					nothing = editableString.ToCharArray(0,editableString.Length);
					// After a delete every character is masked; after typing, the last character
					// stays visible until the next key.
					if(deletingChar)
					{
						for(int i = 0; i < nothing.Length; i++)
			    		{
							nothing[i] = '*';
						}
					}
					else
					{
						for(int i = 0; i < nothing.Length-1; i++)
			    		{
							nothing[i] = '*';
						}
					}
					string somestars = new string(nothing);
					labelObject.GetComponent<UILabel>().text = somestars;
					deletingChar = false;
				}
				else
					labelObject.GetComponent<UILabel>().text =editableString;
					
					
				UITexture t = labelObject.GetComponent<UITexture>();
				// The white backing grows with the label, which resizes freely as lines are added.
				t.height = labelObject.GetComponent<UILabel>().height;					
			}
		}


		
	}
}
