/*
 * Plays one short-lived combat effect, either as an icon sprite under the game's damage root or by
 * moving a particle emitter. Update advances the effect's age and derives scale and alpha from the
 * fraction of its lifetime that has passed. UpdateObjects then applies these values to the
 * container, which is turned to face opposite the game's forward vector, and to the emitter
 * position. The icon constructor builds its objects hidden, and the first update shows them.
 * Complete reports when the age passes the lifetime, and Destroy frees the container.
 */
using System;
using UnityEngine;

class CCombatSplash
{
    private string m_texture;
    private Color m_colour;
    private double m_totalTimeAlive;
    private double m_currentTimeAlive;

    private float m_scale;
    private float m_maxScale;

    private Vector3 m_position;

    private CEmitter m_emitter;
    private string m_icon;

    private UITexture m_iconObject;
    private GameObject m_damageContainer;

    internal CCombatSplash(string texture, Color colour, Vector3 position, float maxScale, double totalTimeAlive, CGame game, Vector3 modelPos)
    {
        // Sets defaults first (white color, max scale 1), which the arguments below then
        // overwrite.
        this.NilAllPointers();

        m_texture = texture;
        this.m_colour = new Color(colour.r, colour.g, colour.b, colour.a);
        m_position = position;
        m_maxScale = maxScale;
        m_totalTimeAlive = totalTimeAlive;
        // Removes every ".png" in the name to form the resource name under Icons.
        m_icon = texture.Replace(".png", string.Empty);

        GameObject parent = game.DamageRoot;

        Vector3 damageObjectPos = modelPos;

        Shader textureShader = Shader.Find("Unlit/Transparent Colored");

        // Must run after m_position is assigned, because SetUpGameObjects adds modelPos to
        // m_position and stores the sum back into it.
        this.SetUpGameObjects(parent, textureShader, damageObjectPos, game);
    }

    /// <summary>
    /// Emitter-only form. It creates no GameObjects and leaves m_texture null, so UpdateObjects
    /// only moves the emitter.
    /// </summary>
    internal CCombatSplash(CEmitter emitter, Vector3 position, double totalTimeAlive)
    {
        this.NilAllPointers();

        m_position = position;
        m_totalTimeAlive = totalTimeAlive;
        m_emitter = emitter;
    }

    private void NilAllPointers()
    {
        m_texture = null;
        m_colour = UnityEngine.Color.white;
        m_totalTimeAlive = 0;
        m_currentTimeAlive = 0;

        m_scale = 0;
        m_maxScale = 1;

        m_emitter = null;
    }

    #region Properties

    internal Vector3 Position
    {
        get { return m_position; }
        set { m_position = value; }
    }
    internal CEmitter Emitter
    {
        get { return m_emitter; }
        set { m_emitter = value; }
    }

    #endregion

    internal void Update(double timeSinceLastUpdate, CGame game)
    {
        m_currentTimeAlive += timeSinceLastUpdate;
        
        // This fraction runs from 0 toward 1 and can exceed 1 on the final update before Complete
        // turns true. For example, a lifetime of 2 at age 0.5 gives 0.25.
        var lifePercent = (float)(m_currentTimeAlive / m_totalTimeAlive);

        // Alpha follows sin(fraction times pi), so it rises from 0 to 1 at half life and falls
        // back to 0. At 0.25 it is about 0.707, while the scale grows linearly to m_maxScale.
        var sin = Mathf.Sin(lifePercent * Mathf.PI);

        m_scale = lifePercent * m_maxScale;
        m_colour.a = sin;

        this.UpdateObjects(game);
    }

