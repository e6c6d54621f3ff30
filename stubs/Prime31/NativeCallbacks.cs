// Part of the stand-in for the Prime31 plugins: the native side of a plugin answers on a later
// frame (through the engine's message to the plugin's manager object); this object delivers the
// stand-ins' answers the same way, in the frame after the call.
using System;
using System.Collections.Generic;
using UnityEngine;

internal class NativeCallbacks : MonoBehaviour
{
	private static NativeCallbacks s_instance;
	private static readonly Queue<Action> s_pending = new Queue<Action>();

	internal static void Post(Action answer)
	{
		lock (s_pending)
		{
			s_pending.Enqueue(answer);
		}
		if (s_instance == null)
		{
			GameObject host = new GameObject("Prime31NativeCallbacks");
			UnityEngine.Object.DontDestroyOnLoad(host);
			s_instance = host.AddComponent<NativeCallbacks>();
		}
	}

	private void Update()
	{
		List<Action> ready = new List<Action>();
		lock (s_pending)
		{
			while (s_pending.Count > 0)
			{
				ready.Add(s_pending.Dequeue());
			}
		}
		foreach (Action answer in ready)
		{
			answer();
		}
	}

	private void OnDestroy()
	{
		if (s_instance == this)
		{
			s_instance = null;
		}
	}
}
