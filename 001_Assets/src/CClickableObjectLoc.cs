/*
 * Records where a pickup item spawns before its scene objects exist. m_clickableObject starts out
 * null.
 */
using UnityEngine;

class CClickableObjectLoc
{
    public int m_itemSpawnID;
    public CItemTemplate m_itemTemplate;
    public Vector3 m_location;
    public CClickableObject m_clickableObject;
    public CQuadTreeObject m_quadTreeObject;

    public CClickableObjectLoc(int spawnID, CItemTemplate itemTemplate, Vector3 location)
    {
        m_itemSpawnID = spawnID;
        m_itemTemplate = itemTemplate;
        m_location = location;

        m_clickableObject = null;
    }

    internal void AddToQuadTree(CQuadTreeNode node)
    {
        // Only x and z are indexed, so height is ignored. The item gets a radius-1 circle and a 1
        // by 1 box centered on its ground position.
        Vector2 v2Location = new Vector2(m_location.x, m_location.z);
        m_quadTreeObject = new CQuadTreeObject(this, new CCircle(v2Location, 1f),
                                                        v2Location - new Vector2(0.5f, 0.5f),
                                                        v2Location + new Vector2(0.5f, 0.5f));
        node.insertObject(m_quadTreeObject);
    }
}
