/*
 * Loads a text asset from an asset bundle file on start and logs how long it took, while Update
 * watches the pending load each frame and logs the asset's first line once it finishes. The
 * coroutine sets the shared field req, and Update reads it and clears it. The class also has
 * helpers that merge child skinned meshes into one renderer on a parent, load and play animation
 * clips from Resources, and copy skinned renderers onto a target skeleton by matching bone names.
 */
using UnityEngine;
using System.Collections;
using Lidgren.Network;

public class testscript : MonoBehaviour 
{

	private GameObject m_gameObject;

	public testscript()
	{

	}

	private void Start()
	{
		// StartCoroutine runs test up to its first yield before returning, so the log order is 1,
		// 2, 4, and 3 only appears on a later frame.
		Debug.Log("1");
		StartCoroutine(test());
		Debug.Log("4");
	}

	private AssetBundleRequest req;

	private IEnumerator test()
	{
		double start = NetTime.Now;
		WWW www = new WWW("file://" + "c:/Assets.unity3d");
		Debug.Log("2");
		// Yielding the WWW suspends the coroutine until the file has finished loading, so
		// assetBundle is ready on the next line.
		yield return www; 
		req =www.assetBundle.LoadAsync("cv_sample_person",typeof(TextAsset));
		Debug.Log("3");
		yield return req;
		Debug.Log("time=" + (NetTime.Now - start));
		yield return null;
	}

	private void Update()
	{
		// Update checks req every frame and logs "waiting" each frame until the load is done;
		// setting it back to null afterwards makes sure the text is read only once.
		if (req != null && req.isDone)
		{
			TextAsset ta = (TextAsset)req.asset;
			using (System.IO.StringReader sr = new System.IO.StringReader(ta.text))
			{
				string header = sr.ReadLine();
				Debug.Log(header);
			}
			req= null;
		}
		else if (req != null)
		{
			Debug.Log("waiting");
		}
	}

	private void newcombineMeshes( GameObject parent )
	{
		SkinnedMeshRenderer[] smrs = parent.GetComponentsInChildren<SkinnedMeshRenderer>();
		System.Collections.Generic.List<Transform> bones = new System.Collections.Generic.List<Transform>();
		System.Collections.Generic.List<BoneWeight> boneWeights = new System.Collections.Generic.List<BoneWeight>();
		System.Collections.Generic.List<CombineInstance> combineInstances = new System.Collections.Generic.List<CombineInstance>();

		for (int i=0; i<smrs.Length; i++)
		{
			SkinnedMeshRenderer smr = smrs[i];
smr.gameObject.transform.parent = parent.transform; 
		}
	}

