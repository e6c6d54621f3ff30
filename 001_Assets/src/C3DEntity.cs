/// <summary>
/// Anything in the 3D scene that can be selected: character models and pickups.
/// </summary>
public class C3DEntity
{
    public enum ENTITY_TYPE
    {
        ENTITY_CHARACTER = 0,
        ENTITY_MOB,
        ENTITY_NPC,
        ENTITY_PROP,
        ENTITY_3DS_PICKUP
    }

    internal ENTITY_TYPE m_EntityType;
    internal CActor m_Actor;
    internal bool m_selected;

    internal ENTITY_TYPE GetEntityType()
    {
        return m_EntityType;
    }

    internal void SetEntityType(ENTITY_TYPE entityType)
    {
        m_EntityType = entityType;
    }
}