    private void UpdateObjects(CGame game)
    {
        if (game == null) return;
        float scale = m_scale;
        float zoomCorrection = scale / 2.0f;
        Vector3 iconpos = m_position;
        // m_texture is non-null only for the icon constructor, which is also the only one that
        // creates m_damageContainer.
        if (m_texture != null)
        {
            // m_position holds the modelPos + position offset set at creation. It is used
            // directly as the local position.
            m_damageContainer.transform.localPosition = iconpos;
            m_damageContainer.transform.localScale = new Vector3((scale), (scale), 1);
            if (m_iconObject != null) m_iconObject.color = m_colour;
            // The container's forward axis points opposite the game's forward vector.
            m_damageContainer.transform.forward = -game.GetForwardVector();
        }

        if (m_emitter != null)
        {
            m_emitter.m_pos = m_position;
        }

        // The container was created inactive, so it first appears here with its first computed
        // scale and alpha.
        if (m_damageContainer != null && m_damageContainer.activeSelf == false)
        {
            m_damageContainer.SetActiveRecursively(true);
        }
    }

    private void SetUpGameObjects(GameObject parent, Shader textureShader, Vector3 modelPos, CGame game)
    {
        // The icon's final local height. scaleFactor below divides it by the texture height, so a
        // 64-pixel icon gets 0.0046875 and any texture ends 0.3 units tall.
        var iconPixelSize = 0.3f;

        m_damageContainer = new GameObject();
        m_damageContainer.AddComponent<UIPanel>();
        m_damageContainer.transform.parent = parent.transform;
        m_damageContainer.layer = parent.layer;
        m_damageContainer.name = "damage_" + m_icon;
        m_damageContainer.transform.localScale = new Vector3(1, 1, 1);
        Vector3 friendlyIconPos = modelPos + m_position;
        m_position = friendlyIconPos;
        m_damageContainer.transform.localPosition = friendlyIconPos;
        // Stays hidden until the first UpdateObjects call.
        m_damageContainer.SetActive(false);

        UIWidget mainWidget = m_damageContainer.AddComponent<UIWidget>();
        mainWidget.pivot = UIWidget.Pivot.Center;

        var parentPos = new Vector2(0, 0);
        if (!string.IsNullOrEmpty(m_icon))
        {
            GameObject pictureIcon = new GameObject();
            pictureIcon.transform.parent = m_damageContainer.transform;
            Texture2D iconTexture = (Texture2D)Resources.Load("Icons/" + m_icon);

            // When the icon texture is missing, m_iconObject stays null but the empty container
            // remains. UpdateObjects checks for that null before tinting.
            if (iconTexture != null)
            {
                m_iconObject = pictureIcon.AddComponent<UITexture>();
                m_iconObject.mainTexture = iconTexture;
                m_iconObject.height = iconTexture.height;
                m_iconObject.width = iconTexture.width;
                m_iconObject.shader = textureShader;
                pictureIcon.name = "damage_icon";
                pictureIcon.layer = m_damageContainer.layer;
                m_iconObject.color = m_colour;

                var scaleFactor = iconPixelSize / m_iconObject.height;

                pictureIcon.transform.localScale = new Vector3(scaleFactor, scaleFactor, 1);
                pictureIcon.GetComponent<UITexture>().pivot = UIWidget.Pivot.Center;
                pictureIcon.transform.localPosition = new Vector3(0, 0, 0);
            }
            else
            {
                CUtilities.logDebug(string.Format("SetUpGameObjects : {0}{1}{2} could not be found", "Icons" + "/", m_icon, ""));
            }
        }
    }

    internal void Destroy()
    {
        // Calling this again does nothing. The emitter is not touched.
        if (m_damageContainer != null)
        {
            GameObject.Destroy(m_damageContainer);
            m_damageContainer = null;
            m_iconObject = null;
        }
    }

    internal string GetTexture() { return m_texture; }
    internal Color GetColour() { return m_colour; }

    internal bool Complete()
    {
        // This uses a strict comparison, so at exactly the lifetime the effect is still running
        // and one more Update happens.
        if (m_currentTimeAlive > m_totalTimeAlive) return true;

        return false;
    }
}
