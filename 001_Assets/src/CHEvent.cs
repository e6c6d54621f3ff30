/// <summary>
/// Pairs a CelticHeroesEvent type with an optional untyped payload; both can be replaced later, and
/// GetData returns the object last stored, or null when none was given.
/// </summary>
public class CHEvent : IEvent
{
    #region Private Variables

    private object eventData;
	
	public CHEvent(CelticHeroesEvent eventType, object data = null)
    {
        this.EventType = eventType;
        this.eventData = data;
    }

    #endregion

    #region Public Methods

    #region IEvent Interface Implementation

    public CelticHeroesEvent EventType
    {
        get;
        set;
    }

    public object GetData()
    {
        return this.eventData;
    }

    public void SetData(object data)
    {
        this.eventData = data;
    }

    #endregion

    #endregion
}
