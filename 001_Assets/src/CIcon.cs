/*
 * Builds and manages one UI icon from a prefab instance: a root object with background, image,
 * stack-count label and favourite-overlay children, found by child name in the parameterless
 * constructor. The data and copy constructors run that constructor first and then
 * SetupIconWithData. That method parents the root under a panel, copies the panel's layer to each
 * child, and loads every texture the same way: the processor's atlas first, then the file loaded
 * from "Icons/" plus its name. select, replace and deSelect move the image widget between UIPanels
 * and put its material back if the move clears it. setPosition turns screen-style coordinates into
 * panel-local ones, and GetPosition turns them back.
 */
using System.Collections.Generic;
using UnityEngine;


public class CIcon
{
    /// <summary>
    /// Constructors
    /// </summary>
    public CIcon()
    {
        // The FindChild lookups below need direct children named exactly BackgroundObject,
        // ImageObject, NumberObject and FavouriteObject; if one is missing, FindChild returns null
        // and reading .gameObject throws a NullReferenceException.
        m_rootObject = GameObject.Instantiate(IconObject.GetIconObject) as GameObject;
        m_backgroundObject = m_rootObject.transform.FindChild("BackgroundObject").gameObject;
        m_backgroundTexture = m_backgroundObject.GetComponent<UITexture>();
        m_ImageObject = m_rootObject.transform.FindChild("ImageObject").gameObject;
        m_uiTexture = m_ImageObject.GetComponent<UITexture>() as UITexture;
        // The collider, button and icon handler all come from the image child, not the root, so
        // hiding the image also hides what they act on.
        m_collider = m_ImageObject.GetComponent<BoxCollider>();
        m_button = m_ImageObject.GetComponent<UIButton>();
        m_iconHandler = m_ImageObject.GetComponent<IconHandler>();
        m_NumberObject = m_rootObject.transform.FindChild("NumberObject").gameObject;
        m_NumberLabel = m_NumberObject.GetComponent<UILabel>();
        m_favouriteObject = m_rootObject.transform.FindChild("FavouriteObject").gameObject;
        m_favouriteTexture = m_favouriteObject.GetComponent<UITexture>();
    }

    /// <summary>
    /// After this() has found the children, all display data is applied; the last argument, scale,
    /// becomes the collider-size factor and not a transform scale.
    /// </summary>
    public CIcon(IIconProcessor iconProcessor, string filename, GameObject parent, string backgroundFilename, int index, int number, int server_id, ICON_TYPE iconType, float iconsize, UIFont font, bool prescaled = false, bool isFavourite = false, string favouriteIcon = null, float scale = 0.75f)
        : this()
    {
        SetupIconWithData(iconProcessor, filename, parent, backgroundFilename, index, number, server_id, iconType, iconsize, font, prescaled, isFavourite, favouriteIcon, scale);
    }

    /// <summary>
    /// Replays another icon's stored settings onto a new prefab instance, so the copy goes under
    /// the same parent and ends active; sourceIcon must not be null. Its m_colliderSize is passed
    /// into the scale slot.
    /// </summary>
    public CIcon(CIcon sourceIcon)
        : this()
    {
        SetupIconWithData(sourceIcon.m_iconProcessor,
            sourceIcon.m_textureName,
            sourceIcon.m_parent,
            sourceIcon.m_backgroundFileName,
            sourceIcon.m_index,
            sourceIcon.m_number,
            sourceIcon.m_server_id,
            sourceIcon.m_iconType,
            sourceIcon.m_iconsize,
            sourceIcon.m_font,
            sourceIcon.m_prescaled,
            sourceIcon.m_isFavourite,
            sourceIcon.m_favouriteOverlayFilename,
            sourceIcon.m_colliderSize);
    }
    
    /// <summary>
    /// x and y are fractions of the icon size, multiplied by m_iconsize in SetupIconWithData, while
    /// z is a fixed offset; for a 64 icon the label sits at (-29.44, -30.08, -12).
    /// </summary>
    static private Vector3 ICON_NUMBER_POS   = new Vector3(-0.46f, -0.47f, -12.0f);
    /// <summary>
    /// Base scale of the count label, multiplied by CController.m_uiScaling when the icon is
    /// prescaled.
    /// </summary>
    static private Vector3 ICON_NUMBER_SCALE = new Vector3(0.55f, 0.55f, 0.55f);
    
