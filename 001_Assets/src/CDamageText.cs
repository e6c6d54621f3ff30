/*
 * A reusable floating damage label. The constructor builds a container under a parent, holding a
 * left-pivoted text label and a right-pivoted icon texture, both at the container's origin. Enable
 * fills them for one hit, moves the container to modelPos plus an offset, and starts them fully
 * transparent. Callers then fade the label in and out through Alpha, which only touches the parts
 * enabled last time. Disable hides it for reuse, and Destroy frees it. Scale, position and the
 * caster and damage IDs are only stored here for callers to read back. IconObject separately
 * caches a prefab loaded from Resources.
 */
using System;
using UnityEngine;
using Assets.Engine.Enums;

class CDamageText
{
    public const float DAMAGE_INFO_START_SCALE = 0.6f;
    public const float DAMAGE_INFO_END_SCALE_DIFF = 0.1f;

    internal bool enabled;
    private string m_theText;
    private Vector3 m_position;
    private string m_icon;
    private float m_iconScale;
    private float m_currentScale;
    private CHARACTER_TYPE m_characterType;
    private float m_alpha;
    private bool m_textEnabled;
    private bool m_iconEnabled;
    private int m_damageID;
    private int m_casterID;

    UIFont m_uiFont;
    GameObject m_damageContainer;
    GameObject m_template;
    UILabel m_textObject;
    UITexture m_iconObject;
    Transform m_damageTransform;
    bool m_setUpComplete;

    internal CDamageText(CGame game, CHARACTER_TYPE characterType, GameObject parent, UIPanel panel)
    {
        m_characterType = characterType;

        m_damageContainer = new GameObject();
        m_damageTransform = m_damageContainer.transform;
        m_damageTransform.parent = parent.transform;
        m_damageContainer.layer = parent.gameObject.layer;

        m_uiFont = game.m_FloatyLabelFont;

        // Uniform x and y scale of the label object.
        var pixelSize = 0.017857144f;

        // The icon's target height in local units. It also sets the text's offset when an icon is
        // shown.
        m_iconScale = 0.3f;

        GameObject labelObject = new GameObject();
        labelObject.name = "damage_label";
        labelObject.transform.parent = this.m_damageTransform;
        labelObject.layer = this.m_damageContainer.layer;
        m_textObject = labelObject.AddComponent<UILabel>();
        // The text is anchored on its left and the icon on its right at the same origin, so the
        // icon extends left and the text extends right.
        m_textObject.pivot = UIWidget.Pivot.Left;
        m_textObject.bitmapFont = m_uiFont;
        labelObject.transform.localScale = new Vector3(pixelSize, pixelSize, 1);
        labelObject.transform.localPosition = Vector3.zero;

        GameObject iconObject = new GameObject();
        iconObject.name = "damage_icon";
        iconObject.transform.parent = this.m_damageTransform;
        iconObject.layer = this.m_damageContainer.layer;
        m_iconObject = iconObject.AddComponent<UITexture>();
        m_iconObject.shader = Shader.Find("Unlit/Transparent Colored");
        m_iconObject.pivot = UIWidget.Pivot.Right;
        iconObject.transform.localPosition = Vector3.zero;
    }

    #region Properties

    internal GameObject DamageContainer
    {
        get { return m_damageContainer; }
    }
    internal Transform DamageTransform
    {
        get { return m_damageTransform; }
    }
    internal UILabel TextObject
    {
        get { return m_textObject; }
    }
    internal UITexture IconObject
    {
        get { return m_iconObject; }
    }

    #endregion

    internal void Destroy()
    {
        if (m_damageContainer != null)
        {
            GameObject.Destroy(m_damageContainer);
            m_damageContainer = null;
            m_textObject = null;
            m_iconObject = null;
        }
    }

