using UnityEngine;
using System.Linq;

using System.Collections.Generic;

/// <summary>
/// Manages the alert being handled and passes on a priority of being an alert
/// to the Layer manager at the point the Alert is currently being shown.
/// </summary>
internal class AlertManager : ICH_LayerMember
{
	#region PRIVATE MEMBERS
	/// <summary>
	/// Pending alerts in the order queued; the newest is shown first and a duplicate title plus
	/// text pair is never added twice.
	/// </summary>
	private List<AlertStub> m_pendingAlerts = new List<AlertStub>();
	private AlertStub m_currentAlertStub;
	/// <summary>
	/// Unity layer index applied to every child of the shown alert so it draws on the overlay
	/// layer.
	/// </summary>
	private int m_overlayLayer = 13;

	// Layer management.
	private CH_LayerManager m_layerManager;
	private GameObject m_overlayAnchor;
	
	// The alert to be drawn.
	private BasePopupContainer m_alertContainer;
	/// <summary>
	/// Set only by TakeLayerControl and cleared by LostLayerControl; the layer manager drives it,
	/// not this class.
	/// </summary>
	private bool m_hasLayerControl;
	#endregion
	
	#region CONSTRUCTORS
	/// <summary>
	/// Initializes a new instance of the AlertManager class.
	/// </summary>
	/// <param name='layerManager'>
	/// Used to handle interrupting / pausing the game when an alert is shown.
	/// </param>
	/// <param name='overlayAnchor'>
	/// The point on the overlay to draw the alert from.
	/// </param>
	internal AlertManager(
		CH_LayerManager layerManager, GameObject overlayAnchor)
	{
		m_overlayAnchor = overlayAnchor;
		m_layerManager = layerManager;
	}
	#endregion
	
	#region PRIVATE FUNCTIONS
	/// <summary>
	/// Handle the logic of removing the alert after it has been shown.
	/// </summary>
	internal void Update()
	{
		// If we have been given permission to close the alert, clean this
		// up and leave.
		if (m_alertContainer != null && m_alertContainer.Closed())
		{
			// Destroy the popup before clearing the stub so the next block sees both as null and
			// can show the next queued alert in the same frame.
			this.m_alertContainer.Destroy();
			this.m_alertContainer = null;
			this.m_currentAlertStub = null;
			
			CUtilities.logDebug("AlertManager::Update - TimeToBeDestroyed "); 
		}
		
		// Check for alerts to handle (Alert not on-screen and have a pending
		// alert to show).
		if (this.m_currentAlertStub == null
			&& this.m_alertContainer == null
			&& this.m_pendingAlerts.Count > 0)
		{
			// Push an alert to the screen if this class already has control of the layer, or 
			// if we don't and can take it with our priority level.
			if (m_hasLayerControl || m_layerManager.CanTakeControl(this))
			{
				// Take control of the layer if this is the first time we are popping a 
				// pending alert up.
				if ( !m_hasLayerControl ) 
				{
					// Only asked once per run of alerts; later alerts reuse the control already
					// held.
					m_layerManager.TakeControl(this);
				}
				
				// Take the most recently queued alert.
				this.m_currentAlertStub
					= m_pendingAlerts[m_pendingAlerts.Count - 1];
				// Removes by reference, so only this stub leaves the list even if another has the
				// same text.
				this.m_pendingAlerts.Remove(this.m_currentAlertStub);
	
				// Create the new alert.
				this.m_alertContainer = (new BasePopupContainer(
					this.m_overlayAnchor,
					0d,
					true,
					true,
					this.m_currentAlertStub.Title,
					this.m_currentAlertStub.MainText));
	
		        // Set all child objects to the alert layer (needs to go after
				// the creation since we are not sure whether there will be
				// any other layer changes otherwise).
				CUtilities.SetLayerRecursively(
					m_alertContainer.PopupObject.gameObject,
					m_overlayLayer);
			}
		}
		
		// Tidy up after ourselves when no more alerts are queued & shown - the 'If' is because 
		// some script left us no gain control incorrectly, but retained control over our layer. 
		if ((this.m_currentAlertStub == null) 
				&& (this.m_pendingAlerts.Count == 0) && m_hasLayerControl) 
		{
			// Runs even while a popup is still on screen if its stub was cleared, so control is
			// given back as soon as nothing is queued or current.
			m_layerManager.ResignControl(this);
		}
	}
	
