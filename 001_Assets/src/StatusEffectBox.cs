using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary> 
/// Read status effect popup data and display information players. 
/// </summary> 
public class StatusEffectBox : MonoBehaviour
{
   // The spacing below the status window, before UI scaling.
   private const int DEFAULT_SPACING_SIZE = 25;

   private CController m_controller;
   private bool m_dataSet;
   private UISprite m_imgBack;
   private UITexture m_imgStatusImage;
   private UILabel m_lblText;
   private UILabel m_lblTime;
   private UILabel m_lblTitle;
   private GameObject m_objContainer;
   private IStatusPopupHolder m_owner;
   private IDictionary<int, string> m_strings;
   private IStringManager stringManager;
   /// <summary>
   /// Any value of zero or below, including the default -1, means Update shows no countdown.
   /// </summary>
   private double m_expiryTime = -1;
   private string m_filename = string.Empty;
   private int m_statusEffectID = -1;
   private string m_text = string.Empty;
   private string m_title = string.Empty;

   internal int StatusEffectID
   {
      get
      {
         return m_statusEffectID;
      }
   }

   //===========================================================
   // <summary>Initialization function used after creation.</summary> 
   //===========================================================
   void Start()
   {
      // Find the status effect image. 
      GameObject objStatusImage = CUtilities.RecursiveFind(gameObject, "imgStatusImage");
      if (objStatusImage != null)
         m_imgStatusImage = objStatusImage.GetComponent<UITexture>();

      // Check for the image back and make its collider cover the screen. 
      GameObject objBack = CUtilities.RecursiveFind(gameObject, "imgStatusBack");
      // The backing's collider is stretched to the screen size so a press anywhere closes the
      // popup. Auto-resize is turned off first so the widget does not size the collider back to
      // itself.
      if (objBack != null)
      {
         m_imgBack = objBack.GetComponent<UISprite>();
         m_imgBack.autoResizeBoxCollider = false;

         BoxCollider backCollider = m_imgBack.GetComponent<BoxCollider>();
         backCollider.size = new Vector3(Screen.width, Screen.height);
      }

      // Find the label for the status effect text. 
      GameObject objName = CUtilities.RecursiveFind(gameObject, "lblText");
      if (objName != null)
         m_lblText = objName.GetComponent<UILabel>();

      // Find the label for the status effect title. 
      GameObject objDesc = CUtilities.RecursiveFind(gameObject, "lblTitle");
      if (objDesc != null)
         m_lblTitle = objDesc.GetComponent<UILabel>();

      // Check for the time and create the text for the status effect time text. 
      GameObject objTime = CUtilities.RecursiveFind(gameObject, "lblTime");
      if (objTime != null)
         m_lblTime = objTime.GetComponent<UILabel>();

      // Find the container for the information. 
      m_objContainer = CUtilities.RecursiveFind(gameObject, "objStatusWindow");
      CController.resizeObject(m_objContainer);

      // If the data was set before starting, go ahead and set it up now. 
      if (m_dataSet)
      {
         SetUpPopupWithData();
      }

      // Requires imgStatusBack to exist; m_imgBack is used here without a check.
      UIEventListener.Get(m_imgBack.gameObject).onPress += StatusBoxPressed;
      // This runs after the backing has grown for the text, so the offset uses the final height:
      // half the height plus 25, both scaled. For example, height 200 at scaling 1 gives y = -125.
      m_objContainer.transform.localPosition = new Vector3(
         0,
         -(GetHeight() /2) *CController.m_uiScaling - DEFAULT_SPACING_SIZE *CController.m_uiScaling,
         0);
   }

   //===========================================================
   // <summary> 
   // Sets up the status effect box with all the information for the popup. 
   // </summary> 
   // <param name="owner">The holder notified when the popup closes.</param> 
   // <param name="controller">The parent controller.</param> 
   // <param name="filename">The filename for the status effect image.</param> 
   // <param name="title">The title of the status effect.</param> 
   // <param name="text">Information about the status effect.</param> 
   // <param name="expiryTime">The time until the effect expires.</param> 
   // <param name="statusEffectID">The status effect id to display.</param> 
   //===========================================================
   internal void SetData(IStatusPopupHolder owner, 
                         CController controller, 
                         string filename, 
                         string title,                        
                         string text, 
                         double expiryTime,
                         int statusEffectID)
   {
      m_filename = filename;
      m_title = title;
      m_text = text;
      m_expiryTime = expiryTime;
      m_dataSet = true;
      m_owner = owner;
      m_controller = controller;
      // Requires a non-null controller. The hud_strings table is read again on every call.
      stringManager = m_controller.StringManager;
      m_strings = stringManager.ReadStringIDsIntoVector("hud_strings");
      m_statusEffectID = statusEffectID; 

      // m_lblTitle is set only in Start, so this builds the popup only after Start; before that,
      // Start builds it.
      if (m_lblTitle != null)
      {
         SetUpPopupWithData();
      }
   }