	private void combineMeshes( GameObject parent )
	{
		SkinnedMeshRenderer[] smrs = parent.GetComponentsInChildren<SkinnedMeshRenderer>();
		System.Collections.Generic.List<Transform> bones = new System.Collections.Generic.List<Transform>();
		System.Collections.Generic.List<BoneWeight> boneWeights = new System.Collections.Generic.List<BoneWeight>();
		System.Collections.Generic.List<CombineInstance> combineInstances = new System.Collections.Generic.List<CombineInstance>();
		System.Collections.Generic.List<Texture2D> textures= new System.Collections.Generic.List<Texture2D>();

		int total_submesh_count = 0;

		foreach (SkinnedMeshRenderer smr in smrs)
		{
			total_submesh_count += smr.sharedMesh.subMeshCount;
		}

		int[] lengths_array = new int[total_submesh_count];
		int bone_offset = 0;

		for( int i=0; i<smrs.Length; i++ )
		{
			SkinnedMeshRenderer smr = smrs[i];
			foreach( BoneWeight bw in smr.sharedMesh.boneWeights )
			{
				BoneWeight bw1 = bw;
				// All renderers' bones go into one shared list, so each weight's indices are
				// shifted by the number of bones already added; if the first renderer had 20
				// bones, the second renderer's index 3 becomes 23.
				bw1.boneIndex0 += bone_offset;
				bw1.boneIndex1 += bone_offset;
				bw1.boneIndex2 += bone_offset;
				bw1.boneIndex3 += bone_offset;

				boneWeights.Add( bw1 );
			}

			bone_offset += smr.bones.Length;

			foreach( Transform bone in smr.bones )
			{
				bones.Add( bone );
			}

			if( smr.material.mainTexture != null )
			{
				textures.Add( smr.renderer.material.mainTexture as Texture2D );
			}

			CombineInstance ci = new CombineInstance();
			ci.mesh = smr.sharedMesh;		
			
			lengths_array[i] = ci.mesh.vertexCount;
			ci.transform =  smr.transform.localToWorldMatrix;
			combineInstances.Add( ci );

			// Unity destroys objects at the end of the frame, so smr and its mesh stay usable for
			// the rest of this loop.
			Destroy( smr.gameObject );
		}

		System.Collections.Generic.List<Matrix4x4> bindposes = new System.Collections.Generic.List<Matrix4x4>();
		for( int i=0; i<bones.Count; i++ )
		{
			bindposes.Add( bones[i].worldToLocalMatrix * transform.worldToLocalMatrix );
		}

		SkinnedMeshRenderer r = parent.AddComponent<SkinnedMeshRenderer>();
		r.sharedMesh =  new Mesh();
		r.sharedMesh.name = "pants";
		// Passing true for merging and for using matrices gives a single submesh, with each mesh's
		// vertices moved into world space by its ci.transform.
		r.sharedMesh.CombineMeshes( combineInstances.ToArray(), true, true );
		r.bones = bones.ToArray();
		// CombineMeshes adds the meshes in the same order as the loop, so the weights gathered
		// there line up with the merged vertices.
		r.sharedMesh.boneWeights = boneWeights.ToArray();
		r.sharedMesh.bindposes = bindposes.ToArray();
		r.sharedMesh.RecalculateBounds();
	}


	public AnimationClip loadAnimationResource( string filename )
	{
		AnimationClip retval = null;
		
		GameObject animationContainer =
			(GameObject)Resources.Load("Character/Animations/" + filename);
		
		// The clip is looked up by the same name as the resource, so the prefab's clip must share
		// the file's name.
		retval = animationContainer.animation.GetClip(filename);
		return retval;
	}
	
	private void applyAnimation(AnimationClip clip, GameObject obj)
	{
		obj.animation.AddClip(clip, clip.name);
		obj.animation.Play(clip.name);
	}

	public static void CopySMRenderersToGameObject(GameObject target, GameObject[] gameObjectsToCombine)
	{
		float oldTime = Time.realtimeSinceStartup;

		foreach (GameObject go in gameObjectsToCombine)
		{
			// Passing true also collects renderers on inactive children.
			Component[] smrs = go.GetComponentsInChildren(typeof(SkinnedMeshRenderer), true);

			foreach (Component smr in smrs)
			{
				CopySMRenderer((SkinnedMeshRenderer)smr, target); 
			}
		}

		CUtilities.logDebug("Combining game objects took " + (Time.realtimeSinceStartup - oldTime) * 1000 + " ms");
	}

	private static void CopySMRenderer(SkinnedMeshRenderer renderer, GameObject target)
	{
		// Each copy gets its own GameObject but shares the source's mesh and material assets.
		GameObject go = new GameObject("Merged Geometry: " + renderer.name);
		SkinnedMeshRenderer newRenderer = go.AddComponent<SkinnedMeshRenderer>();
		newRenderer.sharedMesh = renderer.sharedMesh;
		newRenderer.sharedMaterials = renderer.sharedMaterials;

		// get all bones
		Transform[] bones = new Transform[renderer.bones.Length];		
		for(int i=0; i<renderer.bones.Length; i++)
		{
			Transform targetBone = null;
			
			// This does a linear name search over every transform under target, once per bone, and
			// the first match in hierarchy order wins when names repeat.
			foreach (Transform bone in target.GetComponentsInChildren<Transform>())
			{
				if(bone.name == renderer.bones[i].name)
				{
					targetBone = bone.transform;
					break;
				}
			}
			
			if(targetBone == null)
			{
				// Any source bone whose name has no match under target stops the copy before bones
				// are assigned or the object is parented.
				throw new System.Exception("Bone not found: " + renderer.bones[i].name);
			}
			
			bones[i] = targetBone;	
		}

		newRenderer.bones = bones;
		go.transform.parent = target.transform;
	}
}	