    /// <summary>
    /// Mirrors the root's active state as last set through SetActive, and still does after the root
    /// is destroyed.
    /// </summary>
    private bool m_active = true;
    
    // Variables
    private readonly GameObject m_rootObject;
    private readonly GameObject m_backgroundObject; // Own pointer to the icon object too so that we can add a background
    private readonly UITexture m_backgroundTexture;
    internal readonly GameObject m_ImageObject;
    internal readonly UITexture m_uiTexture;
    private readonly BoxCollider m_collider;
    private readonly UIButton m_button;
    internal readonly IconHandler m_iconHandler;
    private readonly GameObject m_NumberObject;
    private readonly UILabel m_NumberLabel;
    private readonly GameObject m_favouriteObject;
    private UITexture m_favouriteTexture;
    /// <summary>
    /// Created by the first setFilledSprite call; until then both this and m_FilledSpriteObject are
    /// null, so FilledSprite can return null.
    /// </summary>
    private UISprite m_FilledSprite;
    private GameObject m_FilledSpriteObject;
    
    internal string m_backgroundFileName;
    private string m_favouriteOverlayFilename;
    private UIFont m_font;
    internal ICON_TYPE m_iconType;
    private float m_iconsize;
    internal int m_index;               // index into main array
    internal bool m_isFavourite;
    internal bool m_enabled = true;
    internal int m_number;
    internal bool m_selected = false;   // If the icon is owned by another panel, dont do rollovers
    internal int m_server_id;
    internal string m_textureName;
    internal Vector3 m_pos = Vector3.zero;
    /// <summary>
    /// Kept with the other settings below so the copy constructor can pass them all back into
    /// SetupIconWithData.
    /// </summary>
    private IIconProcessor m_iconProcessor;
    private GameObject m_parent;
    private bool m_prescaled;
    /// <summary>
    /// Fraction of m_iconsize used for the square collider; defaults to 0.75.
    /// </summary>
    private float m_colliderSize;

    internal UISprite FilledSprite
    {
        get { return m_FilledSprite; }
    }

    internal GameObject RootObject
    {
        get { return m_rootObject; }
    }

    internal UIButton ButtonObject
    {
        get { return m_button; }
    }

