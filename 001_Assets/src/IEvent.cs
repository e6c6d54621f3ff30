using UnityEngine;
using System;

/// <summary>
/// Unlike IGameEvent, both the type and the data can be set after construction.
/// </summary>
public interface IEvent
{
	// The type of event.
	CelticHeroesEvent EventType { get; set; }

	// The data within the event. Can be typecast as necessary. Can be empty
	System.Object GetData();
	void SetData( System.Object data );
}
