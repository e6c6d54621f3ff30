/*
 * One stop of a lightning bolt. Its set comes from index, and Lightning reads the position,
 * divisions and locked flag and drives the particle material's fade.
 */
using UnityEngine;
using System;

public class LightningNode : MonoBehaviour {
	public int index;
	public bool locked = true;
	public float size=40f;
	
	internal Vector3 position;
	internal int divisions;
	internal Material material;

    internal void Initialize() {
		// The position is cached once, so later moves of the transform are not seen by Lightning.
		position = transform.position;
		if (particleSystem != null) {
			material = particleSystem.renderer.material;
		}
		gameObject.SetActive(false);		
	}	

    void OnDrawGizmos() {
        // Seeding with the index gives all nodes of one set the same gizmo colour every frame; the
        // random seed is then taken from the clock again.
        UnityEngine.Random.seed = index;
		Gizmos.color = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
		if (locked) {
			Gizmos.DrawSphere(transform.position, 1f);
		} else {
			Gizmos.DrawWireSphere(transform.position, 1f);
		}
		
        UnityEngine.Random.seed = (int)DateTime.Now.Ticks;        
    }	

	internal void UpdateRadiants(Color color) {
		if (material != null) {
			material.SetTextureOffset("_MainTex", new Vector2(UnityEngine.Random.value, 0f));
			// Lightning passes grey from white to black, so the red channel fades from 1 to 0.
			material.SetFloat("_Fade", color.r);
		}
	}
}