    /// <summary>
    /// Stores every argument first, then reparents, resets the transform and sets up each child in
    /// turn. An empty filename or background, or a number of 1 or less, hides the matching child.
    /// parent must not be null. It can also be called again on an existing icon to re-skin it.
    /// </summary>
    public void SetupIconWithData(IIconProcessor iconProcessor, string filename, GameObject parent, string backgroundFilename, int index, int number, int server_id, ICON_TYPE iconType, float iconsize, UIFont font, bool prescaled, bool isFavourite, string favouriteOverlayFilename, float colliderSize = 0.75f)
    {
        m_iconProcessor = iconProcessor;
        m_textureName = filename;
        m_parent = parent;
        m_backgroundFileName = backgroundFilename;
        m_index = index;
        m_number = number;
        m_server_id = server_id;
        m_iconType = iconType;
        m_iconsize = iconsize;
        m_font = font;
        m_prescaled = prescaled;
        m_isFavourite = isFavourite;
        m_favouriteOverlayFilename = favouriteOverlayFilename;
        m_colliderSize = colliderSize;
        
        // Parent under the panel
        m_rootObject.transform.parent = parent.transform;
        // A GameObject's layer does not pass to its children, so the root and each child below are
        // given the panel's layer one by one.
        m_rootObject.layer = parent.layer;
        m_iconsize = iconsize;

        // Reset transform
        m_rootObject.transform.localPosition = Vector3.zero;
        // Position and scale are reset after reparenting so earlier values do not carry over;
        // callers place the icon with setPosition afterwards.
        m_rootObject.transform.localScale = Vector3.one;

        // Set layers
        m_backgroundObject.layer = parent.layer;
        m_ImageObject.layer = parent.layer;
        m_NumberObject.layer = parent.layer;
        m_favouriteObject.layer = parent.layer;
        // Resize and load textures
        if (filename != string.Empty)
        {
            // The root is named after the image file, else the background file, else "Blank icon".
            m_rootObject.name = filename;
        }
        else if (backgroundFilename != string.Empty)
        {
            m_rootObject.name = backgroundFilename;
        }
        else
        {
            m_rootObject.name = "Blank icon";
        }

        if (m_backgroundFileName != string.Empty)
        {
            // Use the processor's background material where it matches, otherwise fall back on
            // the atlas manager or loading the file off disk.
            m_backgroundObject.SetActive(true);
            
            // The background fills the whole icon; the cast drops fractions, so 63.9 becomes 63.
            m_backgroundTexture.width = (int) m_iconsize;
            m_backgroundTexture.height = (int) m_iconsize;
            Material backgroundMaterial = null;

            if (iconProcessor != null)
            {
                backgroundMaterial = iconProcessor.BackgroundMaterial;
            }

            Material theMaterial = null;

            if (backgroundMaterial != null)
            {
                Texture backgroundIconForMaterial = backgroundMaterial.GetTexture("_MainTex");
                // The processor's shared background material is reused only when its main
                // texture's name equals the background filename; otherwise the atlas and then the
                // file on disk are tried.
                if (backgroundIconForMaterial.name == m_backgroundFileName)
                {
                    theMaterial = backgroundMaterial;
                }
            }

            if (theMaterial != null)
            {
                m_backgroundTexture.material = backgroundMaterial;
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
                    atlasSucceeded = backgroundAtlas.LoadTexture(m_backgroundTexture, m_backgroundFileName);
                }

                if (atlasSucceeded == false)
                {
                    // Fallback used when there is no processor or atlas, or the atlas load fails:
                    // an unlit transparent shader with the texture loaded from the Icons folder.
                    m_backgroundTexture.shader = Shader.Find("Unlit/Transparent Colored");
                    m_backgroundTexture.mainTexture = CController.LoadTextureForFilename("Icons/" + m_backgroundFileName);
                }
            }

            if (m_backgroundTexture != null)
            {
                // Setup depths stack background 1, image 2 and favourite 3; setDepth later rebases
                // them on a given depth.
                m_backgroundTexture.depth = 1;
            }
        }
        else
        {
            m_backgroundObject.SetActive(false);
        }

        if (filename != string.Empty)
        {
            m_ImageObject.SetActive(true);
            m_uiTexture.width = (int)iconsize;
            m_uiTexture.height = (int)iconsize;

            Texture2DAtlasManager atlasManager = null;
            if (iconProcessor != null)
            {
                atlasManager = iconProcessor.GetAtlasForSprite(filename);
            }
            
            bool atlasSucceeded = false;

            if (atlasManager != null)
            {
                atlasSucceeded = atlasManager.LoadTexture(m_uiTexture, filename);
            }

            if (atlasSucceeded == false)
            {
                m_uiTexture.shader = Shader.Find("Unlit/Transparent Colored");
                m_uiTexture.mainTexture = CController.LoadTextureForFilename("Icons/" + filename);
                // m_textureName already holds filename from the top of the method; here it is set
                // again only on the fallback path.
                m_textureName = filename;
            }
            
            m_uiTexture.depth = 2;
            
            // A square collider scaled by colliderSize; with iconsize 64 and the default 0.75 it
            // is 48 by 48 with zero depth.
            m_collider.size = new Vector3(m_iconsize * colliderSize, m_iconsize * colliderSize, 0);

            // The handler is given the processor only when the image is shown.
            m_iconHandler.setProcessor(iconProcessor);
        }
        else
        {
            m_ImageObject.SetActive(false);
        }
        
