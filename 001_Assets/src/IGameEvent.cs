using UnityEngine;
using System;

/// <summary>
/// GetData returns a plain object that handlers cast to whatever the event type carries.
/// </summary>
public interface IGameEvent
{
	// The type of Game event.
	GameEventType EventType { get; }

	System.Object GetData();
}
