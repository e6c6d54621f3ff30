/*
 * IconBackgroundObject keeps the background prefab loaded from Resources and gives a fixed
 * background filename. CIconBackground creates that prefab under a panel, sizes its
 * BackgroundObject child and loads the texture in the same order as CIcon's background: matching
 * processor material, then the atlas, then the file on disk. Positioning uses CIcon's
 * screen-to-local conversion. SetActive goes through a recursive helper, and Destroy removes both
 * the root and the background child.
 */
using UnityEngine;

/// <summary>
/// Loads the prefab for the large background that sits behind other 64x64 icons.
/// </summary>
internal static class IconBackgroundObject 
{
	/// <summary>
	/// Loaded during static initialisation; the getter below loads it again whenever the field is
	/// null, so a failed or cleared load is tried again on the next access.
	/// </summary>
	internal static GameObject iconBackgroundObject = Resources.Load("Prefabs/IconBackgroundObject") as GameObject;	
    internal static GameObject GetIconBackgroundObject 
    { 
        get 
        { 
            if (iconBackgroundObject == null)
                iconBackgroundObject = Resources.Load("Prefabs/IconBackgroundObject") as GameObject; 
            return iconBackgroundObject; 
        } 
    } 


    internal static string GetBackgroundFilename()
    {
        // A fixed, non-empty name, so every CIconBackground uses the same background texture.
        return "inv_rightboxiconbg";
    }
}


/// <summary>
/// Creates an 256x256 icon that's meant to act as a large background for other 64x64 icons.
/// </summary>
public class CIconBackground
{
    private GameObject m_rootObject;
    private GameObject m_backgroundObject; // Own pointer to the icon object too so that we can add a background

    internal string m_backgroundFileName;

    internal IconHandler m_iconHandler;           // Handler to attach to the object

    private float m_iconsize;
    private bool m_active = true;

    internal Vector3 m_pos = Vector3.zero;

    public CIconBackground(IIconProcessor iconProcessor, GameObject parent, float iconsize, bool prescaled)
    {
        // The prefab must have a direct child named BackgroundObject, which is looked up below.
        m_rootObject = GameObject.Instantiate(IconBackgroundObject.GetIconBackgroundObject) as GameObject;

        // Parent under the panel
        m_rootObject.transform.parent = parent.transform;
        m_rootObject.layer = parent.layer;
        m_iconsize = iconsize;

        // Reset scale
        m_rootObject.transform.localScale = new Vector3(1, 1, 1);

        // Always use the same background filename
        m_backgroundFileName = IconBackgroundObject.GetBackgroundFilename();
        
        // Load 
        m_rootObject.name = m_backgroundFileName;
        // GetBackgroundFilename never returns an empty string, so this branch always runs and
        // m_backgroundObject is always set.
        if (m_backgroundFileName != string.Empty)
        {
            // Find the background object
            m_backgroundObject = m_rootObject.transform.FindChild("BackgroundObject").gameObject;
            m_backgroundObject.layer = parent.layer;
            m_backgroundObject.transform.parent = m_rootObject.transform;

            UITexture texture = m_backgroundObject.GetComponent<UITexture>();
            texture.width = (int)m_iconsize;
            texture.height = (int)m_iconsize;
            Material backgroundMaterial = null;

            if (iconProcessor != null)
            {
                backgroundMaterial = iconProcessor.BackgroundMaterial;
            }

            Material theMaterial = null;

            if (backgroundMaterial != null)
            {
                Texture backgroundIconForMaterial = backgroundMaterial.GetTexture("_MainTex");
                // The processor's material is reused only when its main texture's name matches the
                // fixed background filename.
                if (backgroundIconForMaterial.name == m_backgroundFileName)
                {
                    theMaterial = backgroundMaterial;
                }
            }

            if (theMaterial != null)
            {
                texture.material = backgroundMaterial;
            }
            else
            {
                Texture2DAtlasManager backgroundAtlas = null;
                if (iconProcessor != null)
                {
                    backgroundAtlas = iconProcessor.GetAtlasForSprite(m_backgroundFileName);
                }

                bool atlasSucceeded = false;

                if (backgroundAtlas != null)
                {
                    atlasSucceeded = backgroundAtlas.LoadTexture(texture, m_backgroundFileName);
                }

                if (atlasSucceeded == false)
                {
                    // Fallback when there is no processor or atlas, or the atlas load fails: an
                    // unlit transparent shader with the texture read from the Icons folder.
                    texture.shader = Shader.Find("Unlit/Transparent Colored");
                    texture.mainTexture = CController.LoadTextureForFilename("Icons/" + m_backgroundFileName);
                }
            }

            if (texture != null)
                texture.depth = 1;

            m_backgroundObject.transform.localScale = new Vector3(1, 1, 1);
            // Unit scale and a local z of -10.1 are forced whatever the prefab held.
            m_backgroundObject.transform.localPosition = new Vector3(0, 0, -10.1f);
        }
    }

    internal GameObject RootObject { get { return m_rootObject; } }


    // Position is bottom middle of icon
    public void setPosition(Vector3 newPos)
    {
        m_pos = newPos;
        // Same conversion as CIcon: on a 1024x768 screen, (100, 50, z) becomes (-412, 334, z).
        m_rootObject.transform.localPosition = new Vector3(newPos.x - Screen.width / 2, Screen.height / 2 - newPos.y, newPos.z);
    }

    public void setPosition(Vector2 newPos)
    {
        m_pos = newPos;
        m_rootObject.transform.localPosition = new Vector3(newPos.x, newPos.y, 0);
    }

    public Vector3 GetPosition()
    {
        Vector3 vPos = m_rootObject.transform.localPosition;
        Vector3 translatedPosition = new Vector3(vPos.x + Screen.width / 2, Screen.height / 2 - vPos.y, vPos.z);
        return translatedPosition;
    }

    public void setLocalPosition(Vector3 newPos)
    {
        m_rootObject.transform.localPosition = newPos;
    }

    public void setDepth(int depth)
    {
        if (m_backgroundObject != null)
        {
            // Only the background texture exists here, so it alone takes the depth; the component
            // is looked up again on each call.
            m_backgroundObject.GetComponent<UITexture>().depth = depth;
        }
    }

    public Vector3 getLocalPosition()
    {
        return m_rootObject.transform.localPosition;
    }

    public void showBackground(bool show)
    {
        // Hides or shows only the texture child; the root's state and m_active do not change.
        m_backgroundObject.SetActive(show);
    }

    public void ResetIcon()
    {
        this.SetActive(false);
    }

    /// <summary>
    /// Destroy the icon and it's background objects.
    /// </summary>
    public void Destroy()
    {
        GameObject.Destroy(m_rootObject);
        GameObject.Destroy(m_backgroundObject);
    }

    public void SetActive(bool newActive)
    {
        if (m_rootObject != null)
            CUtilities.SetActiveRecursively(m_rootObject, newActive);

        // The flag is updated even when the root no longer exists.
        m_active = newActive;
    }

    // Store the fact this is active in a bool, so we can check it without pulling out a piece of the gameobject.
    public bool IsActive()
    {
        return m_active;
    }
}
