/*
 * Creates a waypoint button from a template under a parent and stores its link ID, free-travel
 * flag and a one-line copy of the caption. The label on screen shows the caption with escaped \n
 * sequences turned into real line breaks.
 */
using UnityEngine;

public class CBtnWaypoint
{
    internal GameObject m_rootObject;
    internal bool m_freeTravel;
    internal int m_linkID;

    internal string m_label = string.Empty;

    public CBtnWaypoint(GameObject template, GameObject parent, int linkID, float xpos, float ypos, string labelText, bool freeTravel, MapLinkOrientation orientation)
    {
        m_linkID = linkID;

        m_label = labelText.Replace("\\n", " "); // Strings from cache might contain separators inside.

        m_freeTravel = freeTravel;

        // generate root object
        m_rootObject = NGUITools.AddChild(parent, template);
        m_rootObject.transform.localPosition = new Vector3(xpos, ypos, -20.0f);

        // get sprites
        GameObject backgroundObject = m_rootObject.transform.FindChild("Background").gameObject;
        GameObject sText = backgroundObject.transform.FindChild("Label").gameObject;

        // component refs
        UILabel uiText = sText.GetComponent<UILabel>();

        // assign text
        uiText.text = labelText.Replace("\\n", "\n");

        // Refits the root's BoxCollider after the text is set, so the collider's size follows the
        // caption.
        NGUITools.UpdateWidgetCollider(m_rootObject.GetComponent<BoxCollider>(), true);
    }

    /// <summary>
    /// Removes the Background sprite component, then its object, then the root.
    /// </summary>
    public void Destroy()
    {
        MonoBehaviour.Destroy(m_rootObject.transform.FindChild("Background").GetComponent<UISprite>());
        MonoBehaviour.Destroy(m_rootObject.transform.FindChild("Background").gameObject);
        MonoBehaviour.Destroy(m_rootObject);
    }

    public void setScale(float scale)
    {
        m_rootObject.transform.localScale = new Vector3(scale, scale, scale);
    }
}
