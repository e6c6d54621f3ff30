/*
 * Loads one character mesh prefab and times the load and 200 instantiations under this object,
 * logging both in milliseconds.
 */
using UnityEngine;
using Lidgren.Network;
using System.Collections.Generic;

public class memtest : MonoBehaviour {
	GameObject  master;
	List<GameObject> objs = new List<GameObject>();
	
	void Start () {
		double t1 = NetTime.Now;
		GameObject b = (GameObject) Resources.Load("Character/Meshes/highlander_male_high_torso");		
		double lt1 = NetTime.Now - t1;
		for (int i=0; i<200; i++) {
			
			GameObject g =  (GameObject) Instantiate(b);
			g.transform.parent = gameObject.transform;
			// Each copy is shifted 0.03 units along x, so the row spans about 6 units.
			g.transform.Translate(i*0.03f, 0f, 0f);
			objs.Add(g);
		}
		
		double lt2 = NetTime.Now - t1;
		Debug.Log("loadtime1="+(lt1*1000).ToString("F2")+ " loadtime2="+(lt2*1000).ToString("F2"));
	}
	
	void Update () {
		
	}
}
