using UnityEngine;
 
[RequireComponent(typeof(Camera))] //We need one of these also
public class CubemapRender : MonoBehaviour 
{
	public Cubemap cubemap;
	public Cubemap waterCubemap;
};
