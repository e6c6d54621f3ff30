/*
 * Draws a filled editor gizmo for the object's box or capsule collider in the object's local
 * space, coloured differently when the object's name starts with "-"; other collider types draw
 * nothing.
 */
using UnityEngine;

public class ColliderGizmo : MonoBehaviour 
{
	void OnDrawGizmos()
	{	
		if (collider.GetType() == typeof(BoxCollider))
		{
			if (collider.name.StartsWith("-"))
			{
				Gizmos.color = new Color(1f,0f,0f);
			}
			else
			{
				Gizmos.color = new Color(0.75f,0f,0.75f);
			}

			BoxCollider boxCollider = collider as BoxCollider;
			
			Gizmos.matrix = transform.localToWorldMatrix;
			Gizmos.DrawCube(boxCollider.center, boxCollider.size);					
		}
		else if (collider.GetType() == typeof(CapsuleCollider))
		{
			if (collider.name.StartsWith("-"))
			{
				Gizmos.color = new Color(0f,0f,1);
			}
			else
			{
				Gizmos.color = new Color(0f,0.75f,0.75f);
			}

			CapsuleCollider capsuleCollider = collider as CapsuleCollider;
			
			Gizmos.matrix = transform.localToWorldMatrix;
			
			// The capsule is drawn as three boxes whose footprints form a rough octagon; the axis
			// with the smaller scale is stretched by the scale ratio, so with x scale 2 and z
			// scale 1 the z extent uses radius * 2 and both axes end up equally wide in world
			// space.
			float ellipseScale = Mathf.Max(transform.localScale.x, transform.localScale.z) / Mathf.Min(transform.localScale.x, transform.localScale.z);
			float xScale = transform.localScale.x > transform.localScale.z ? capsuleCollider.radius : capsuleCollider.radius * ellipseScale;
			float zScale = transform.localScale.x < transform.localScale.z ? capsuleCollider.radius : capsuleCollider.radius * ellipseScale;
		
			Vector3 size = new Vector3(xScale * 0.7f, capsuleCollider.height, zScale * 1.95f);
			Gizmos.DrawCube(capsuleCollider.center, size);
			size = new Vector3(xScale * 1.95f, capsuleCollider.height, zScale * 0.7f);
			Gizmos.DrawCube(capsuleCollider.center, size);
			
			size = new Vector3((xScale * 1.5f), capsuleCollider.height, (zScale * 1.5f));
			Gizmos.DrawCube(capsuleCollider.center, size);
		}		
	}
}
