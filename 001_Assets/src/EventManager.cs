using System.Collections.Generic;

/// <summary>
/// Queue of the controller's sound and music events (IEvent). Listeners register per event type;
/// queued events go out on the next Update, each to its type's listeners until one handles it.
/// The game's own events go through GameEventManager.
/// </summary>
public class EventManager
{
	private static EventManager s_instance;

	private readonly Dictionary<CelticHeroesEvent, List<IEventListener>> m_listeners = new Dictionary<CelticHeroesEvent, List<IEventListener>>();
	private readonly Queue<IEvent> m_eventQueue = new Queue<IEvent>();

	public static EventManager Instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = new EventManager();
			}
			return s_instance;
		}
	}

	public bool AddListener(IEventListener listener, CelticHeroesEvent eventType)
	{
		if (listener == null)
		{
			return false;
		}
		List<IEventListener> listeners;
		if (!m_listeners.TryGetValue(eventType, out listeners))
		{
			listeners = new List<IEventListener>();
			m_listeners.Add(eventType, listeners);
		}
		if (listeners.Contains(listener))
		{
			return false;
		}
		listeners.Add(listener);
		return true;
	}

	/// <summary>
	/// An event whose type has no listener is dropped.
	/// </summary>
	public bool QueueEvent(IEvent evt)
	{
		if (evt == null || !m_listeners.ContainsKey(evt.EventType))
		{
			return false;
		}
		lock (m_eventQueue)
		{
			m_eventQueue.Enqueue(evt);
		}
		return true;
	}

	public void Update()
	{
		while (true)
		{
			IEvent evt;
			lock (m_eventQueue)
			{
				if (m_eventQueue.Count == 0)
				{
					return;
				}
				evt = m_eventQueue.Dequeue();
			}
			List<IEventListener> listeners = new List<IEventListener>(m_listeners[evt.EventType]);
			for (int i = 0; i < listeners.Count; i++)
			{
				if (listeners[i].HandleEvent(evt))
				{
					break;
				}
			}
		}
	}
}
