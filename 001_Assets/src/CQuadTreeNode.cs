using UnityEngine;

/// <summary>
/// Node in the pickup quad tree; built as CRendererQuadTreeNode is, holding CQuadTreeObjects.
/// </summary>
class CQuadTreeNode
{
    Vector2 m_centre;
    float m_halfWidth;
    internal CCircle m_boundingCircle;

    internal CQuadTreeNode[] pChild = new CQuadTreeNode[4];
    internal System.Collections.Generic.List<CQuadTreeObject> pObjList = new System.Collections.Generic.List<CQuadTreeObject>();

    /// <summary>
    /// The bounding circle's radius is the node's half diagonal.
    /// </summary>
    internal CQuadTreeNode(Vector2 centre, float halfWidth)
    {
        m_centre = centre;
        m_halfWidth = halfWidth;
        m_boundingCircle = new CCircle(centre, (float)(System.Math.Sqrt(2) * halfWidth));
    }

    /// <summary>
    /// An object stays in this node when it straddles the centre line on either axis; otherwise it
    /// goes down into the quadrant holding its centre, creating child nodes until the half-width
    /// is 1 or less.
    /// </summary>
    internal void insertObject(CQuadTreeObject pObject)
    {
        int childIndex = 0;
        bool doWant = false;

        float dx = pObject.m_boundingCircle.m_centre.x - this.m_centre.x;
        float dxc = pObject.m_centrePoint.x - m_centre.x;

        if (System.Math.Abs(dx) < pObject.m_boundingCircle.m_radius && System.Math.Abs(dxc) < (pObject.m_centrePoint.x - pObject.m_minpos.x))
        {
            doWant = true;
        }
        else
        {
            if (dx > 0)
            {
                childIndex |= (int)eChildNodeX.HIGH;
            }

            float dy = pObject.m_boundingCircle.m_centre.y - this.m_centre.y;
            float dyc = pObject.m_centrePoint.y - m_centre.y;

            if (System.Math.Abs(dy) < pObject.m_boundingCircle.m_radius && System.Math.Abs(dyc) < (pObject.m_centrePoint.y - pObject.m_minpos.y))
            {
                doWant = true;
            }
            else if (dy > 0)
            {
                childIndex |= (int)eChildNodeY.HIGH;
            }
        }

        if (!doWant && m_halfWidth > 1)
        {
            if (pChild[childIndex] == null)
            {
                float newHalfWid = m_halfWidth / 2;
                float xpos = ((childIndex & (int)eChildNodeX.HIGH) == 0) ? -newHalfWid : newHalfWid;
                float zpos = ((childIndex & (int)eChildNodeY.HIGH) == 0) ? -newHalfWid : newHalfWid;

                pChild[childIndex] = new CQuadTreeNode(m_centre + new Vector2(xpos, zpos), newHalfWid);
            }
            pChild[childIndex].insertObject(pObject);
        }
        else
        {
            pObject.m_containerNode = this;
            pObjList.Add(pObject);
        }
    }
}