    internal void Enable(string theText, Vector3 position, Color textColour, int casterID, int damageID, string texturename, Vector3 modelPos)
    {
        enabled = true;

        // The name is changed only when it ends in ".png", but Replace then removes every
        // occurrence of that string.
        if (texturename != null && texturename.EndsWith(".png"))
        {
            texturename = texturename.Replace(".png", string.Empty);
        }

        m_icon = texturename;

        m_theText = theText;
        m_currentScale = DAMAGE_INFO_START_SCALE;
        m_position = position;
        m_damageID = damageID;
        m_casterID = casterID;
        // Both parts start invisible, so the caller must raise Alpha to show them.
        m_alpha = 0f;

        m_damageContainer.name = "damage_" + m_damageID;
        m_damageContainer.transform.localScale = new Vector3(1, 1, 1);
        Vector3 vPosition = modelPos + m_position;
        m_damageContainer.transform.localPosition = vPosition;

        if (!string.IsNullOrEmpty(m_theText))
        {
            m_textEnabled = true;

            if (!string.IsNullOrEmpty(m_icon))
            {
                // With an icon, the text is moved right by half the icon height (0.15) so the two
                // do not touch.
                m_textObject.transform.localPosition = new Vector3(m_iconScale / 2f, 0f, 0f);
            }
            else
            {
                m_textObject.transform.localPosition = Vector3.zero;
            }

            m_textObject.text = m_theText;
            m_textObject.color = textColour;
        }
        else
        {
            m_textEnabled = false;
        }

        if (!string.IsNullOrEmpty(m_icon))
        {
            m_iconEnabled = true;
            Texture2D iconTexture = (Texture2D)Resources.Load("Icons/" + m_icon);
            m_iconObject.mainTexture = iconTexture;
            m_iconObject.height = iconTexture.height;
            m_iconObject.width = iconTexture.width;
            // Scales the icon to m_iconScale units tall. A 64-pixel texture gives 0.3 / 64 =
            // 0.0046875.
            var scaleFactor = m_iconScale / m_iconObject.height;
            m_iconObject.transform.localScale = new Vector3(scaleFactor, scaleFactor, 1);
        }
        else
        {
            m_iconEnabled = false;
        }

        // These are set directly rather than through Alpha, so a part not used this time is also
        // left at 0.
        m_textObject.alpha = m_alpha;
        m_iconObject.alpha = m_alpha;
    }

    internal void Disable()
    {
        enabled = false;
        // Goes through the Alpha setter, so only the parts enabled by the last Enable are faded.
        Alpha = 0f;
    }

    internal Vector3 Position
    {
        get { return m_position; }
        set { m_position = value; }
    }
    internal float PosY
    {
        // Changes only the stored y value. The container's transform does not move.
        set { m_position.y = value; }
    }
    internal float Alpha
    {
        get
        {
            return m_alpha;
        }
        set
        {
            // Parts whose flag is false keep their old alpha, which Enable set to 0.
            m_alpha = value;
            //set colours on all the meshes with text correct
            if (m_textEnabled) m_textObject.alpha = m_alpha;
            if (m_iconEnabled) m_iconObject.alpha = m_alpha;
        }
    }

    internal string GetText() { return m_theText; }
    internal string GetIcon() { return m_icon; }
    internal void SetScale(float newScale) { m_currentScale = newScale; }
    internal float GetScale() { return m_currentScale; }
    internal int GetDamageID() { return m_damageID; }
    internal int GetCasterID() { return m_casterID; }

    /// <summary>
    /// The controller is not used. This only hides the label.
    /// </summary>
    internal void CancelDamage(CController controller)
    {
        this.Disable();
    }
}

static class IconObject
{
    /// <summary>
    /// The field initializer loads the prefab when the class is first used. The getter reloads it
    /// if the cached reference is null, for example when the first load found nothing.
    /// </summary>
    internal static GameObject iconObject = (GameObject)Resources.Load("Prefabs/IconObject");

    internal static GameObject GetIconObject
    {
        get
        {
            if (iconObject == null)
            {
                iconObject = (GameObject)Resources.Load("Prefabs/IconObject");
            }

            return iconObject;
        }
    }
}
