/*
 * Clones a template into a map link button and sizes its middle sprite and label to the caption,
 * shifting both toward the side its map point faces. All layout happens once in the constructor,
 * and setScale later scales the whole root.
 */
using UnityEngine;

public class CBtnMapZoneLink
{
    internal GameObject m_rootObject;
    internal GameObject m_arrowObject;
    internal CMapPoint m_mapPoint;
    internal int m_linkID;

    public CBtnMapZoneLink(GameObject template, GameObject parent, float xpos, float ypos, string labelText, CMapPoint mapPoint)
    {
        m_mapPoint = mapPoint;

        // generate root object
        m_rootObject = NGUITools.AddChild(parent, template);
        m_rootObject.transform.localPosition = new Vector3(xpos, ypos, -20.0f);

        // get sprites
        m_arrowObject = m_rootObject.transform.FindChild("arrow").gameObject;
        GameObject middleObject = m_arrowObject.transform.FindChild("middle").gameObject;
        GameObject sText = m_arrowObject.transform.FindChild("Label").gameObject;

        // component refs
        UISprite middle = middleObject.GetComponent<UISprite>();
        UISprite arrow = m_arrowObject.GetComponent<UISprite>();
        UILabel uiText = sText.GetComponent<UILabel>();

        // assign text
        uiText.text = labelText;

        // resize middle
        var width = uiText.printedSize.x + 0.5f;
        var scale = sText.transform.localScale.x;
        // Width is the printed width plus 0.5, times the label's x scale, so a printed width of
        // 99.5 at scale 1 gives 100.
        width *= scale;

        // Adds 1.5 times the left and right borders, so a width of 100 with borders of 8 and 8
        // gives 124, which the cast below truncates.
        var newWidth = width + (middle.border.x + middle.border.z) * 1.5f;

        middle.width = (int)newWidth;


        // shift middle and label objects according to the link orientation
        float offset = 0.0f;
        // Left-facing orientations get a negative offset and right-facing ones a positive offset,
        // each half of the width minus the arrow width, so 100 and 40 give 30. Other orientations
        // keep 0.
        if (m_mapPoint.m_mappointOrientation == MapLinkOrientation.LEFT ||
            m_mapPoint.m_mappointOrientation == MapLinkOrientation.BOTTOM_LEFT ||
            m_mapPoint.m_mappointOrientation == MapLinkOrientation.TOP_LEFT)
        {
            offset = -(width - arrow.width) / 2.0f;
        }
        else if (m_mapPoint.m_mappointOrientation == MapLinkOrientation.RIGHT ||
            m_mapPoint.m_mappointOrientation == MapLinkOrientation.BOTTOM_RIGHT ||
            m_mapPoint.m_mappointOrientation == MapLinkOrientation.TOP_RIGHT)
        {
            offset = (width - arrow.width) / 2.0f;
        }

        middleObject.transform.localPosition = new Vector3(offset, middleObject.transform.localPosition.y, 0.0f);
        // The label's z of -1 keeps it one unit off the middle sprite's z of 0.
        sText.transform.localPosition = new Vector3(offset, sText.transform.localPosition.y, -1f);

        // Refits the root collider to the resized widgets.
        NGUITools.UpdateWidgetCollider(m_rootObject.GetComponent<BoxCollider>(), true);
    }

    public void Destroy()
    {
        MonoBehaviour.Destroy(m_arrowObject.transform.FindChild("middle").GetComponent<UISprite>());
        MonoBehaviour.Destroy(m_arrowObject.transform.FindChild("middle").gameObject);
        MonoBehaviour.Destroy(m_arrowObject.GetComponent<UISprite>());
        MonoBehaviour.Destroy(m_arrowObject);
        MonoBehaviour.Destroy(m_rootObject);
    }

    public void setScale(float scale)
    {
        m_rootObject.transform.localScale = new Vector3(scale, scale, scale);
    }
}
