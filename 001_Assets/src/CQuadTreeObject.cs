using UnityEngine;

/// <summary>
/// A pickup's place in the pickup quad tree: its bounding circle and bounding square on the
/// ground plane.
/// </summary>
class CQuadTreeObject
{
    internal CClickableObjectLoc m_clickableObjectLoc;
    internal CCircle m_boundingCircle;
    internal Vector2 m_minpos;
    internal Vector2 m_maxpos;
    internal Vector2 m_centrePoint;
    internal CQuadTreeNode m_containerNode;

    internal CQuadTreeObject(CClickableObjectLoc clickableObjectLoc, CCircle boundingCircle, Vector2 minpos, Vector2 maxpos)
    {
        m_clickableObjectLoc = clickableObjectLoc;
        m_boundingCircle = boundingCircle;
        m_minpos = minpos;
        m_maxpos = maxpos;
        m_centrePoint = (minpos + maxpos) * 0.5f;
        m_containerNode = null;
    }
}
