/*
 * Wraps one popup page. It holds the built container, plus the page parser when the page came from
 * a string or a file, and it drives showing, hiding, per-frame closing and teardown. Construction
 * either parses the content or adopts a ready container, then stamps it with the popup ID. Show
 * draws the page and adds its colliders the first time, and later calls only reactivate it.
 * SetContainer must be called before Update can close the popup, and Destroy releases the contents
 * and the parser's compiler.
 */
using System.Collections.Generic;
using XML_containers;

using UnityEngine;

class CXML_Popup
{
    /// <summary>
    /// Stays null when the popup is built from a ready container. In that case Show can only
    /// reactivate a base object that already exists; it cannot draw the page for the first time.
    /// </summary>
    private XML_PageParser m_pageParser = null;
    private CXML_Container m_xmlContents = null;
    private CXML_PopupContainer m_container = null;
    private bool m_needsRemoved = false;

    private int UI_WIDTH = 480;
    private int UI_HEIGHT = 320;

    //--------------------------------------------------------------
    internal CXML_Popup(CController controller, int popupID, CXML_Container xmlContents)
    {
        init();
        m_xmlContents = xmlContents;
        m_xmlContents.SetPopupID(popupID);
    }

    //--------------------------------------------------------------
    internal CXML_Popup(CController controller, int popupID, string stringData)
    {
        init();
        XML_PageParser parser = new XML_PageParser(controller);
        parser.Controller = controller;

        parser.parseString(stringData);
		
        // parser.m_container is read only after parsing, because each parse replaces the container
        // the parser made in its constructor with a fresh one.
        m_xmlContents = parser.m_container;
        m_xmlContents.SetPopupID(popupID);
        m_pageParser = parser;
    }

    //--------------------------------------------------------------
    internal CXML_Popup(CController controller, int popupID, string filename, List<string> replacementStrs)
    {
        init();
        XML_PageParser parser = new XML_PageParser(controller);
        parser.m_controller = controller;

        // If the file cannot be loaded, LoadedSuccessfully stays false, and Show later deactivates
        // the container instead of drawing it.
        parser.parseFileWithName(filename, replacementStrs);
		
        m_xmlContents = parser.m_container;
        m_xmlContents.SetPopupID(popupID);
        m_pageParser = parser;
    }

    internal CXML_Container xmlContents
    {
        get
        {
            return m_xmlContents;
        }
    }

    /// <summary>
    /// While this is true, Update does not ask the owning popup container to close this popup.
    /// </summary>
    public bool NeedsRemoved
    {
        get
        {
            return m_needsRemoved;
        }
        set
        {
            m_needsRemoved = value;
        }
    }

    ~CXML_Popup()
    {

    }

    //--------------------------------------------------------------
    internal void init()
    {

        // Every constructor calls this first, before the contents are assigned, so m_container
        // stays null until SetContainer is called.
        m_container = null;
        m_xmlContents = null;
    }

    //--------------------------------------------------------------
    internal int GetID()
    {
        // Returns -1 when there are no contents.
        if (m_xmlContents != null)
        {
            return m_xmlContents.GetPopupID();
        }
        return -1;
    }

    //--------------------------------------------------------------
    internal void Destroy()
    {
        m_xmlContents.Destroy();
        // The parser's compiler is disposed through CleanUp before the parser reference is
        // dropped.
        if (m_pageParser != null)
        {
            m_pageParser.CleanUp();
            m_pageParser.compiler = null;
            m_pageParser = null;
        }
    }

    //--------------------------------------------------------------
    internal void Show(GameObject containingObject, int layer)
    {
        // An existing base object means the page was drawn before. It is only reactivated, and a
        // zero drag resets its panel position.
        GameObject baseObject = m_xmlContents.GetBaseObject();
        if (baseObject != null)
        {
            baseObject.SetActive(true);
            m_xmlContents.panelDragged(null, new Vector2(0, 0));
        }
        else if (m_pageParser != null && m_pageParser.LoadedSuccessfully)
        {
            m_pageParser.Draw(containingObject);
            baseObject = m_xmlContents.GetBaseObject();
            if (baseObject != null)
            {
                CUtilities.SetLayerRecursively(baseObject, layer);
            }

            // The main box collider covers the whole content, scaled by the UI scaling factor.
            BoxCollider collider = m_xmlContents.GetGameObject().AddComponent<BoxCollider>();
            Vector3 colliderSize = collider.size;
            colliderSize.x = m_xmlContents.ContentWidth * CController.m_uiScaling;
            colliderSize.y = m_xmlContents.ContentHeight * CController.m_uiScaling;
            collider.size = colliderSize;
            Vector3 colliderCenter = collider.center;
            // The centre offsets make the box start at the content's top-left corner and extend
            // right and down. For example, content of 200 by 100 at scaling 2 gives a size of 400
            // by 200 and a centre of (200, -100, 0).
            colliderCenter.x = colliderSize.x / 2f;
            colliderCenter.y = -colliderSize.y / 2f;
            colliderCenter.z = 0f;
            collider.center = colliderCenter;

            // Each object registered as needing a collider gets an NGUI widget collider, flattened
            // to z 0 like the main box.
            for (int i = 0; i < m_xmlContents.m_objectsNeedingCollider.Count; i++)
            {
                collider = NGUITools.AddWidgetCollider(m_xmlContents.m_objectsNeedingCollider[i]);
                colliderCenter = collider.center;
                colliderCenter.z = 0f;
                collider.center = colliderCenter;
            }

            // Drag info is set up only after all colliders exist, and then a zero drag positions
            // the panel.
            m_xmlContents.SetUpDragInfo();
            m_xmlContents.panelDragged(null, new Vector2(0, 0));
        }
        else
        {
            // Container shouldn't be active;
            m_xmlContents.SetActive(false);
        }
    }
	
    /// <summary>
    /// Only deactivates the base object; a later Show reactivates it without redrawing.
    /// </summary>
    internal void Hide()
    {
        GameObject a = m_xmlContents.GetBaseObject();
        if (a != null)
        {
            a.SetActive(false);
        }
    }

    internal void ClearLabel()
    {
        // Only the first UILabel found under the game object is cleared.
        if (m_xmlContents.GetGameObject() != null && m_xmlContents.GetGameObject().GetComponentInChildren<UILabel>() != null)
        {
            m_xmlContents.GetGameObject().GetComponentInChildren<UILabel>().text = string.Empty;
        }
    }
    // Per frame update
    internal void Update()
    {
        if (m_xmlContents != null)
        {
            // When the contents report that they are outside their active type, they are
            // deactivated. On that same frame, an inactive popup not yet flagged for removal asks
            // its container to close it. m_container must be set through SetContainer by then.
            bool stillActive = m_xmlContents.StillInActiveType();
            if (!stillActive) { m_xmlContents.SetActive(stillActive); }

            if (!m_xmlContents.GetActive() && !NeedsRemoved)
            {
                m_container.ClosePopup(this);
            }
        }
    }

    internal void SetContainer(CXML_PopupContainer newVal)
    {
        m_container = newVal;
    }
}
