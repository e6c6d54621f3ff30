using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// GameEventManager handles game events.  Other objects can register to listen for events.
/// Simply call <c>QueueGameEvent</c> to send an event to all listeners.
/// </summary>
public class GameEventManager
{
    // Whether or not to limit game event processing
    public bool LimitQueueProcesing = false;
    // The amount of time the game event processor can spend in seconds.
    public float QueueProcessTime = 0;

    private static GameEventManager s_Instance = null;
    /// <summary>
    /// The instance is created lazily on first access and recreated after OnApplicationQuit clears
    /// it.
    /// </summary>
    public static GameEventManager instance
    {
        get
        {
            if (s_Instance == null)
                s_Instance = new GameEventManager();
            return s_Instance;
        }
    }
    private readonly Hashtable m_listenerTable = new Hashtable();
    private readonly Queue m_eventQueue = new Queue();

    /// <summary>
    /// Attempt to register a listener for the specified event type
    /// </summary>
    /// <returns>true upon successful registration</returns>
    public bool AddListener(IGameEventListener listener, GameEventType eventName)
    {
        if (listener == null)
        {
            CUtilities.logDebug("Event Manager: AddListener failed due to no listener specified.");
            return false;
        }

        // A missing event type gets an empty list. After the last listener detaches, that list
        // stays in the table, so the event type still counts as having listeners.
        if (!m_listenerTable.ContainsKey(eventName))
            m_listenerTable.Add(eventName, new ArrayList());

        ArrayList listeners = m_listenerTable[eventName] as ArrayList;
        // The same listener cannot be added twice for one event.
        if (listeners.Contains(listener))
        {
            CUtilities.logDebug("Game Event Manager: Listener: " + listener.GetType().ToString() + " is already in list for event: " + eventName);
            return false;
        }

        // register the listener
        listeners.Add(listener);
        return true;
    }


    /// <summary>
    /// Detach a listener from event type listening
    /// </summary>
    /// <returns>
    /// Returns true if object is removed successfully.
    /// Returns false if object wasn't added to begin with.
    /// </returns>
    public bool DetachListener(IGameEventListener listener, GameEventType eventName)
    {
        if (!m_listenerTable.ContainsKey(eventName))
            return false;

        ArrayList listeners = m_listenerTable[eventName] as ArrayList;
        if (!listeners.Contains(listener))
            return false;
        listeners.Remove(listener);
        return true;
    }

    /// <summary>
    /// Sends a game event to the event handler.
    /// </summary>
    public bool TriggerGameEvent(IGameEvent evt)
    {
        GameEventType eventName = evt.EventType;
        if (!m_listenerTable.ContainsKey(eventName))
        {
            CUtilities.logDebug("Event Manager: Event \"" + eventName.ToString() + "\" triggered has no listeners!");
            return false;
        }
            
        // iterate over all listeners for this event type and execute their callbacks
        ArrayList listeners = m_listenerTable[eventName] as ArrayList;
        // The loop stops at the first listener that returns true, so later listeners never see an
        // event that was already handled. Adding or removing listeners for this event from inside
        // a handler changes the list during the loop, and the enumerator will throw.
        foreach (IGameEventListener l in listeners)
        {
            if (l.HandleGameEvent(evt))
                return true;
        }

        // This is reached only when no listener handled the event, yet it still reports success.
        return true;
    }

    public bool QueueGameEvent(IGameEvent evt)
    {
        // An event is accepted for queueing only if its type has had at least one listener.
        if (!m_listenerTable.ContainsKey(evt.EventType))
        {
            CUtilities.logDebug("EventManager: QueueEvent failed due to no listeners for event: " + evt.EventType.ToString());
            return false;
        }

        m_eventQueue.Enqueue(evt);
        return true;
    }
	
	/// <summary>
	/// This function should be called every time through your game loop.  
	/// </summary>
    public void Update()
    {
        // Time.deltaTime is the same for every event within one frame, so the limit works as a
        // count. For example, with a deltaTime of 0.02 and a QueueProcessTime of 0.05, four events
        // run before the check stops the loop, and the rest wait for the next Update.
        float time = 0;
        while (m_eventQueue.Count > 0)
        {
            // If there are limits on event processing we need to
            // check if enough time has passed.
            if (LimitQueueProcesing)
            {
                if (time > QueueProcessTime)
                    return;
            }

            IGameEvent evt = m_eventQueue.Dequeue() as IGameEvent;
            if (!TriggerGameEvent(evt))
                CUtilities.logDebug("Error when processing event: " + evt.EventType.ToString());

            if (LimitQueueProcesing)
                time += Time.deltaTime;
        }
    }

    /// <summary>
    /// Function called when the game is closing. Cleans out all events/listeners.
    /// </summary>
    public void OnApplicationQuit()
    {
        m_listenerTable.Clear();
        m_eventQueue.Clear();

        s_Instance = null;
    }
}


/// <summary>
/// This class is the base forall events. Simply vreate a new class that inherits this and create any defintions
/// needed for your events. Be sure to specify a unique event type identifier in the constructor.
/// </summary>
public class GameEvent : IGameEvent
{
    public GameEventType EventType { get; private set; }

    readonly object eventData;

    public GameEvent(GameEventType eventType, object data)
    {
        EventType = eventType;
        eventData = data;
    }

    public object GetData()
    {
        return eventData;
    }
}
