using UnityEngine;

/// <summary>
/// A zone point's trigger object, where it leads, and what travel needs: the quest named by the
/// satisfaction type completed (-1 for none). Zone points carry no level of their own, so the
/// minimum level is 0.
/// </summary>
class CZonePointObject
{
    internal GameObject m_collisionObject;
    internal int m_zonePointObject_id;
    internal int m_destinationStartPoint;
    internal int m_destinationZone;
    internal int m_min_level;
    internal int m_quest_completed;

    internal CZonePointObject(GameObject collisionObject, int zonePointObjectID, int destinationStartPoint, int destinationZone, int satisfactionType)
    {
        m_collisionObject = collisionObject;
        m_zonePointObject_id = zonePointObjectID;
        m_destinationStartPoint = destinationStartPoint;
        m_destinationZone = destinationZone;
        m_min_level = 0;
        m_quest_completed = satisfactionType;
    }
}
