/*
 * Queues XML-driven popups and shows them one at a time over everything else, all on the same
 * overlay anchor. AddPopup builds a popup hidden at the back of the queue. Update, called each
 * frame, takes the layer from the layer manager, turns off the game HUD's clickable layer and
 * shows the popup at the head of the queue. ClosePopup(CXML_Popup) only flags a popup, and
 * RemovePopup destroys the flagged ones two Update calls later. Once the queue is empty, the HUD
 * is re-enabled, layer control is given up and the HTML engine fonts are cleared.
 */
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// Class to control the display popups from xml
/// as well as text popups from elsewhere - anything that is an xml popup and
/// needs to be displayed over everything else stays under this
/// </summary>
class CXML_PopupContainer : ICH_LayerMember
{
    /// <summary>
    /// Usually the head of m_currentPopups, or the entry at index 1 while the head is flagged for
    /// removal; null means Update may show the queue head.
    /// </summary>
    private CXML_Popup				m_activePopup;						// The popup currently being displayed
    private CController				m_controller;						// The overlay screen owner
    private List<CXML_Popup>		m_currentPopups;					// The current popup queue
    private List<CXML_Popup>		m_closingPopups;					// Any popups we are about to close
    private CH_LayerManager			m_layerManager;						// The layer manager
    private GameObject				m_overlayAnchor;					// The screen to anchor the overlay controls to
    /// <summary>
    /// Counts Update calls since the last ClosePopup(CXML_Popup), and RemovePopup runs when it
    /// reaches exactly 2. Because it starts at zero, it also triggers one RemovePopup on the second
    /// Update after construction.
    /// </summary>
    private int						updateCounter;
    /// <summary>
    /// Set true only in TakeLayerControl and false only in LostLayerControl.
    /// </summary>
    private bool					m_hasLayerControl = false;			// Whether we currently have control of the game layer

    internal CXML_PopupContainer(CController controller, CH_LayerManager layerManager, GameObject overlayAnchor)
    {
        m_activePopup = null;
        m_controller = controller;
        m_currentPopups = new List<CXML_Popup>();
        m_closingPopups = new List<CXML_Popup>();
        m_overlayAnchor = overlayAnchor;
        m_layerManager = layerManager;
        m_layerManager.AddMember(this);
    }

    internal CXML_Popup ActivePopup { get { return m_activePopup; } }

    /// <summary>
    /// Destroys every popup in the closing list and empties it; Update calls this last on every
    /// frame.
    /// </summary>
    protected void ClearClosingPopups()
    {
        for(int i = 0; i < m_closingPopups.Count; i ++)
        {
            m_closingPopups[i].Destroy();
            m_closingPopups[i] = null;
        }
        m_closingPopups.Clear();
    }

    /// <summary>
    /// Destroys and drops every queued popup; unlike RemovePopup, it leaves the active popup, the
    /// HUD and layer control untouched.
    /// </summary>
    protected void ClearCurrentPopups()
    {
        for (int i = 0; i < m_currentPopups.Count; i++)
        {
            m_currentPopups[i].Destroy();
            m_currentPopups[i] = null;
        }
        m_currentPopups.Clear();
    }

    internal int popupCount() { return m_currentPopups.Count; } // The number of popups in the queue

    /// <summary>
    /// Show builds the popup under the overlay anchor and Hide immediately hides it, so it waits
    /// ready but invisible until Update promotes it from the queue head.
    /// </summary>
    internal void AddPopup(CXML_Popup newPopup)
    {
        newPopup.Show(m_overlayAnchor, 13);
        newPopup.Hide();
        m_currentPopups.Add(newPopup);
    }

    /// <summary>
    /// Makes the popup the queue head and shows it at once, hiding whatever was active; unlike
    /// Update, it neither takes layer control nor disables the HUD.
    /// </summary>
    internal void AddPopupToStart(CXML_Popup newPopup)
    {
        if(m_currentPopups.Count > 0)
        {
            m_currentPopups.Insert(0, newPopup);
        }
        else
        {
            m_currentPopups.Add(newPopup);
        }
        if(m_activePopup != null)
        {
            m_activePopup.Hide();
        }
        m_activePopup = newPopup;
        if (newPopup != null)
        {
            newPopup.Show(m_overlayAnchor, 13);
        }
    }