        // Set the number
        if (m_number > 1)
        {
            // The count shows only for stacks of 2 or more; 0, 1 and negative numbers hide it.
            m_NumberObject.SetActive(true);
            if (prescaled)
                m_NumberObject.transform.localScale = ICON_NUMBER_SCALE * CController.m_uiScaling;
            else
                m_NumberObject.transform.localScale = ICON_NUMBER_SCALE;
                
            m_NumberLabel.bitmapFont = font;
            m_NumberLabel.text = m_number.ToString();
            // For example, iconsize 100 puts the label at (-46, -47, -12).
            m_NumberObject.transform.localPosition = new Vector3(ICON_NUMBER_POS.x*m_iconsize, ICON_NUMBER_POS.y*m_iconsize, ICON_NUMBER_POS.z);
        }
        else
        {
            m_NumberObject.SetActive(false);
        }

        // SetFavourite reads m_favouriteOverlayFilename, m_iconsize and m_enabled, so it has to
        // run after they are stored above.
        SetFavourite(iconProcessor, m_isFavourite);

        // Setup always leaves the icon active, even one hidden earlier by ResetIcon.
        SetActive(true);
    }

    // Position is bottom middle of icon
    public void setPosition(Vector3 newPos)
    {
        m_pos = newPos;
        // Screen-style input (origin top left, y downward) becomes local coordinates around the
        // screen centre; on a 1024x768 screen, (100, 50, z) becomes (-412, 334, z). Screen.width /
        // 2 is integer division, so a width of 1025 still gives 512.
        m_rootObject.transform.localPosition = new Vector3(newPos.x - Screen.width / 2, Screen.height / 2 - newPos.y, newPos.z);
    }

    public void setPosition(Vector2 newPos)
    {
        // This overload takes local coordinates directly with z set to 0, so m_pos holds a
        // different kind of coordinate depending on which overload set it.
        m_pos = newPos;
        m_rootObject.transform.localPosition = new Vector3(newPos.x, newPos.y, 0);
    }

    public Vector3 GetPosition()
    {
        Vector3 vPos = m_rootObject.transform.localPosition;
        // The reverse of the Vector3 setPosition, read from the transform, so it also reflects
        // setLocalPosition and the Vector2 overload, which m_pos may not.
        Vector3 translatedPosition = new Vector3(vPos.x + Screen.width / 2, Screen.height / 2 - vPos.y, vPos.z);
        return translatedPosition;
    }

    public void setLocalPosition(Vector3 newPos)
    {
        m_rootObject.transform.localPosition = newPos;
    }

    public void SetFavourite(IIconProcessor iconProcessor, bool isFavourite)
    {
        // The overlay shows only when isFavourite is true and an overlay filename is set. The
        // given processor is used, not the stored one, and m_isFavourite is not updated.
        if (isFavourite && !string.IsNullOrEmpty(m_favouriteOverlayFilename))
        {
            m_favouriteObject.SetActive(true);
            
            Texture2DAtlasManager manager = null;
            
            if (iconProcessor != null)
            {
                manager = iconProcessor.GetAtlasForSprite(m_favouriteOverlayFilename);
            }
            
            bool success = false;
            
            if (manager != null)
            {
                success = manager.LoadTexture(m_favouriteTexture, m_favouriteOverlayFilename);
            }
            
            if (!success)
            {
                m_favouriteTexture.shader = Shader.Find("Unlit/Transparent Colored");
                m_favouriteTexture.mainTexture = CController.LoadTextureForFilename("Icons/" + m_favouriteOverlayFilename);
            }
            
            // The overlay is square and as large as the icon.
            m_favouriteTexture.height = m_favouriteTexture.width = (int)m_iconsize;
            m_favouriteTexture.depth = 3;
            // Half alpha when the icon is disabled, the same rule setEnabled applies.
            m_favouriteTexture.alpha = m_enabled ? 1.0f : 0.5f;
        }
        else
        {
            m_favouriteObject.SetActive(false);
        }
    }

    /// <summary>
    /// Rebases every layer on one depth: background at depth, image +1, favourite +2, count label
    /// +3; depth 10 gives 10, 11, 12 and 13.
    /// </summary>
    public void setDepth(int depth)
    {
        if (m_NumberLabel != null)
        {
            m_NumberLabel.depth = depth + 3;
        }

        if (m_uiTexture != null)
        {
            m_uiTexture.depth = depth + 1;
        }

        if (m_backgroundTexture != null)
        {
            m_backgroundTexture.depth = depth;
        }        
        
        if (m_favouriteTexture != null)
        {
            m_favouriteTexture.depth = depth + 2;
        }
    }

    public Vector3 getLocalPosition()
    {
        return m_rootObject.transform.localPosition;
    }

    // The panel joins something higher in the hierarchy
    public void select(GameObject panel)
    {
        // The given panel must carry a UIPanel. The root and the image widget move to it, and the
        // background, count and favourite are hidden.
        m_selected = true;
        UIPanel joiningPanel = panel.GetComponent<UIPanel>();

        // The widget leaves its current panel's list before joining the new one, so it is not held
        // by two panels.
        m_uiTexture.panel.RemoveWidget(m_uiTexture);

        m_rootObject.transform.parent = panel.transform;
        joiningPanel.AddWidget(m_uiTexture);
        m_uiTexture.panel = joiningPanel;

        if (m_backgroundObject != null)
        {
            m_backgroundObject.SetActive(false);
        }
        if (m_NumberObject != null)
        {
            m_NumberObject.SetActive(false);
        }
        if (m_favouriteObject != null)
        {
            m_favouriteObject.SetActive(false);
        }

        // Cache the current material before doing changes. The Material will be dirtied
        // otherwise, and we'll end up getting materials from our bank, which might be white.
        var cachedMaterial = m_uiTexture.material;
        
        m_uiTexture.ParentHasChanged();
        // The cached material is put back only when ParentHasChanged has cleared it.
        if (m_uiTexture.material == null && cachedMaterial != null)
        {
            m_uiTexture.material = cachedMaterial;
        }
    }

    public void replace(GameObject panel)
    {
        // Like select, but it shows the background, count and favourite again. If panel has no
        // UIPanel, its parent's is used, so panel then needs a parent. m_selected is still set to
        // true.
        m_selected = true;

        m_rootObject.transform.parent = panel.transform;
        UIPanel joiningPanel = panel.GetComponent<UIPanel>();
        if (joiningPanel == null)
        {
            // Try parent
            joiningPanel = panel.transform.parent.GetComponent<UIPanel>();
        }

        m_uiTexture.panel.RemoveWidget(m_uiTexture);
        joiningPanel.AddWidget(m_uiTexture);
        m_uiTexture.panel = joiningPanel;

        if (m_backgroundObject != null)
        {
            m_backgroundObject.SetActive(true);
        }
        if (m_NumberObject != null)
        {
            m_NumberObject.SetActive(true);
        }
        if (m_favouriteObject != null)
        {
            m_favouriteObject.SetActive(true);
        }
        

        // Cache the current material before doing changes. The Material will be dirtied
        // otherwise, and we'll end up getting materials from our bank, which might be white.
        var cachedMaterial = m_uiTexture.material;
        
        m_uiTexture.ParentHasChanged();
        
        m_uiTexture.ParentHasChanged();
        if (m_uiTexture.material == null && cachedMaterial != null)
        {
            m_uiTexture.material = cachedMaterial;
        }
    }

    public void setEnabled(bool enable)
    {
        // Check this, we don't want to constantly try and update the colors every frame, there's too much work going on in there.
        if (enable != m_enabled)
        {
            // The button and colour work runs only when the value actually changes. The button
            // component itself stays enabled; only isEnabled carries the state.
            m_enabled = enable;
            m_button.isEnabled = enable;
            m_button.enabled = true;
            m_button.UpdateColor(enable, true);
            // Favourite alpha changes only while the overlay is showing; SetFavourite applies the
            // same rule when it shows the overlay later.
            if (m_favouriteObject.activeSelf)
            {
                m_favouriteTexture.alpha = enable ? 1.0f : 0.5f;
            }
        }
    }
    
    public void deSelect(GameObject panel)
    {
        // The root moves under panel. The widget joins panel's UIPanel if it has one; if not, the
        // widget goes back to the panel it just left and keeps that panel reference. The favourite
        // overlay is not shown again here.
        m_selected = false;

        UIPanel origianlPanel = m_uiTexture.panel;

        origianlPanel.RemoveWidget(m_uiTexture);

        m_rootObject.transform.parent = panel.transform;
        UIPanel goingBackToPanel = panel.GetComponent<UIPanel>();
        if (goingBackToPanel != null)
        {
            // Add it back
            goingBackToPanel.AddWidget(m_uiTexture);
        }
        else
        {
            origianlPanel.AddWidget(m_uiTexture);
        }
        
        if (goingBackToPanel != null)
        {
            m_uiTexture.panel = goingBackToPanel;
        }

        if (m_backgroundObject != null)
        {
            m_backgroundObject.SetActive(true);
        }
        if (m_NumberObject != null)
        {
            m_NumberObject.SetActive(true);
        }
        
        // Cache the current material before doing changes. The Material will be dirtied
        // otherwise, and we'll end up getting materials from our bank, which might be white.
        var cachedMaterial = m_uiTexture.material;
        
        m_uiTexture.ParentHasChanged();
        if (m_uiTexture.material == null)
        {
            m_uiTexture.material = cachedMaterial;
        }
    }

    public void deSelect(GameObject owner, GameObject panel)
    {
        // The widget is registered with panel as in deSelect, but the root ends up parented under
        // owner.
        this.deSelect(panel);
        m_rootObject.transform.parent = owner.transform;
    }


    public void ResetIcon()
    {
        // This only hides the icon; its objects are kept and can be set up again with
        // SetupIconWithData.
        this.SetActive(false);
    }

    /// <summary>
    /// Destroy the icon and it's background objects.
    /// </summary>
    public void Destroy()
    {
        // Destroying the root also destroys its children, including any filled sprite.
        GameObject.Destroy(m_rootObject);
    }

    public void SetActive(bool newActive)
    {
        // After Destroy, Unity's null check is true for the root, so only the flag is updated.
        if (m_rootObject != null)
            m_rootObject.SetActive(newActive);

        m_active = newActive;
    }

    // Store the fact this is active in a bool, so we can check it without pulling out a piece of the gameobject.
    public bool IsActive()
    {
        return m_active;
    }


    /// <summary>
    /// Creates a filled UISprite child on the first call, at local z -10 with the icon's size and
    /// depth 3; later calls only update the atlas, sprite name and fill amount.
    /// </summary>
    public void setFilledSprite(UIAtlas atlas, string filename, double amount)
    {
        if (m_FilledSpriteObject == null)
        {
            m_FilledSpriteObject = new GameObject("filledSpriteObject");
            m_FilledSpriteObject.transform.parent = m_rootObject.transform;
            m_FilledSpriteObject.layer = m_rootObject.layer;
            m_FilledSpriteObject.transform.localScale = new Vector3(1,1,1);
            m_FilledSpriteObject.transform.localPosition = new Vector3(0,0,-10);
            m_FilledSprite = m_FilledSpriteObject.AddComponent("UISprite") as UISprite;
            m_FilledSprite.type = UISprite.Type.Filled;
            m_FilledSprite.depth = 3;
            m_FilledSprite.atlas = atlas;
            m_FilledSprite.width = (int)m_iconsize;
            m_FilledSprite.height = (int)m_iconsize;
        }
        
        if( m_FilledSprite.atlas != atlas)
        {
            m_FilledSprite.atlas = atlas;
        }
        
        if( filename != m_FilledSprite.spriteName )
        {
            m_FilledSprite.spriteName = filename;
            // The sprite is marked changed only when its name differs, so the same sprite name
            // does not force a rebuild each call.
            m_FilledSprite.MarkAsChanged();
        }
        
        // amount is narrowed from double to float.
        m_FilledSprite.fillAmount = (float)amount;
    }

    /// <summary>
    /// Linear search for the first icon whose m_server_id matches, skipping null entries; it
    /// returns null when there is no match or the list is empty. theList must not be null, and the
    /// loop stops as soon as retVal is set.
    /// </summary>
    internal static CIcon GetIconForServerID(int serverID, List<CIcon> theList)
    {
        CIcon retVal = null;
        for (int i = 0; i < theList.Count && retVal == null; ++i)
        {
            var icon = theList[ i ];
            if (icon != null)
            {
                if (icon.m_server_id == serverID)
                {
                    retVal = theList[ i ];
                }
            }
        }
        return retVal;
    }
}
