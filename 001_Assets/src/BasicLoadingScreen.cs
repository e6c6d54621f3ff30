/*
 * Layer member for a loading screen that only tracks whether it holds layer control:
 * TakeLayerControl and LostLayerControl flip the flag that HasLayerControl reports.
 */
using UnityEngine;


class BasicLoadingScreen : ICH_LayerMember
{
	private bool m_hasLayerControl=false;
	
	protected CController m_controller;
	private CH_LayerManager.PriorityLevel m_priority;
	
	public BasicLoadingScreen(CController controller, CH_LayerManager.PriorityLevel priority){
		m_controller=controller;
		LayerPriority=priority;
	}
		
	#region ICH_LayerMember implementation
	public CH_LayerManager.PriorityLevel LayerPriority{
		get{
			// The getter ignores the stored m_priority and always reports ControllerLoading.
			return CH_LayerManager.PriorityLevel.ControllerLoading;	// no matter if loading screen gets placed in the basic manager
		}
		set{
			m_priority = value;
		}
	}
	public bool HasLayerControl{
		get{
			return m_hasLayerControl;
		}
	}
	
	public void LostLayerControl ()
	{
		m_hasLayerControl=false;
	}
	
	public void TakeLayerControl ()
	{
		m_hasLayerControl=true;
	}
	
	public bool StillRequiresControl ()
	{
		// Always reports that it still needs control.
		return true;
	}
	#endregion
}
