/*
 * Component holding a flow map's scale offset and rotation for other code to read.
 */
using UnityEngine;
 
public class FlowMap : MonoBehaviour
{
	public float scaleOffset;
	public float rotation;
};