    /// <summary>
    /// Closing is deferred: the popup is flagged and its label cleared now, and resetting
    /// updateCounter makes the second following Update destroy it through RemovePopup.
    /// </summary>
    internal void ClosePopup(CXML_Popup thePopup) { thePopup.NeedsRemoved = true; thePopup.ClearLabel(); updateCounter = 0; }
    internal void RemovePopup()
    {
        // Destroys every flagged popup; i-- makes up for RemoveAt shifting the next entry into the
        // current index, so flagged entries at 0 and 1 are both caught.
        for(int i = 0; i < m_currentPopups.Count; i++)
        {
            if(m_currentPopups[i].NeedsRemoved)
            {
                CXML_Popup thePop = m_currentPopups[i];
                m_currentPopups.RemoveAt(i);
                thePop.Destroy();
                i--;
            }
        }
        // Only when the queue is fully empty is the active popup destroyed and the HUD, the layer
        // and the fonts released.
        if (m_currentPopups.Count == 0)
        {
            if(m_activePopup != null)
            {
                m_activePopup.Destroy();
            }
            m_activePopup = null;
            if(m_controller != null && CGame.Instance != null)
            {
                CGame.GameHUD.enableClickableLayer(true);
            }
            m_layerManager.ResignControl(this);
            ClearFonts();
        }
        
    }
    /// <summary>
    /// Destroys the first queued popup with this ID, and also destroys the active popup if it has
    /// the same ID; returns true if either matched. Unlike the flag-based overload, it acts at once
    /// and does not release the HUD or the layer.
    /// </summary>
    internal bool ClosePopup(int popupID)
    {
        bool wasClosed = false;
        for(int i = 0; i < m_currentPopups.Count && wasClosed == false; i++)
        {
            CXML_Popup thePop = m_currentPopups[i];
            if(thePop.GetID() == popupID)
            {
                m_currentPopups.RemoveAt(i);
                thePop.Destroy();
                wasClosed = true;
            }
        }
        if(m_activePopup != null && m_activePopup.GetID() == popupID)
        {
            if(m_activePopup != null)
            {
                m_activePopup.Destroy();
            }
            m_activePopup = null;
            wasClosed = true;
        }
        return (wasClosed);
    }

    private bool PopupIsOpen()
    {
        if (m_activePopup != null) { return true; }
            
        return false;
    }
    
    /// <summary>
    /// Order per frame: the active popup updates, a waiting popup is promoted if allowed, control
    /// is released if nothing remains, then the deferred removal and the closing list are
    /// processed.
    /// </summary>
    internal void Update()
    {
        if (m_activePopup != null)
        {
            m_activePopup.Update();                          
        }
        // A queued popup is shown only while this container holds the layer or the manager lets it
        // take control; otherwise the queue waits and is retried next frame.
        if (m_activePopup == null && m_currentPopups.Count > 0)
        {
            if(m_hasLayerControl || m_layerManager.CanTakeControl(this))
            {
                if(!m_hasLayerControl)
                {
                    m_layerManager.TakeControl(this);
                    if(m_controller != null && CGame.Instance != null)
                    {
                        CGame.GameHUD.enableClickableLayer(false);
                    }
                }
                m_activePopup = m_currentPopups[0];
                m_activePopup.Show(m_overlayAnchor, 13);    
            }        
        }
        else if(m_activePopup != null && m_activePopup.NeedsRemoved && m_currentPopups.Count > 1)
        {
            // When the active popup is flagged and another waits behind it, the popup at index 1
            // is shown at once instead of waiting for RemovePopup to clear the head.
            if (m_hasLayerControl || m_layerManager.CanTakeControl(this))
            {
                if (!m_hasLayerControl)
                {
                    m_layerManager.TakeControl(this);
                    if (m_controller != null && CGame.Instance != null)
                    {
                        CGame.GameHUD.enableClickableLayer(false);
                    }
                }
                m_activePopup = m_currentPopups[1];
                m_activePopup.Show(m_overlayAnchor, 13);
            }
        }
        
        // Releases the layer when nothing is showing or queued but control is still held, for
        // example after ClosePopup(int) emptied the queue without releasing anything.
        if (m_activePopup == null && m_currentPopups.Count == 0 && m_hasLayerControl == true)
        {
            if (m_controller != null && CGame.Instance != null)
            {
                CGame.GameHUD.enableClickableLayer(true);
            }
            m_layerManager.ResignControl(this);
            ClearFonts();
        }
        updateCounter++;
        if(updateCounter == 2)
        {
            RemovePopup();
        }        
        ClearClosingPopups();
    }

    private void ClearFonts()
    {
        HTMLEngine.HtEngine.Device.ClearFonts();
    }

    #region ICH_LayerMember implementation

    public CH_LayerManager.PriorityLevel LayerPriority { get { return CH_LayerManager.PriorityLevel.XML_POPUP; } }

    public bool HasLayerControl { get { return m_hasLayerControl; } }


    /// <summary>
    /// Hides and forgets the active popup without removing it from the queue, so Update shows the
    /// queue head again once control returns.
    /// </summary>
    public void LostLayerControl()
    {
        m_hasLayerControl = false;
        if (m_activePopup != null)
        {
            m_activePopup.Hide();
            m_activePopup = null;
        }
    }

    public void TakeLayerControl()
    {
        m_hasLayerControl = true;
    }

    /// <summary>
    /// True while a popup is showing or any is still queued.
    /// </summary>
    public bool StillRequiresControl()
    {
        if (m_activePopup != null || m_currentPopups.Count > 0){ return true; }
        return false;
    }

    #endregion
}
