/*
 * Decides which member of one display layer is in control, and switches the layer camera on when a
 * member takes control and off when resigning leaves no member in control. Members are kept in a
 * list sorted by descending LayerPriority, but in a contest between two members the one with the
 * lower LayerPriority value wins, and a tie goes to the current controller. Callers claim the
 * layer through CanTakeControl and TakeControl and release it through ResignControl or
 * RemoveMember. Update resigns the controller once it stops requiring control.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

class CH_LayerManager
{
	
	private ICH_LayerMember m_controllingMember;
	
	#region Public definitions
	
	public enum PriorityLevel
	{
		ControllerLoading,
		LevelLoading,
		AlertPopup,
		XML_POPUP,
		CommonPopup,
	}
	#endregion

	/// <summary>
	/// AddMember keeps this list sorted by descending LayerPriority, and ResignControl scans it for
	/// a successor.
	/// </summary>
	private List<ICH_LayerMember> m_activeMembers = new List<ICH_LayerMember>();
	
	private UICamera m_layerCamera;
	private UIAnchor m_layerAnchor;
		
	private CommonValues.DisplayLayers m_layerID = CommonValues.DisplayLayers.None;

    internal CH_LayerManager(UICamera layerCamera, UIAnchor layerAnchor, CommonValues.DisplayLayers layerID)
    {
        m_layerCamera = layerCamera;
        m_layerAnchor = layerAnchor;
    }
	
	#region Outside interface functions
	
	internal bool CanTakeControl(ICH_LayerMember requestingLayer)
	{												
		if (m_controllingMember != null)
		{  				
			if (HighestPriorityLayer(m_controllingMember, requestingLayer) == m_controllingMember)
			{
				return false;
			}
		}
		
		return true;
	}
		
	
	internal void TakeControl(ICH_LayerMember requestingLayer)
	{		
		// make sure it has been added to the list
		if (!m_activeMembers.Contains(requestingLayer))
		{			
			AddMember(requestingLayer);
		}
		
		if (m_controllingMember != null)
		{ 
			// A requester that is already the controller also passes this test, so it gets
			// LostLayerControl followed by TakeLayerControl.
			if (HighestPriorityLayer(m_controllingMember, requestingLayer) == requestingLayer)
			{				
				m_controllingMember.LostLayerControl();
				requestingLayer.TakeLayerControl();
				m_controllingMember = requestingLayer;								
			}
		}
		else 
		{			
			requestingLayer.TakeLayerControl();
			m_controllingMember = requestingLayer;
		}		
		if (m_controllingMember != null)
		{
			m_layerCamera.gameObject.SetActive(true);
		}
			
	}
	
	internal void ResignControl(ICH_LayerMember requestingLayer)
	{		
		// Does nothing unless requestingLayer is the current controller.
		if (m_controllingMember == requestingLayer)
		{
			m_controllingMember.LostLayerControl();
			m_controllingMember = null;
			
			// The successor search starts at the resigning member's position and moves toward the
			// end of the list, skipping members that no longer require control; if the member is
			// not in the list, the scan starts at 0.
			int index = m_activeMembers.IndexOf(requestingLayer);
			if (index < 0)
			{
				index = 0;
			}
			
			while (index < m_activeMembers.Count && m_controllingMember == null)
			{					
				ICH_LayerMember nextContestant = m_activeMembers[index];
				if (nextContestant.StillRequiresControl() && nextContestant != requestingLayer)
				{
					nextContestant.TakeLayerControl();
					m_controllingMember = nextContestant;
				}
				index++;
			}
			
			if (m_controllingMember == null)
			{
				m_layerCamera.gameObject.SetActive(false);
			}
		}


	}

	#endregion
	
	internal void Update()
	{		
		if (m_controllingMember != null)
		{
			if (!m_controllingMember.StillRequiresControl())
			{				
				ResignControl(m_controllingMember);			
			}
		}
	}
	
	/// <summary>
	/// Returns the member with the lower LayerPriority value, and layer1 on a tie: priorities 5 and
	/// 2 return layer2, and 3 and 3 return layer1.
	/// </summary>
	private ICH_LayerMember HighestPriorityLayer(ICH_LayerMember layer1, ICH_LayerMember layer2)
	{
		if (layer1.LayerPriority > layer2.LayerPriority)
		{
			return layer2;			
		}
		
		return layer1;
	}
	
	
	#region Internal manipulation
	internal void AddMember(ICH_LayerMember newMember)
	{
		if (!m_activeMembers.Contains(newMember))
		{
			m_activeMembers.Add(newMember);
			// resort the list to maintain order
			m_activeMembers.Sort(ComparePriority);		
		}
	}
	
	internal void RemoveMember(ICH_LayerMember oldMember)
	{
		if (m_controllingMember == oldMember)
		{
			// Resigning before removal lets the successor scan start from this member's position
			// in the list.
			ResignControl(oldMember);
		}
		m_activeMembers.Remove(oldMember);
	}

	
	/// <summary>
	/// Puts higher LayerPriority values first.
	/// </summary>
	private int ComparePriority(ICH_LayerMember x, ICH_LayerMember y)
	{
		if (x.LayerPriority > y.LayerPriority)
		{
			return -1;
		}
		if (x.LayerPriority < y.LayerPriority)
		{
			return 1;
		}		
		return 0;		
	}
	#endregion
}
