using System;
using Assets;
using Assets.Main.TokenVendors;
using UnityEngine;

/// <summary> 
/// Class responsible for handling a submitted support request. 
/// </summary> 
class CUI_SupportRequest : MonoBehaviour, IButtonHandler
{
   //The camera that renders this screen.		
   Camera m_supportRequestCamera;

   GameObject m_btnBack;
   GameObject m_btnSend;
   GameObject m_lblMain;
   GameObject m_lblSubject;
   GameObject m_imgTitle;

   CGame m_game;

   /// <summary>
   /// These are static, so the last accepted text outlives this screen. Only a passing check
   /// overwrites them.
   /// </summary>
   internal static string m_subject = string.Empty;
   internal static string m_main = string.Empty;

   #region IButtonHandler
   GameObject IButtonHandler.ButtonContainingObject
   {
      get
      {
         return gameObject;
      }
   }

   /// <summary>
   /// Back re-enables the switch HUD camera before returning to the game screen.
   /// </summary>
   void IButtonHandler.ButtonPressed(GameObject button)
   {
      if (button == m_btnBack)
      {
         CGame.GameHUD.m_SwitchHud.m_SwitchCamera.enabled = true;
         m_game.setNextScreen(CGame.GameScreen.Game);
      }
      else if (button == m_btnSend)
      {
         // checkMain runs first and && short-circuits, so an empty body reports only its own
         // message. Both checks store the text that sendRequest reads from the static fields.
         if (checkMain() && checkSubject())
         {
            sendRequest();
         }
      }
   }
   #endregion
   //===========================================================
   // used for initialization.
   //===========================================================
   void Awake()
   {
      CUtilities.SetUpButtonManager(this);

      // Get the camera object.
      m_supportRequestCamera = CUtilities.RecursiveFind(gameObject, "SupportRequestCamera").GetComponent<Camera>();

      // Find the buttons by name and set them up.
      m_btnBack = CUtilities.RecursiveFind(gameObject, "btnBack");
      // These three are searched scene-wide by name, not under this object like btnBack.
      m_btnSend = GameObject.Find("btnSend");

      // Set up the text input labels for mainand subject.
      m_lblMain = GameObject.Find("lblMain");
      m_lblSubject = GameObject.Find("lblSubject");

      // Set up the Title.
      m_imgTitle = CUtilities.RecursiveFind(gameObject, "imgTitle");

      // A failure here is only logged, but screenFinishedLoading below still needs m_game.
      try
      {
         m_game = GameObject.Find("GameController").GetComponent<CGame>();
         m_game.m_UI_IG_SupportRequest = this;
      }
      catch (Exception ex)
      {
         CUtilities.logDebug(ex.Message + ex.StackTrace);
      }

      // Resize the UIs
      resize();

      // Enable the cameras for drawing
      EnableCameras();

      // Reported last, after registering with CGame, resizing and enabling the camera.
      m_game.screenFinishedLoading(CGame.GameScreen.Support);
   }


   //===========================================================
   // <summary> 
   // Enables the cameras needed for displaying the support UI.
   // </summary> 
   //===========================================================
   private void EnableCameras()
   {
      m_supportRequestCamera.enabled = true;
   }

   //===========================================================
   // <summary> 
   // Resize the UI objects.
   // </summary>
   //===========================================================
   private void resize()
   {
      CController.resizeObject(m_btnBack);
      CController.resizeObject(m_btnSend);
      CController.resizeObject(m_lblSubject);
      CController.resizeObject(m_lblMain);
   }

   //===========================================================
   // <summary> 
   // Once per frame function for use with animating.
   // </summary>
   //=========================================================== 
   void Update()
   {

   }

   //===========================================================
   // <summary> 
   // Checks the user has input some text for the subject of the request.
   // </summary> 
   // <return> 
   // Result of the check.
   // </return>
   //===========================================================
   internal bool checkSubject()
   {
      string checkSubject = m_lblSubject.GetComponent<UIInput>().value;
      // Null and empty text fail; whitespace-only text passes.
      if (string.IsNullOrEmpty(checkSubject))
      {
         m_game.AddLine("Please enter a subject.", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0, false);
         return false;
      }
      else
      {
         m_subject = checkSubject;
         return true;
      }
   }

   //===========================================================
   // <summary> 
   // Checks the user has input some text for the main part of the request.
   // </summary> 
   // <return> 
   // Result of the check.
   // </return>
   //===========================================================
   internal bool checkMain()
   {
      string checkMain = m_lblMain.GetComponent<UIInput>().value;
      if (string.IsNullOrEmpty(checkMain))
      {
         m_game.AddLine("Please enter information about your issue.", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0, false);
         return false;
      }
      else
      {
         m_main = checkMain;
         return true;
      }
   }

   //===========================================================
   // <summary> 
   // Sends the request.
   // </summary>
   //===========================================================
   internal void sendRequest()
   {
      m_game.m_controller.m_networkManager.sendSupportRequest(m_subject, m_main);
   }
}
