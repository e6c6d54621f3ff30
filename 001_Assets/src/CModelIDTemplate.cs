/*
 * Defines the records that describe character models and the runtime classes that load and show
 * them. The plain records cover meshes, textures, colours, skins, rigs, particle attachments,
 * model-ID sets and mob appearances. MeshTemplate wraps a background loading task and is polled
 * through checkComplete until the asset arrives or fails; it then builds per-rig bone index tables
 * from its skinned renderer, each on first request. ModelComponent is one equipped piece: its
 * constructor builds a material and asks the resource manager for textures and a mesh. Callers
 * poll its checkComplete until m_finishedDownload is set and call destroy to release those
 * references. Its colour and transparency setters change the component's material.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// For each bone of a skinned mesh renderer, holds the index of the rig bone with the same name.
/// </summary>
internal class RigBoneLookups
{
    public string m_rigname;
    public string[] m_boneNames;
    public int[] m_boneLookups;
    /// <summary>
    /// Set after the first calculateBones call. From then on the table is never rebuilt, even if a
    /// different renderer is passed.
    /// </summary>
    public bool m_calculated;

    public RigBoneLookups(CCharacterRig rig)
    {
        m_rigname = rig.m_ResourceFilename;
        m_boneNames = rig.m_rigBoneNames;
    }

    /// <summary>
    /// Example: renderer bones [hip, spine] and rig names [root, spine, hip] give the table [2, 1].
    /// A renderer bone with no same-named rig entry keeps 0, the same value as a match on the first
    /// rig bone.
    /// </summary>
    public void calculateBones(SkinnedMeshRenderer renderer)
    {
        if (m_calculated)
            return;
        m_boneLookups = new int[renderer.bones.Length];
        for (int b = 0; b < renderer.bones.Length; b++)
        {
            for (int t = 0; t < m_boneNames.Length; t++)
            {
                if (renderer.bones[b].name == m_boneNames[t])
                {
                    m_boneLookups[b] = t;
                    break;
                }
            }
        }
        m_calculated = true;
    }
}

/// <summary>
/// Resource record for one mesh file loaded in the background, together with the bone tables of
/// every rig registered against it.
/// </summary>
internal class MeshTemplate : CBaseResource
{
    public GameObject m_master;
    public SkinnedMeshRenderer m_renderer;
    public bool m_failed;

    public List<RigBoneLookups> m_rigBoneLookups = new List<RigBoneLookups>();

    /// <summary>
    /// checkComplete runs at once, so a task that has already finished is picked up during
    /// construction.
    /// </summary>
    internal MeshTemplate(CBGLoadingTask loadingTask)
    {
        m_loadingTask = loadingTask;
        m_ResourceType = RESOURCE_TYPE.MESH_RESOURCE;
        setFilename(loadingTask.m_filename);
        checkComplete();
    }

    /// <summary>
    /// Rigs are told apart by resource filename; a second rig with the same filename is ignored.
    /// </summary>
    internal void addRig(CCharacterRig charRig)
    {
        for (int i = 0; i < m_rigBoneLookups.Count; i++)
        {
            if (charRig.m_ResourceFilename == m_rigBoneLookups[i].m_rigname)
            {
                return;
            }
        }
        m_rigBoneLookups.Add(new RigBoneLookups(charRig));
    }

    /// <summary>
    /// Returns true once there is nothing left to wait for, whether the load succeeded or failed.
    /// It returns false while the task is still running.
    /// </summary>
    internal bool checkComplete()
    {
        if ((m_master != null) || (m_loadingTask == null) || m_failed)
        {
            return true;
        }

        // Only stages ordered after Error end the wait. CompleteSuccess takes the asset; any other
        // such stage marks the template failed.
        if (m_loadingTask != null && m_loadingTask.LoadStage > CBGLoadingTask.LoadingStage.Error)
        {
            if (m_loadingTask.LoadStage == CBGLoadingTask.LoadingStage.CompleteSuccess)
            {
                m_master = (GameObject)m_loadingTask.getAsset();
                if (m_master != null && m_renderer == null)
                {
                    SkinnedMeshRenderer[] rendererArray;
                    // The search includes inactive children and keeps the first renderer found.
                    // Finding none marks the template failed rather than leaving it pending.
                    rendererArray = m_master.GetComponentsInChildren<SkinnedMeshRenderer>(true);
                    if (rendererArray.Length > 0)
                    {
                        m_renderer = rendererArray[0];
                    }
                    else
                    {
                        CUtilities.logDebug("** Error:" + m_loadingTask.m_filename + " doesn't appear to be skinned");
                        m_failed = true;
                    }

                }
            }
            else
            {
                m_failed = true;
            }
            return true;
        }
        return false;

    }

    /// <summary>
    /// Builds the table on first request from this template's renderer, so the mesh must have
    /// loaded by then. Returns null for a rig never registered through addRig.
    /// </summary>
    internal RigBoneLookups getBoneLookups(string rigname)
    {
        for (int i = 0; i < m_rigBoneLookups.Count; i++)
        {
            if (rigname == m_rigBoneLookups[i].m_rigname)
            {
                m_rigBoneLookups[i].calculateBones(m_renderer);
                return m_rigBoneLookups[i];
            }
        }
        return null;
    }
}

public class CTextureTemplate
{
    //an ID for this particular texture
    public int m_texture_template_id;
    //the resource holder for the file name
    public string m_texture_template_name;
    /// <summary>
    /// Drops the last four characters, so "skin.tga" becomes "skin". A name shorter than four
    /// characters throws.
    /// </summary>
    public CTextureTemplate(int texture_template_id, string texture_template_name)
    {
        m_texture_template_id = texture_template_id;

        //chop off the file end (strip .jpg .tga or whatever they are)
        m_texture_template_name = texture_template_name.Substring(0, texture_template_name.Length - 4);
    }
}

/// <summary>
/// Unlike CTextureTemplate, the mesh name is stored as given.
/// </summary>
public class CMeshTemplate
{
    //an ID for this particular mesh
    public int m_mesh_template_id;
    //the resource holder for the  file name
    public string m_mesh_template_name;
    public CMeshTemplate(int mesh_template_id, string mesh_template_name)
    {
        m_mesh_template_id = mesh_template_id;
        m_mesh_template_name = mesh_template_name;
    }
}

/// <summary>
/// Pairs a texture resource with the material property it fills. loaded is set by
/// ModelComponent.CheckTexture once the texture has been applied.
/// </summary>
internal class TextureComponent
{
    public CTextureResource textureResource;
    public string materialProperty;
    public bool loaded;

    public TextureComponent(CTextureResource textureResource, string materialProperty)
    {
        this.textureResource = textureResource;
        this.materialProperty = materialProperty;
    }
}

/// <summary>
/// One equipped mesh of a model: its material, textures and instantiated game object, with
/// reference counts held through the resource manager.
/// </summary>
public class ModelComponent
{
    public CInventory.EQUIP_SLOT m_slotType;
    internal MeshTemplate m_meshTemplate;
    internal Material m_material;
    internal MaterialAsset m_materialAsset;
    string m_filename;
    bool m_noLongerRequired;
    internal bool m_canDestroy;
    CMD5_Model m_model;
    bool m_meshDone;
    public bool m_finishedDownload;
    private CResourceManager m_resourceManager;
    private bool m_transparent;

    /// <summary>
    /// The object is shown only when neither Hidden nor AlwaysHidden is set; each setter combines
    /// its new value with the other flag.
    /// </summary>
    public bool Hidden
    {
        get { return m_hidden; }
        set 
        {
            // Without a game object only the flag is stored. CheckModel later sets Hidden on the
            // new object, which applies both flags.
            if (m_gameObject != null)
                m_gameObject.SetActive(!(value || m_alwaysHidden));
            m_hidden = value;
        }
    }

    /// <summary>
    /// False until CheckModel has created a renderer.
    /// </summary>
    public bool isVisible
    {
        get
        {
            if (m_renderer != null && m_renderer.isVisible == true)
                return true;
            return false;
        }
    }

    /// <summary>
    /// receiveShadows is always forced off. The stored value is reused by CheckModel when the
    /// renderer is created later.
    /// </summary>
    public bool HasShadows
    {
        get { return m_hasShadows; }
        set 
        {
            if (m_renderer != null)
            {
                m_renderer.receiveShadows = false;
                m_renderer.castShadows = value;
            }
            m_hasShadows = value;
        }
    }

    public bool AlwaysHidden
    {
        get { return m_alwaysHidden; }
        set 
        {
            if (m_gameObject != null)
                m_gameObject.SetActive(!(value || m_hidden));
            m_alwaysHidden = value;
        }
    }

    internal GameObject m_gameObject;
    internal SkinnedMeshRenderer m_renderer;
    List<TextureComponent> m_TextureResources = new List<TextureComponent>();
    private CBGLoadingTask.Priority m_priority;
    internal CMeshData m_MeshData;
    bool m_hidden;
    private bool m_alwaysHidden;
    /// <summary>
    /// Primary and tint colours are multiplied together in refreshColour; white leaves the other
    /// colour unchanged.
    /// </summary>
    private Color m_tintColour = Color.white;
    private Color m_primaryColour = Color.white;
    private bool m_hasShadows = true;

    // Constructor
    internal ModelComponent(CMD5_Model model, CResourceManager resourceManager, CMeshData meshData, CCharacterRig characterRig, CBGLoadingTask.Priority priority)
    {
        m_MeshData = meshData;
        m_resourceManager = resourceManager;
        m_priority = priority;
        m_model = model;
        m_canDestroy = false;
        m_slotType = (CInventory.EQUIP_SLOT)meshData.GetSlot();
        // Textures are requested before the mesh. An exception is logged and not rethrown, which
        // can leave m_meshTemplate null; CheckModel then treats the component as finished.
        try
        {
            m_filename = meshData.GetMeshName();
            m_materialAsset = meshData.m_materialAsset;
            LoadTextures();
            m_meshTemplate = resourceManager.addMeshTemplate(m_filename, characterRig, priority);
        }
        catch (System.Exception ex)
        {
            Debug.LogError("Exception in load " + m_filename + " " + ex.Message.ToString());
        }
    }

    internal CMD5_Model getModel()
    {
        return m_model;
    }

    /// <summary>
    /// Applies the texture to its property when the resource reports complete. The loaded flag then
    /// makes checkComplete skip this texture.
    /// </summary>
    internal bool CheckTexture(TextureComponent texture)
    {
        if (texture.textureResource.checkComplete())
        {
            m_material.SetTexture(texture.materialProperty, texture.textureResource.m_Texture);
            texture.loaded = true;
            return true;
        }
        return false;
    }

    /// <summary>
    /// True means the mesh needs no more polling. This holds even when the template is missing or
    /// the load failed; a game object is copied from the model only on success.
    /// </summary>
    public bool CheckModel()
    {
        if (m_meshTemplate == null)
        {
            Debug.LogWarning("mesh null " + m_filename);
            return true;
        }
        if (m_meshTemplate.checkComplete())
        {
            if (m_meshTemplate != null && m_meshTemplate.m_master != null && !m_meshTemplate.m_failed)
            {
                m_gameObject = m_model.CopySMRenderer(this);

                if (m_gameObject != null)
                {
                    m_renderer = m_gameObject.GetComponent<SkinnedMeshRenderer>();
                    m_renderer.castShadows = HasShadows;
                    m_renderer.receiveShadows = false;
                }

                // The new object always starts hidden, so the caller has to clear Hidden to show
                // it.
                Hidden = true;
            }

            // Stops checkComplete from calling CheckModel again and copying the renderer a second
            // time.
            m_meshDone = true;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Copies the shader specification onto the mesh data, where the Transparent setter later reads
    /// its shader variants. A material is made only when a specification exists.
    /// </summary>
    public void CreateMaterial()
    {
        m_MeshData.m_ShaderSpecification = m_materialAsset.shaderSpecification;
        
        if (m_materialAsset.shaderSpecification != null)
            m_material = new Material(m_materialAsset.shaderSpecification.m_shader);

    }

    public void LoadTextures()
    {
        CreateMaterial();
        // Texture properties load a named file; skin properties load the mesh data's skin texture.
        // Colour properties may take a tint from the mesh data, and value properties set a float.
        foreach (MaterialAsset.Property prop in m_materialAsset.properties)
        {
            switch (prop.type)
            {
                case MaterialAsset.PropertyType.texture:
                    m_TextureResources.Add(new TextureComponent(m_resourceManager.AddTexture(prop.filename, m_priority), prop.property));
                    break;
                case MaterialAsset.PropertyType.skin:
                    m_TextureResources.Add(new TextureComponent(m_resourceManager.AddTexture(m_MeshData.skinTexture, m_priority), prop.property));
                    break;
                case MaterialAsset.PropertyType.colour:
                    Color useColour = prop.colour;
                    // Tints are chosen by flag or by property name and tested in the order skin,
                    // hair, component, so a property marked for both skin and hair gets the skin
                    // tint.
                    if (prop.tintSkin || prop.property == "_SkinColour")
                    {
                        useColour = m_MeshData.skinTint;
                    }
                    else if (prop.tintHair || prop.property == "_HairColour")
                    {
                        useColour = m_MeshData.hairTint;
                    }
                    else if (prop.tintComponent || prop.property == "_ComponentColour")
                    {
                        useColour = m_MeshData.componentTint;
                    }
                    m_material.SetColor(prop.property, useColour);
                    // The _Color value is kept as the primary colour so that refreshColour can
                    // multiply it by the tint.
                    if(prop.property == "_Color")
                    {
                        m_primaryColour = useColour; 
                    }
                    break;
                case MaterialAsset.PropertyType.value:
                    m_material.SetFloat(prop.property, prop.value);
                    break;
            }
        }
        // Set after the loop, so this value overrides any _Cutoff entry among the asset's value
        // properties.
        m_material.SetFloat("_Cutoff", m_materialAsset.alphaCutoff);
    }

    /// <summary>
    /// Marks the component as no longer required, which turns checkComplete into a no-op. Textures
    /// are released from the back, so RemoveAt never shifts an entry still to be visited.
    /// </summary>
    public void destroy()
    {
        m_noLongerRequired = true;

        for (int i = m_TextureResources.Count - 1; i >= 0; i--)
        {
            m_resourceManager.RemoveReference(m_TextureResources[i].textureResource);
            m_TextureResources.RemoveAt(i);
        }
        if (m_meshTemplate != null)
        {
            m_resourceManager.RemoveReference(m_meshTemplate);
            // Cleared after release so that a second destroy does not remove the reference again.
            m_meshTemplate = null;
        }

        if (m_gameObject != null)
        {
            m_renderer = null;
            GameObject.Destroy(m_gameObject);
            m_gameObject = null;
        }
    }

    /// <summary>
    /// Reports done only when the mesh and every texture are finished. The non-short-circuit &amp;=
    /// still checks every pending texture on each poll, even after an earlier one returned false.
    /// </summary>
    public void checkComplete()
    {
        if (m_noLongerRequired)
            return;
        bool done = true;

        if (!m_meshDone)
        {
            done &= CheckModel();
        }
        foreach (var t in m_TextureResources)
        {
            if (!t.loaded)
            {
                done &= CheckTexture(t);
            }
        }
        m_finishedDownload = done;
    }

    /// <summary>
    /// An alpha below 1 switches the material to transparent shaders. The cutoff is rescaled only
    /// when alpha changes: a cutoff of 0.5 at alpha 0.4 becomes 0.2.
    /// </summary>
    internal Color TintColour
    {
        set
        {
            this.Transparent = value.a < 1;
            if (m_tintColour.a != value.a)
            {
                m_material.SetFloat("_Cutoff", m_materialAsset.alphaCutoff * value.a);
            }
            m_tintColour = value;
            refreshColour();
        }
        get { return m_tintColour; }
    }

    internal Color PrimaryColour
    {
        set
        {
            m_primaryColour = value;
            refreshColour();
        }
    }

    /// <summary>
    /// Acts only on a change of value. It picks the deferred or forward variant from the selected
    /// device specification.
    /// </summary>
    internal bool Transparent
    {
        set
        {
            if (m_transparent != value)
            {
                m_transparent = value;
                if (m_transparent)
                {
                    if (CController.m_SelectedDeviceSpecification.m_use_deferred)
                    {
                        m_material.shader = m_MeshData.m_ShaderSpecification.m_deferredShaderTransparent;
                    }
                    else
                        m_material.shader = m_MeshData.m_ShaderSpecification.m_shaderTransparent;
                }
                else
                { 
                    if (CController.m_SelectedDeviceSpecification.m_use_deferred)
                        m_material.shader = m_MeshData.m_ShaderSpecification.m_deferredShader;
                    else
                        m_material.shader = m_MeshData.m_ShaderSpecification.m_shader;
                }
            }
        }
    }
    
    /// <summary>
    /// Multiplies the two colours channel by channel: primary (1, 0.5, 0.5, 1) times tint (0.5, 1,
    /// 1, 0.4) gives (0.5, 0.5, 0.5, 0.4).
    /// </summary>
    private void refreshColour()
    {
        m_material.color = new Color(m_primaryColour.r * m_tintColour.r, m_primaryColour.g * m_tintColour.g,
            m_primaryColour.b * m_tintColour.b, m_primaryColour.a * m_tintColour.a);
    }
}

public class CRigNameHolder
{
    string m_rigName;
    public int m_rigTemplateID;
    List<string> m_animFiles = new List<string>();

    public CRigNameHolder(int rigTemplateID, string rigName)
    {
        m_rigTemplateID = rigTemplateID;
        m_rigName = rigName;
    }

    public string GetRigName()
    {
        return m_rigName;
    }

    /// <summary>
    /// Returns the stored list itself, so changes a caller makes to it show up in this holder.
    /// </summary>
    public List<string> GetAnims()
    {
        return m_animFiles;
    }

    public void AddAnimation(string newAnimName)
    {
        m_animFiles.Add(newAnimName);
    }
}

public class CColourTemplate
{
    public CColourTemplate(int colour_id, int r, int g, int b)
    {
        m_colour_id = colour_id;
        // Converts 0–255 channels to 0–1 with opaque alpha; for example 255, 128, 0 becomes about
        // (1, 0.502, 0, 1). Values are not clamped.
        m_colour = new Color((float)r / 255f, (float)g / 255f, (float)b / 255f, 1f);
        this.m_npcOnly = false;
    }
    public CColourTemplate(int colour_id, int r, int g, int b, bool npcOnly)
    {
        m_colour_id = colour_id;
        m_colour = new Color((float)r / 255f, (float)g / 255f, (float)b / 255f, 1f);
        this.m_npcOnly = npcOnly;
    }

    public int m_colour_id;
    public Color m_colour;
    public bool m_npcOnly;
}

public class CSkinTemplate
{
    public CSkinTemplate(int skin_id, GENDER gender, RACE_TYPE race_id, CTextureTemplate torsoTextureTemplate, CTextureTemplate legsTextureTemplate, CTextureTemplate feetTextureTemplate, CTextureTemplate handsTextureTemplate)
    {
        m_skin_id = skin_id;
        m_gender_id = gender;
        m_race_id = race_id;
        m_torsoTextureTemplate = torsoTextureTemplate;
        m_legsTextureTemplate = legsTextureTemplate;
        m_feetTextureTemplate = feetTextureTemplate;
        m_handsTextureTemplate = handsTextureTemplate;
    }

    /// <summary>
    /// Only torso, legs, feet and hands have skin textures; every other slot returns null.
    /// </summary>
    public string getSkinTextureName(HW_CHARACTER_SLOT_IDS slotID)
    {
        switch (slotID)
        {
            case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_TORSO:
                return m_torsoTextureTemplate.m_texture_template_name;
            case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_LEGS:
                return m_legsTextureTemplate.m_texture_template_name;
            case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FEET:
                return m_feetTextureTemplate.m_texture_template_name;
            case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HANDS:
                return m_handsTextureTemplate.m_texture_template_name;

            default:
                return null;
        }
    }
    public int m_skin_id;
    public GENDER m_gender_id;
    public RACE_TYPE m_race_id;
    public CTextureTemplate m_torsoTextureTemplate;
    public CTextureTemplate m_legsTextureTemplate;
    public CTextureTemplate m_feetTextureTemplate;
    public CTextureTemplate m_handsTextureTemplate;
}

/// <summary>
/// One mesh/texture entry of a model-ID template. Its name getters return string.Empty when the
/// template behind them is absent.
/// </summary>
internal class CModelIDComponent
{
    internal CMeshTemplate m_meshTemplate;
    internal CTextureTemplate m_textureTemplate;

    internal CTextureTemplate m_texture2Template;
    internal bool m_skinUnderlay;

    internal GENDER m_gender;
    internal RACE_TYPE m_race_id;
    internal int m_tex1Colour;
    internal HW_CHARACTER_SLOT_IDS m_skin_slot_id;
    internal ShaderSpecification m_shaderSpecification;
    internal float m_alphaCutoff;
    internal MaterialAsset m_materialTemplate;

    internal CModelIDComponent(CMeshTemplate meshTemplate, CTextureTemplate textureTemplate, GENDER gender, bool skinUnderlay,
        RACE_TYPE race_id, int tex1_colour, CTextureTemplate texture2Template, HW_CHARACTER_SLOT_IDS skin_slot_id, ShaderSpecification shaderSpecification, float alphaCutoff, MaterialAsset materialTemplate)
    {
        m_meshTemplate = meshTemplate;
        m_materialTemplate = materialTemplate;
        m_gender = gender;
        m_race_id = race_id;
        m_skinUnderlay = skinUnderlay;
        m_textureTemplate = textureTemplate;
        m_tex1Colour = tex1_colour;
        m_texture2Template = texture2Template;
        m_skin_slot_id = skin_slot_id;
        m_shaderSpecification = shaderSpecification;
        m_alphaCutoff = alphaCutoff;

    }

    internal string getTextureName()
    {
        if (m_textureTemplate != null)
        {
            return m_textureTemplate.m_texture_template_name;
        }
        else
        {
            return string.Empty;
        }
    }

    internal string getTexture2Name()
    {
        if (m_texture2Template != null)
        {
            return m_texture2Template.m_texture_template_name;
        }
        else
        {
            return string.Empty;
        }
    }

    internal string getMeshName()
    {
        if (m_meshTemplate != null)
        {
            return m_meshTemplate.m_mesh_template_name;
        }
        else
        {
            return string.Empty;
        }

    }
}

public class CModelIDParticleComponent
{
    public int m_component_id;
    public CParticleFileConfig m_particleEffect;
    public float m_scale;
    public BONE_POSITION m_attachBone1;
    public Vector3 m_attachBone1Offset;
    public BONE_POSITION m_attachBone2;
    public Vector3 m_attachBone2Offset;
    public bool m_orientateToBones;
    public CInventory.EQUIP_SLOT m_slot;


    /// <summary>
    /// Expects at least twelve comma fields: component ID, particle ID, scale, first bone, its
    /// x/y/z offset, second bone, its x/y/z offset, orientation flag.
    /// </summary>
    internal CModelIDParticleComponent(CController controller, string detString, HW_CHARACTER_SLOT_IDS slot)
    {
        string[] detString2 = detString.Split(',');
        m_component_id = int.Parse(detString2[0]);
        int particleID = int.Parse(detString2[1]);
        // The particle ID is resolved through the controller's config manager, and the config
        // returned is stored.
        this.m_particleEffect = controller.m_ParticleFileConfigManager.getConfig(particleID);
        m_scale = float.Parse(detString2[2], CultureInfo.InvariantCulture);

        m_attachBone1 = (BONE_POSITION)int.Parse(detString2[3]);
        m_attachBone1Offset = new Vector3(float.Parse(detString2[4], CultureInfo.InvariantCulture), float.Parse(detString2[5], CultureInfo.InvariantCulture), float.Parse(detString2[6], CultureInfo.InvariantCulture));

        m_attachBone2 = (BONE_POSITION)int.Parse(detString2[7]);
        m_attachBone2Offset = new Vector3(float.Parse(detString2[8], CultureInfo.InvariantCulture), float.Parse(detString2[9], CultureInfo.InvariantCulture), float.Parse(detString2[10], CultureInfo.InvariantCulture));

        // Only the exact text "1" turns orientation on; any other value leaves it off.
        m_orientateToBones = detString2[11] == "1" ? true : false;
        // The slot is converted by numeric value from the character slot enum to the equip slot
        // enum.
        m_slot = (CInventory.EQUIP_SLOT)slot;
    }

}

internal class CModelIDTemplate
{
    internal int m_modelIDTemplate_id;

    internal List<CModelIDComponent> m_components = new List<CModelIDComponent>();
    internal List<CModelIDParticleComponent> m_particleComponents = new List<CModelIDParticleComponent>();
    internal bool m_npcOnly;
    internal bool m_keepHair;
    internal bool m_removeHead;
    internal bool m_removeBeard;

    internal CModelIDTemplate(int modelIDTemplate_id, bool npcOnly, bool keepHair, bool removeHead, bool removeBeard)
    {
        m_modelIDTemplate_id = modelIDTemplate_id;
        m_npcOnly = npcOnly;
        m_keepHair = keepHair;
        m_removeHead = removeHead;
        m_removeBeard = removeBeard;
    }

    /// <summary>
    /// Components are appended in call order, and no check is made for duplicates.
    /// </summary>
    internal void addComponent(CMeshTemplate meshTemplate, CTextureTemplate textureTemplate, GENDER gender, bool skinUnderlay,
        RACE_TYPE race_id, int tex1_colour, CTextureTemplate texture2Template, HW_CHARACTER_SLOT_IDS skin_slot_id, ShaderSpecification shaderSpecification, float alphaCutoff, MaterialAsset materialTemplate)
    {
        CModelIDComponent newComponent = new CModelIDComponent(meshTemplate, textureTemplate, gender, skinUnderlay, race_id, tex1_colour, texture2Template, skin_slot_id, shaderSpecification, alphaCutoff, materialTemplate);
        m_components.Add(newComponent);
    }

}

/// <summary>
/// This is where we store the data for a mobAppearance
/// </summary>
public class CMobAppearanceTemplate
{
    /// <summary>
    /// Every one of the 20 model-ID slots starts at -1 rather than 0.
    /// </summary>
    public CMobAppearanceTemplate(int mobAppearanceTemplate_id)
    {
        m_mobAppearanceTemplate_id = mobAppearanceTemplate_id;
        for (int i = 0; i < 20; i++)
        {
            m_ModelIDTemplate_Ids[i] = -1;
        }
    }

    public int m_mobAppearanceTemplate_id;
    //this is for drop shadow size on mobs
    public float m_baseHeight;
    public GENDER m_gender;
    /// <summary>
    /// The array size and the constructor's loop bound are both 20, so they must change together.
    /// </summary>
    public int[] m_ModelIDTemplate_Ids = new int[20];
    public float m_deathDropDuration = 1.0f;
}