	#endregion
	
	#region PUBLIC FUNCTIONS

	/// <summary>
	/// Create an alert to show at the next available time, pushing the current one into the menu.
	/// Generates a title using the base alert object (pnlBasePopup).
	/// </summary>
	/// <param name='title'>Title shown on the alert.</param>
	/// <param name='mainText'>Text shown in the scrollable box.</param>
	internal void CreateAlert(string title, string mainText)
	{
		// A new alert displaces the one on screen: it goes back into the queue and is shown again
		// once newer alerts are dealt with.
		if (m_alertContainer != null && m_currentAlertStub != null) 
		{
			m_pendingAlerts.Add (m_currentAlertStub);
			m_alertContainer.Destroy();
			m_alertContainer = null;
			m_currentAlertStub = null;
		}
		// Duplicate check compares both title and text; an alert that matches one already queued,
		// including one just requeued above, is dropped.
		for (int alertIndex = 0; alertIndex < m_pendingAlerts.Count; alertIndex++) 
		{
			if (m_pendingAlerts [alertIndex].Title == title 
				&& m_pendingAlerts[alertIndex].MainText == mainText) 
			{
				return;
			}
		}
		AlertStub newStub = new AlertStub(title, mainText);
		m_pendingAlerts.Add(newStub);
	}

	#endregion
	
	#region INTERFACE IMPLEMENTATIONS
	
	/// <value>
	/// The priority of this popup
	/// </value>
	public CH_LayerManager.PriorityLevel LayerPriority
	{
		// Fixed priority the layer manager uses to decide whether this manager may take control.
		get { return CH_LayerManager.PriorityLevel.AlertPopup; }
	}

	/// <value>
	/// Do we have our layer control away from everyone else.
	/// </value>
	public bool HasLayerControl
	{
		get { return m_hasLayerControl; }
	}

	/// <summary>
	/// Called when multiple managers try to take control.  If they can't all have control concurrently, the layer manager will ask managers to give up control, and then call TakeLayerControl when all managers have yielded control.
	/// If there are multiple top-level scenes besides us, we will lose control, but the scene that takes control will not call TakeLayerControl.
	/// </summary>
	public void LostLayerControl() 
	{
		// Whatever is here won't be handling our control - don't push it back
		// up, last line of defence before we give up the alert.
		this.m_hasLayerControl = false;
		// The interrupted alert is closed and requeued, so it shows again when control returns;
		// Update destroys it next frame.
		if( this.m_alertContainer != null && this.m_currentAlertStub != null) 
		{
			this.m_alertContainer.PrepareToClose();
			this.m_pendingAlerts.Add(m_currentAlertStub);
		}
	}

	/// <summary>
	/// Take control at the end of this frame.  Control of a layer should be relatively immediate.  If not, there should be one specific scene in control of the Layer (such as the level loading scene).
	/// LostLayerControl will be called if we loose control with this call.
	/// </summary>
	public void TakeLayerControl() 
	{
		this.m_hasLayerControl = true;
	}

	/// <summary>
	/// Indicates whether the manager still required control at this point.
	/// </summary>
	/// <returns>True if we still have an alert to display / wish to display, otherwise false.</returns>
	public bool StillRequiresControl()
	{
		// Used by the layer manager to ask whether control is still wanted; true while an alert is
		// shown or any are queued.
		return (this.m_currentAlertStub != null
				|| this.m_pendingAlerts.Count > 0);
	}
	
	#endregion
}