   internal void UpdateData(
      string filename,
      string title,
      string text,
      int statusEffectID,
      double expiryTime)
   {
      // Before Start, only the stored values change. The texture reloads only when the filename
      // differs. Unlike SetUpPopupWithData, this does not touch the backing height.
      if (m_lblTitle != null)
      {
         if (filename != m_filename)
         {
            m_imgStatusImage.mainTexture = CController.LoadTextureForFilename("Icons/" + filename);
            m_imgStatusImage.pivot = UIWidget.Pivot.TopLeft;
            m_imgStatusImage.gameObject.transform.localPosition = new Vector3(0, 0, 0);
         }

         m_lblText.text = text;
         m_lblTitle.text = title;
      }

      m_filename = filename;
      m_title = title;
      m_text = text;
      m_expiryTime = expiryTime;
   }

   //===========================================================
   // <summary> 
   // Set up the popup window. 
   // </summary> 
   //===========================================================
   private void SetUpPopupWithData()
   {
      // Get the texture from the filename then set up the UIs based on that. 
      m_imgStatusImage.mainTexture = CController.LoadTextureForFilename("Icons/" + m_filename);
      m_imgStatusImage.pivot = UIWidget.Pivot.TopLeft;
      m_imgStatusImage.gameObject.transform.localPosition = new Vector3(0, 0, 0);

      m_lblText.text = m_text;
      m_lblTitle.text = m_title;

      // Resize the backing. 
      float fontHeight = m_lblText.printedSize.y * m_lblText.transform.localScale.y;
      // The backing only grows, by the printed text height times the label's scale, e.g. 100 + 40
      // = 140. Each call adds the text height again.
      if (fontHeight > 0)
      {
         float newHeight = m_imgBack.height;
         newHeight += fontHeight;
         m_imgBack.height = (int)newHeight;
      }
   }

   //===========================================================
   // <summary> 
   // Update the display of the effect time. 
   // </summary> 
   //=========================================================== 
   void Update()
   {
      CController controller = m_controller;

      // Do real time updates
      if (m_expiryTime > 0)
      {
         // Both times are in seconds.
         double currentTime = m_expiryTime;
         double systemTime = controller.SystemcurrentTimeSeconds();
         double difference = currentTime - systemTime;

         // Once the time has passed, the label keeps its last text.
         if (difference >= 0)
         {
            // Seconds are rounded and minutes truncated: 150.4 s left gives 2 minutes and 30
            // seconds.
            int realSecondsLeft = (int)Math.Round(difference % 60);
            int _chargeMinutes = (int)difference/60;

            // String 3 takes seconds only, string 1 is used above one minute, and string 2 for
            // exactly one minute. A missing string leaves the label unchanged.
            if (_chargeMinutes == 0)
            {
               string upgradeTime = stringManager.GetStringForID(m_strings, 3);
               if (upgradeTime != null)
               {
                  upgradeTime = CUtilities.CreateFormattedString(upgradeTime, realSecondsLeft);
                  m_lblTime.text = upgradeTime;
               }
            }
            else if (_chargeMinutes > 1)
            {
               string upgradeTime = stringManager.GetStringForID(m_strings, 1);
               if (upgradeTime != null)
               {
                  upgradeTime = CUtilities.CreateFormattedString(upgradeTime, _chargeMinutes, realSecondsLeft);
                  m_lblTime.text = upgradeTime;
               }
            }
            else
            {
               string upgradeTime = stringManager.GetStringForID(m_strings, 2);
               if (upgradeTime != null)
               {
                  upgradeTime = CUtilities.CreateFormattedString(upgradeTime, _chargeMinutes, realSecondsLeft);
                  m_lblTime.text = upgradeTime;
               }
            }
         }
      }
   }

   //===========================================================
   // <summary> 
   // Destroy the object. 
   // </summary> 
   //===========================================================
   internal void Destroy()
   {
      // Destroys the whole popup object, not just this component.
      Destroy(gameObject);
   }

   //===========================================================
   // <summary> 
   // Close the popup event. 
   // </summary> 
   //=========================================================== 
   internal void StatusBoxPressed(GameObject go, bool isPressed)
   {
      // The owner is told before the object is destroyed.
      if (m_owner != null)
      {
         m_owner.PopupClosed(this);
      }
      Destroy();
   }

   //===========================================================
   // <summary> 
   // Gets the height of the backing. 
   // </summary> 
   //=========================================================== 
   private float GetHeight()
   {
      return m_imgBack.height;
   }
}
