/*
 * Interface for members that take or lose control of a prioritized layer.
 */
using UnityEngine;

interface ICH_LayerMember
{
	CH_LayerManager.PriorityLevel LayerPriority { get; }

	bool HasLayerControl { get; }

	void LostLayerControl();
	void TakeLayerControl();

	bool StillRequiresControl();
}
