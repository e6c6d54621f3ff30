/*
 * Draws short lightning bolts as one jittered line through a route of nodes. Initialize groups the
 * child nodes into sets by index. Each Fire picks one random node per set, shakes the camera from
 * the node nearest to it, plays thunder there, and activates the object. While it is active,
 * Update fades fog, a global shader colour, width and colour over the duration, redraws on most
 * frames, and then deactivates, at which point OnDisable restores the atmosphere colours.
 * Initialize must run before Fire.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Lightning : MonoBehaviour {
	List<List<LightningNode>> nodes;
	List<AudioSource> thunders;
	
    public GameObject thunder;
    public float firingChance = 1.0f;
	public float offset = 0.5f;
	public float width = 16.0f;
	public float density = 2f;
    public Color lightningColor = Color.white;    	
	public float skipFrameChance = 0.5f;
	public float shakeIntensity = .1f;
    public float shakeFalloff = 50f;
    public float shakeMinimumFalloff = 20f;

    float m_skipFrameChance;
	LineRenderer lineRenderer;	
	Material material;
	
	List<LightningNode> route = new List<LightningNode>();
	float routeDistance = 0f;
	int routeDivisions = 0;
	
	float duration;
	float timer = 0.0f;	
	Color fogColor;

    internal void Initialize() {        
		fogColor = RenderSettings.fogColor;
		// Inactive children are included, because the nodes deactivate themselves in their own
		// Initialize.
		LightningNode[] lnodes = gameObject.GetComponentsInChildren<LightningNode>(true);
		nodes = new List<List<LightningNode>>();
		route = new List<LightningNode>();		
		
		// Build the list of nodes in the lightning
		int numNodeSets = 0;		
		foreach (LightningNode node in lnodes) {
            node.Initialize();
			// The set count is the highest index plus one, so indexes 0, 1 and 3 give four sets.
			numNodeSets = Mathf.Max(numNodeSets, node.index + 1);
        }
		
		for (int j=0; j<numNodeSets; j++) { nodes.Add(new List<LightningNode>()); }
		for (int i = lnodes.Length - 1; i >= 0; i--) {
			nodes[lnodes[i].index].Add(lnodes[i]);
		}
		thunders = new List<AudioSource>();		
		lineRenderer = GetComponent<LineRenderer>();
		material = lineRenderer.material;
		m_skipFrameChance = skipFrameChance;

		// Starts hidden, and Fire activates it.
		gameObject.SetActive(false);		
	}	
	
	void PickNewRoute() {
		
		// Deactivate the current path nodes
		foreach (LightningNode node in route) { node.gameObject.SetActive(false); }		
		route.Clear();		
		
		// Generate a new route through the graph of nodes
		foreach (List<LightningNode> nodeList in nodes) {
			// One random node from each set, in index order, so a route has one stop per index.
			route.Add(nodeList[UnityEngine.Random.Range(0, nodeList.Count)]);
		}		
		
		// Update the route distance, divisions, and activate the new route nodes
		routeDivisions = 0;
		routeDistance = 0f;		
		for (int i=0; i<route.Count; i++) {
			if (i < route.Count - 1) {
				float distance = (route[i].position - route[i + 1].position).magnitude;
                // The segment is split into pieces no longer than density. A 5-unit gap with
                // density 2 gives ceil(2.5) = 3 divisions.
                route[i].divisions = Mathf.CeilToInt(distance / density);
				routeDistance += distance;		
				routeDivisions += route[i].divisions;
			}
			route[i].gameObject.SetActive(true);
		}
		
		// Set the line renderer vertex count
		lineRenderer.SetVertexCount(routeDivisions + 1);
	}
	
	public void Fire(float duration) {
		PickNewRoute();
		UpdateLightning();
		
		// The shake and the thunder both come from the route node nearest the camera, not from the
		// object's pivot.
		Vector3 closestPoint = GetClosestPoint(CameraShake.GetCameraPosition());
        CameraShake.DistanceShake(shakeIntensity, closestPoint, shakeFalloff, shakeMinimumFalloff);
		
        AudioSource thunderAudio = null;
        // A thunder source that has finished is reused; a new one is created only when all are
        // still playing.
        foreach (AudioSource a in thunders) {
            if (!a.isPlaying) { thunderAudio = a; break; }
        }
		
        timer = 0.0f;
        this.duration = duration;
        gameObject.SetActive(true);
        if (GameSettings.instance.GetSoundOn() && (thunder != null)) {
            if (thunderAudio==null) {				
                var g = Instantiate(thunder) as GameObject;
                thunderAudio = g.GetComponent<AudioSource>();
                thunders.Add(thunderAudio);
            } 
				
			if (thunderAudio != null) {
                thunderAudio.transform.position = closestPoint;
                thunderAudio.audio.Play();
			}            
        }
	}
	
	/// <summary>
	/// Fires, then returns the route node nearest the given position, or the position itself if the
	/// route is empty.
	/// </summary>
	public Vector3 Fire(float duration, Vector3 position) {
		Fire(duration);
		return GetClosestPoint(position);
	}

	void OnDisable() {
        RenderSettings.fogColor = AtmosphericManager.fogColor;
		
		Shader.SetGlobalColor("_LightningColor", Color.black);
        if (AtmosphericManager.camera != null) {
            AtmosphericManager.camera.backgroundColor = AtmosphericManager.fogColor;
        }
	}

	void Update() {
        fogColor = AtmosphericManager.fogColor;
        // Lerp clamps its factor, so fog goes from the bolt colour back to the scene fog within
        // the first half of the duration and holds there.
        Color lightningFogColor = Color.Lerp(lightningColor, fogColor, timer / (duration / 2));		
        Color lightningPartialFogColor = Color.Lerp(lightningColor, Color.black, timer / (duration / 2));
		
		RenderSettings.fogColor = lightningFogColor;
		Shader.SetGlobalColor("_LightningColor", lightningPartialFogColor);
        if (AtmosphericManager.camera != null) {
            AtmosphericManager.camera.backgroundColor = lightningFogColor;
        }
		
		// Deactivating here triggers OnDisable, which resets the fog and shader colours.
		if (timer > duration) {
			gameObject.SetActive(false);
		} else {
			timer += Time.deltaTime;
		}
		
		material.SetTextureOffset("_MainTex", new Vector2(UnityEngine.Random.value, 0f));
		// Skipping freezes the bolt shape for a frame while the texture still scrolls. Each
		// consecutive skip multiplies the chance again (0.5, 0.25, 0.125), so long freezes are
		// rare, and a redraw resets the chance.
		if (UnityEngine.Random.value < m_skipFrameChance) { m_skipFrameChance *= skipFrameChance; return; }
		m_skipFrameChance = skipFrameChance;
		
		UpdateLightning();
	}
	
	void UpdateLightning() {
		
		// Update and draw the Lightning
		int vertex = 0;
		
		// Width shrinks to a quarter and colour goes from white to black across the whole
		// duration.
		float curWidth = Mathf.Lerp(width, width / 4f, timer / duration);
		Color curColor = Color.Lerp(Color.white, Color.black, timer / duration);	
		lineRenderer.SetWidth(curWidth, curWidth);
		lineRenderer.SetColors(curColor, curColor);
		
		for (int i=0; i<route.Count; i++) {			
			// This vertex is overwritten by the j = 0 point below, except for the last node, which
			// fixes the bolt's end exactly on it.
			lineRenderer.SetPosition(vertex, route[i].position);
			route[i].UpdateRadiants(curColor);			

			if (i < route.Count - 1) {
                for (int j = 0; j < route[i].divisions; j++) {
					Vector3 pos = Vector3.Lerp(route[i].position, route[i + 1].position, (float)j / (float)route[i].divisions);
                    // The first point of a segment stays on its node when the node is locked;
                    // every other point is offset by up to offset on each axis.
                    if (j != 0 || !route[i].locked) {                        
                        pos.x += UnityEngine.Random.Range(-offset, offset);
                        pos.y += UnityEngine.Random.Range(-offset, offset);
                        pos.z += UnityEngine.Random.Range(-offset, offset);
                    }
					lineRenderer.SetPosition(vertex + j, pos);
				}
				vertex += route[i].divisions;
			}
			
			
		}
	}
	
	Vector3 GetClosestPoint(Vector3 position) {
        float distance = float.MaxValue;
        Vector3 closestPoint = position;
        foreach (LightningNode node in route) {
            float nextDistance = (position - node.position).sqrMagnitude;
            if (nextDistance < distance) {
                distance = nextDistance;
                closestPoint = node.position;
            }
        }
        return closestPoint;
	}
}
