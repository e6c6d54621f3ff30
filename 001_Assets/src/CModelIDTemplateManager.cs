/*
 * Loads character appearance data from text assets into in-memory lists when constructed, then
 * answers lookups by id over those lists. The constructor runs the loaders in a fixed order.
 * Meshes and textures load first, then skins, colours and materials, so model id templates can
 * turn mesh, texture and material ids into objects that are already loaded; mob appearance
 * templates and the mob imposter table follow. Each loader reads one comma-separated file line by
 * line through a StringReader, and several formats embed counts that say how many following lines
 * belong to the current record. Lookups are linear scans that return the first match, or null or
 * white when nothing matches, and the player lists feed the next, previous and random pickers for
 * face, hair, skin colour and accessory choices.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

internal class CModelIDTemplateManager
{
    /// <summary>
    /// Maps keys of the form "mapId:mobId", such as "3:17", to a character server id. It is filled
    /// only by LoadMobImposterDict and read only by GetMobImposter.
    /// </summary>
    private readonly IDictionary<string, uint> mobImposterDict;
    internal CController m_Controller;

    /// <summary>
    /// The mesh and texture lists are filled first, because loadSkinTemplates and
    /// loadModelIDTemplates resolve their ids through getMeshTemplate and getTextureTemplate while
    /// they load.
    /// </summary>
    internal List<CMeshTemplate> m_MeshTemplates = new List<CMeshTemplate>();
    internal List<CTextureTemplate> m_TextureTemplates = new List<CTextureTemplate>();
    /// <summary>
    /// Holds every hair and beard colour, npc-only ones included. The PC list on the next line
    /// holds, in file order, only the entries whose npcOnly column was not "1".
    /// </summary>
    internal List<CColourTemplate> m_HairAndBeardColourTemplates = new List<CColourTemplate>();
    internal List<CColourTemplate> m_PCHairAndBeardColourTemplates = new List<CColourTemplate>();
    internal List<CColourTemplate> m_CreatureSkinColourTemplates = new List<CColourTemplate>();
    internal List<CColourTemplate> m_SkinColourTemplates = new List<CColourTemplate>();
    internal List<CColourTemplate> m_ComponentColourTemplates = new List<CColourTemplate>();
    internal List<CSkinTemplate> m_SkinTemplates = new List<CSkinTemplate>();
    /// <summary>
    /// Holds one list per equipment slot. The constructor creates all eight slot entries before
    /// loading, because loadModelIDTemplates adds through the indexer, and the indexer throws for a
    /// slot that has no entry.
    /// </summary>
    internal Dictionary<HW_CHARACTER_SLOT_IDS, List<CModelIDTemplate>> m_EquipmentModeIDTemplates = new Dictionary<HW_CHARACTER_SLOT_IDS, List<CModelIDTemplate>>();
    internal List<CModelIDTemplate> m_FaceModelIDTemplates = new List<CModelIDTemplate>();
    internal List<CModelIDTemplate> m_HairModelIDTemplates = new List<CModelIDTemplate>();
    internal List<CModelIDTemplate> m_FaceAccessoryModelIDTemplates = new List<CModelIDTemplate>();
    internal List<CModelIDTemplate> m_CreatureSkinModelIDTemplates = new List<CModelIDTemplate>();
    internal List<CMobAppearanceTemplate> m_MobAppearanceTemplates = new List<CMobAppearanceTemplate>();

    /// <summary>
    /// These PC lists are filtered subsets of their full counterparts, and they are what the next,
    /// previous and random pickers step through.
    /// </summary>
    internal List<CColourTemplate> m_PCSkinColourTemplates = new List<CColourTemplate>();
    internal List<CModelIDTemplate> m_PCFaceModelIDTemplates = new List<CModelIDTemplate>();
    internal List<CModelIDTemplate> m_PCHairModelIDTemplates = new List<CModelIDTemplate>();
    internal List<CModelIDTemplate> m_PCFaceAccessoryModelIDTemplates = new List<CModelIDTemplate>();

    /// <summary>
    /// Filled by loadMaterialTemplates and searched by materialID in getMaterialTemplate.
    /// </summary>
    internal List<MaterialAsset> materialTemplates = new List<MaterialAsset>();

    internal List<CRigNameHolder> m_rigFiles = new List<CRigNameHolder>();

    internal CModelIDTemplateManager(CController controller)
    {
        m_Controller = controller;

        //preparing for equipment lists
        m_EquipmentModeIDTemplates[HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_WEAPON] = new List<CModelIDTemplate>();
        m_EquipmentModeIDTemplates[HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HELMET] = new List<CModelIDTemplate>();
        m_EquipmentModeIDTemplates[HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_TORSO] = new List<CModelIDTemplate>();
        m_EquipmentModeIDTemplates[HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_LEGS] = new List<CModelIDTemplate>();
        m_EquipmentModeIDTemplates[HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FEET] = new List<CModelIDTemplate>();
        m_EquipmentModeIDTemplates[HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_OFFHAND] = new List<CModelIDTemplate>();
        m_EquipmentModeIDTemplates[HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HANDS] = new List<CModelIDTemplate>();
        m_EquipmentModeIDTemplates[HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_MISC] = new List<CModelIDTemplate>();

        // The order matters. Skins and model id templates look up textures and meshes, and model
        // id templates also look up materials, so those lists must already be filled. The loaders
        // only append, so calling one again adds duplicates that lookups never reach, because the
        // first match wins.
        loadMeshList();
        loadTextureList();
        loadSkinTemplates();
        loadColourTemplates();
        loadMaterialTemplates();
        loadModelIDTemplates();
        loadMobAppearanceTemplates();

        // The dictionary is created before LoadMobImposterDict runs, because that method adds into
        // it.
        mobImposterDict = new Dictionary<string, uint>();
        LoadMobImposterDict();
    }

    /// <summary>
    /// Each line must be "id,filename". Only the first two columns are read. There is no skip for
    /// blank lines, so every line must parse or the constructor throws.
    /// </summary>
    public void loadMeshList()
    {
        TextAsset meshTextAsset = ResourceLocator.LoadTextAssetImmediately("meshes_list.txt");

        using (var tr = new StringReader(meshTextAsset.text))
        {
            string nextLine;
            while ((nextLine = tr.ReadLine()) != null)
            {
                string[] splitLine = nextLine.Split(',');
                // For example, the line "12,sword_a" gives a CMeshTemplate with id 12 and filename
                // "sword_a".
                int mesh_id = int.Parse(splitLine[0]);
                string mesh_filename = splitLine[1];

                var meshtemplate = new CMeshTemplate(mesh_id, mesh_filename);
                m_MeshTemplates.Add(meshtemplate);
            }
        }
    }

    /// <summary>
    /// Uses the same "id,name" layout as the mesh list. The ids are later resolved by
    /// getTextureTemplate, which returns the first entry with a matching id.
    /// </summary>
    public void loadTextureList()
    {
        TextAsset textureTextAsset = ResourceLocator.LoadTextAssetImmediately("textures_list.txt");

        using (var tr = new StringReader(textureTextAsset.text))
        {
            string nextLine;
            while ((nextLine = tr.ReadLine()) != null)
            {
                string[] splitLine = nextLine.Split(',');
                var textureId = int.Parse(splitLine[0]);
                var name = splitLine[1];
                var texturetemplate = new CTextureTemplate(textureId, name);

                m_TextureTemplates.Add(texturetemplate);
            }
        }
    }

    /// <summary>
    /// Each record is a header line
    /// "slot,templateId,componentCount,restorePoseFlag,particleCount,backFlapFlag[,noCollider][,breastColliderGender]",
    /// followed by exactly componentCount component lines and then particleCount particle lines.
    /// The header loop and the inner loops share one reader, so the counts must match the lines
    /// that follow. The inner loops consume lines that the outer loop would otherwise read as
    /// headers.
    /// </summary>
    public void loadModelIDTemplates()
    {
        TextAsset modelTextAsset = ResourceLocator.LoadTextAssetImmediately("modelids_list.txt");
        using (var tr = new StringReader(modelTextAsset.text))
        {
            // Declared outside the try so the catch can report it. If a header fails before column
            // 1 parses, the variable still holds the previous record's id, which is why the log
            // message hedges.
            int modelIdsTemplateId = -1;
            string nextLine;
            while ((nextLine = tr.ReadLine()) != null)
            {
                // Empty lines between records are skipped. This check applies only to header
                // lines, not to component or particle lines.
                if (nextLine.Length <= 0)
                    continue;

                // Any exception inside a record is logged, and that record's template is not
                // added. This includes a parse failure, or running out of lines so that ReadLine
                // returns null. Reading then continues from wherever the reader stopped.
                try
                {
                    var splitLine = nextLine.Split(',');

                    var bodySlot = (HW_CHARACTER_SLOT_IDS)int.Parse(splitLine[0]);
                    modelIdsTemplateId = int.Parse(splitLine[1]);
                    int noOfComponentsToLoad = int.Parse(splitLine[2]);
                    // Flags compare the raw text with "1", so "0", an empty column or "true" all
                    // read as false.
                    bool doesntNeedRestorePose = splitLine[3] == "1";
                    int noOfParticles = int.Parse(splitLine[4]);
                    bool isBackFlap = splitLine[5] == "1";
                    // Columns 6 and 7 are optional. Shorter headers leave both collider flags
                    // false.
                    bool noCollider = false;
                    if (splitLine.Length > 6)
                        noCollider = int.Parse(splitLine[6]) == 1;
                    bool breastColliderGender = false;
                    if (splitLine.Length > 7)
                        breastColliderGender = int.Parse(splitLine[7]) == 1;

                    // Equipment slots and the head and skin slots use different component column
                    // layouts. Any other slot value still has its header consumed but builds no
                    // template. Its component and particle lines are not consumed here, so records
                    // for those slots must list none.
                    switch (bodySlot)
                    {
                        case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_WEAPON:
                        case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HELMET:
                        case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_TORSO:
                        case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_LEGS:
                        case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FEET:
                        case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_OFFHAND:
                        case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HANDS:
                        case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_MISC:
                            {
                                // Equipment component columns are: 0 mesh, 1 texture, 2 gender, 5
                                // genderless flag, 6 race, 7 tier, 8 second texture, 9 optional
                                // slot override, 10 shader spec, 11 damage multiplier and 12
                                // optional material. Columns 3 and 4 are not read.
                                var template = new CModelIDTemplate(modelIdsTemplateId, doesntNeedRestorePose, isBackFlap, noCollider, breastColliderGender);
                                for (int i = 0; i < noOfComponentsToLoad; i++)
                                {
                                    var componentLine = tr.ReadLine();
                                    var splitComponentLine = componentLine.Split(',');
                                    int mesh_id = int.Parse(splitComponentLine[0]);
                                    var meshTemplate = getMeshTemplate(mesh_id);
                                    // TryParse sets texture_id to 0 when column 1 is not a number,
                                    // so texture 0 is looked up. getTextureTemplate returns null
                                    // if no texture has that id.
                                    int texture_id = 0;
                                    int.TryParse(splitComponentLine[1], out texture_id);
                                    var textureTemplate = getTextureTemplate(texture_id);
                                    var gender = (GENDER)int.Parse(splitComponentLine[2]);
              
                                    bool genderLess = splitComponentLine[5] == "1";
                                    RACE_TYPE race = (RACE_TYPE)int.Parse(splitComponentLine[6]);
                                    int tier_level = int.Parse(splitComponentLine[7]);
                                    int texture_id_2 = int.Parse(splitComponentLine[8]);

                                    // A component can sit in a different slot from its record. A
                                    // numeric column 9 overrides the slot, while an empty or
                                    // non-numeric column keeps the header's slot.
                                    HW_CHARACTER_SLOT_IDS slot = bodySlot;
                                    int temp;
                                    if (int.TryParse(splitComponentLine[9], out temp))
                                        slot = (HW_CHARACTER_SLOT_IDS)temp;

                                    int shader_specification_id = int.Parse(splitComponentLine[10]);
                                    ShaderSpecification shaderSpec = m_Controller.m_shaderManager.getShaderSpec(shader_specification_id);
                                    // Invariant culture fixes the decimal separator as ".", so
                                    // "1.5" parses as 1.5 whatever the device's regional settings.
                                    float section_dmg_multi = float.Parse(splitComponentLine[11], CultureInfo.InvariantCulture);

                                    CTextureTemplate secondTexture = getTextureTemplate(texture_id_2);
                                    
                                    int materialTemplateID = -1;
                                    MaterialAsset materialTemplate = null;
                                    
                                    // The material column is optional. If it is present but not
                                    // numeric, TryParse leaves the id at 0 rather than -1, so
                                    // material 0 is looked up instead of being skipped. Only a
                                    // negative id makes getMaterialTemplate return null without
                                    // searching.
                                    if (splitComponentLine.Length >= 13)
                                    {
                                        int.TryParse(splitComponentLine[12], out materialTemplateID);
                                        materialTemplate = getMaterialTemplate(materialTemplateID);
                                    }

                                    template.addComponent(meshTemplate, textureTemplate, gender, genderLess, race, tier_level, secondTexture, slot, shaderSpec, section_dmg_multi, materialTemplate);
                                }

                                // Each particle line is passed whole to CModelIDParticleComponent
                                // together with the record's header slot, not any per-component
                                // slot override.
                                for (int i = 0; i < noOfParticles; i++)
                                {
                                    var particleLine = tr.ReadLine();
                                    var particle = new CModelIDParticleComponent(m_Controller, particleLine, bodySlot);
                                    template.m_particleComponents.Add(particle);
                                }
                                // Adds through the indexer, relying on the constructor having
                                // created a list for each of these eight slots.
                                m_EquipmentModeIDTemplates[bodySlot].Add(template);
                            }
                            break;
                        case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE:
                        case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HAIR:
                        case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE_ACCESSORY:
                        case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_CREATURESKIN:
                            {
                                // Face, hair, face accessory and creature skin components use a
                                // shorter layout: 0 mesh, 1 texture, 2 gender, 5 race, 6 second
                                // texture, 7 shader spec, 8 damage multiplier and 9 optional
                                // material. Columns 3 and 4 are not read. Unlike the equipment
                                // branch, the texture id here must parse.
                                var template = new CModelIDTemplate(modelIdsTemplateId, doesntNeedRestorePose, isBackFlap, noCollider, breastColliderGender);
                                for (int i = 0; i < noOfComponentsToLoad; i++)
                                {
                                    var componentLine = tr.ReadLine();
                                    var splitComponentLine = componentLine.Split(',');
                                    int mesh_id = int.Parse(splitComponentLine[0]);
                                    var meshTemplate = getMeshTemplate(mesh_id);
                                    int texture_id = int.Parse(splitComponentLine[1]);
                                    var textureTemplate = getTextureTemplate(texture_id);
                                    var gender = (GENDER)int.Parse(splitComponentLine[2]);
                                    RACE_TYPE race = (RACE_TYPE)int.Parse(splitComponentLine[5]);
                                    int texture_id_2 = int.Parse(splitComponentLine[6]);
                                    CTextureTemplate secondTexture = getTextureTemplate(texture_id_2);

                                    int shader_specification_id = int.Parse(splitComponentLine[7]);
                                    ShaderSpecification shaderSpec = m_Controller.m_shaderManager.getShaderSpec(shader_specification_id);
                                    float section_dmg_multi = float.Parse(splitComponentLine[8], CultureInfo.InvariantCulture);
                                    
                                    int materialTemplateID = -1;
                                    MaterialAsset materialTemplate = null;

                                    if (splitComponentLine.Length >= 10)
                                    {
                                        int.TryParse(splitComponentLine[9], out materialTemplateID);
                                        materialTemplate = getMaterialTemplate(materialTemplateID);
                                    }

                                    // These components are added with genderless false, tier -1
                                    // and slot NONE, because their layout carries none of those
                                    // columns.
                                    template.addComponent(meshTemplate, textureTemplate, gender, false, race, -1, secondTexture, HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_NONE, shaderSpec, section_dmg_multi, materialTemplate);
                                }
                                for (int i = 0; i < noOfParticles; i++)
                                {
                                    var particleLine = tr.ReadLine();
                                    var particle = new CModelIDParticleComponent(m_Controller, particleLine, bodySlot);
                                    template.m_particleComponents.Add(particle);
                                }
                                // Every template goes into its full list. Faces, hair and face
                                // accessories also go into their PC list unless m_npcOnly is set,
                                // and m_npcOnly is read only after all components have been added.
                                // Creature skins have no PC list.
                                switch (bodySlot)
                                {
                                    case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE:
                                        m_FaceModelIDTemplates.Add(template);
                                        if (!template.m_npcOnly)
                                            m_PCFaceModelIDTemplates.Add(template);
                                        break;
                                    case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HAIR:
                                        m_HairModelIDTemplates.Add(template);
                                        if (!template.m_npcOnly)
                                            m_PCHairModelIDTemplates.Add(template);
                                        break;
                                    case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE_ACCESSORY:
                                        m_FaceAccessoryModelIDTemplates.Add(template);
                                        if (!template.m_npcOnly)
                                            m_PCFaceAccessoryModelIDTemplates.Add(template);
                                        break;
                                    case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_CREATURESKIN:
                                        m_CreatureSkinModelIDTemplates.Add(template);
                                        break;
                                }
                            }
                            break;
                        default:
                            if (bodySlot != HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_NONE)
                            {
                            }
                            break;
                    }

                }
                catch
                {
                    CUtilities.logDebugError("Error in modelids_list.txt / Equipment form in access\nLooks like model id " + modelIdsTemplateId + ", but might be the one before or after!");
                }
            }
        }
    }

    /// <summary>
    /// Each line is "skinId,gender,race,bodyTex,faceTex,feetTex,handsTex". The four texture ids are
    /// resolved here through getTextureTemplate, so textures must already be loaded. An unknown
    /// texture id leaves a null texture in the skin template rather than raising an error.
    /// </summary>
    public void loadSkinTemplates()
    {
        TextAsset skinsTextAsset = ResourceLocator.LoadTextAssetImmediately("skins_list.txt");
        using (var tr = new StringReader(skinsTextAsset.text))
        {
            string nextLine;
            while ((nextLine = tr.ReadLine()) != null)
            {

                var splitLine = nextLine.Split(',');

                int skin_id = int.Parse(splitLine[0]);
                int gender_id = int.Parse(splitLine[1]);
                RACE_TYPE race_id = (RACE_TYPE)int.Parse(splitLine[2]);
                // texture_id is reused for all four lookups, and each parse overwrites it before
                // the next getTextureTemplate call.
                int texture_id = int.Parse(splitLine[3]);
                var bodyTemplate = getTextureTemplate(texture_id);
                texture_id = int.Parse(splitLine[4]);
                var face = getTextureTemplate(texture_id);
                texture_id = int.Parse(splitLine[5]);
                var feet = getTextureTemplate(texture_id);
                texture_id = int.Parse(splitLine[6]);
                var hands = getTextureTemplate(texture_id);

                var SkinTemplate = new CSkinTemplate(skin_id, (GENDER)gender_id, race_id, bodyTemplate, face, feet, hands);

                m_SkinTemplates.Add(SkinTemplate);
                
            }
        }
    }

    /// <summary>
    /// The file is a sequence of four counted sections, each starting with a line that holds its
    /// entry count: hair and beard, creature skin, skin, then outfit colours. The outer loop reads
    /// the first count itself, so the four sections may repeat any number of times and each repeat
    /// appends. For example, "1", one hair line, "0", "2", two skin lines, "0" loads one hair
    /// colour and two skin colours.
    /// </summary>
    public void loadColourTemplates()
    {
        TextAsset coloursTextAsset = ResourceLocator.LoadTextAssetImmediately("colours_list.txt");
        
        using (var tr = new StringReader(coloursTextAsset.text))
        {
            string nextLine;
            while ((nextLine = tr.ReadLine()) != null)
            {
                // Load Hair and Beard colours
                int noOfLines = int.Parse(nextLine);
                for (int i = 0; i < noOfLines; ++i)
                {
                    // Hair and beard lines are "id,r,g,b,npcOnly", and the flag is true only for
                    // the text "1".
                    nextLine = tr.ReadLine();
                    var splitLine = nextLine.Split(',');
                    int colour_id = int.Parse(splitLine[0]);
                    int r = int.Parse(splitLine[1]);
                    int g = int.Parse(splitLine[2]);
                    int b = int.Parse(splitLine[3]);
                    bool npcOnly = splitLine[4] == "1";

                    // As with skin colours, the npcOnly flag is stored on the template, where
                    // getHairColourIsValidForPlayer reads it, and also decides membership of the
                    // PC list.
                    var colourtemplate = new CColourTemplate(colour_id, r, g, b, npcOnly);

                    m_HairAndBeardColourTemplates.Add(colourtemplate);
                    if (!npcOnly)
                        m_PCHairAndBeardColourTemplates.Add(colourtemplate);
                }

                // Load Creature Skin colours
                noOfLines = int.Parse(tr.ReadLine()); 
                // Creature skin lines carry only "id,r,g,b". Any extra columns are ignored, and no
                // PC list is built for them.
                for (int i = 0; i < noOfLines; ++i)
                {
                    nextLine = tr.ReadLine();
                    var splitLine = nextLine.Split(',');
                    int colour_id = int.Parse(splitLine[0]);
                    int r = int.Parse(splitLine[1]);
                    int g = int.Parse(splitLine[2]);
                    int b = int.Parse(splitLine[3]);

                    var colourtemplate = new CColourTemplate(colour_id, r, g, b);
                    m_CreatureSkinColourTemplates.Add(colourtemplate);
                }

                // Load Skin Colours
                noOfLines = int.Parse(tr.ReadLine());
                // Skin colour lines include the npcOnly column like hair lines, and they are split
                // the same way between the full list and the PC list.
                for (int i = 0; i < noOfLines; ++i)
                {

                    nextLine = tr.ReadLine();
                    var splitLine = nextLine.Split(',');
                    int colour_id = int.Parse(splitLine[0]);
                    int r = int.Parse(splitLine[1]);
                    int g = int.Parse(splitLine[2]);
                    int b = int.Parse(splitLine[3]);
                    bool npcOnly = splitLine[4] == "1";

                    var colourtemplate = new CColourTemplate(colour_id, r, g, b, npcOnly);

                    m_SkinColourTemplates.Add(colourtemplate);
                    if (!npcOnly)
                        m_PCSkinColourTemplates.Add(colourtemplate);
                }

                // Load Outfit Colours
                noOfLines = int.Parse(tr.ReadLine()); 
                // Outfit lines are "id,r,g,b" and are the colours that getComponentColour returns.
                for (int i = 0; i < noOfLines; ++i)
                {
                    nextLine = tr.ReadLine();
                    var splitLine = nextLine.Split(',');
                    int colour_id = int.Parse(splitLine[0]);
                    int r = int.Parse(splitLine[1]);
                    int g = int.Parse(splitLine[2]);
                    int b = int.Parse(splitLine[3]);

                    var colourtemplate = new CColourTemplate(colour_id, r, g, b);

                    m_ComponentColourTemplates.Add(colourtemplate);
                }
            }

        }
    }

    /// <summary>
    /// Each material is a header "id,shaderName,propertyCount" followed by propertyCount property
    /// lines, whose first column is the property type. The shader is resolved by name through the
    /// shader manager at load time. A property type that the switch does not handle still consumes
    /// its line but adds nothing.
    /// </summary>
    public void loadMaterialTemplates()
    {
        TextAsset materialTextAsset = ResourceLocator.LoadTextAssetImmediately("unityMaterials.txt");
        using (var tr = new StringReader(materialTextAsset.text))
        {
            string nextLine;
            while ((nextLine = tr.ReadLine()) != null)
            {
                var splitLine = nextLine.Split(',');

                var materialasset = new MaterialAsset();
                materialasset.materialID = int.Parse(splitLine[0]);
                materialasset.shaderSpecification = m_Controller.m_shaderManager.FindShader(splitLine[1]);

                // The count in column 2 tells how many following lines belong to this material.
                // Those lines are consumed here, so the outer loop next sees the following
                // material's header.
                var noOfLines = int.Parse(splitLine[2]);
                var listOfProperties = new List<MaterialAsset.Property>();
                for (int i = 0; i < noOfLines; ++i)
                {
                    nextLine = tr.ReadLine();
                    var splitPropertyLine = nextLine.Split(',');
                    var propType = (MaterialAsset.PropertyType)int.Parse(splitPropertyLine[0]);

                    switch (propType)
                    {
                        case MaterialAsset.PropertyType.texture:
                            var texProperty = new MaterialAsset.Property(splitPropertyLine[1], splitPropertyLine[2]); //param1 = external texture name
                            listOfProperties.Add(texProperty);
                            break;
                        case MaterialAsset.PropertyType.skin:
                            var skinProperty = new MaterialAsset.Property(splitPropertyLine[1]); 
                            listOfProperties.Add(skinProperty);
                            break;
                        case MaterialAsset.PropertyType.colour:
                            bool firstCol = false;
                            bool secondCol = false;
                            bool thirdCol = false;
                            Color internalColor = Color.white;
                            // A colour value of "-1", "-2" or "-3" sets the first, second or third
                            // flag and leaves the colour white. Any other value is read as four
                            // integers r,g,b,a from columns 2 to 5.
                            if(splitPropertyLine[2] == "-1")
                            {
                                firstCol = true;
                            }
                            else if (splitPropertyLine[2] == "-2")
                            {
                                secondCol = true;
                            }
                            else if (splitPropertyLine[2] == "-3")
                            {
                                thirdCol = true;
                            }
                            else
                            {
                                internalColor.r = int.Parse(splitPropertyLine[2]);
                                internalColor.g = int.Parse(splitPropertyLine[3]);
                                internalColor.b = int.Parse(splitPropertyLine[4]);
                                internalColor.a = int.Parse(splitPropertyLine[5]);
                            }
                            var colorProperty = new MaterialAsset.Property(splitPropertyLine[1], internalColor, firstCol, secondCol, thirdCol); 
                            listOfProperties.Add(colorProperty);
                            break;
                        case MaterialAsset.PropertyType.value:
                            // A "_CutOff" value goes into alphaCutoff on the asset instead of the
                            // property list, so it never appears among the properties.
                            if (splitPropertyLine[1] == "_CutOff")
                                materialasset.alphaCutoff = float.Parse(splitPropertyLine[2], CultureInfo.InvariantCulture);
                            else
                            {
                                var floatProperty = new MaterialAsset.Property(splitPropertyLine[1], float.Parse(splitPropertyLine[2], CultureInfo.InvariantCulture));
                                listOfProperties.Add(floatProperty);
                            }
                            break;
                    }
                }
                // The properties are copied into an array only after all of this material's lines
                // have been read.
                materialasset.properties = listOfProperties.ToArray();

                materialTemplates.Add(materialasset);
            }

        }
    }

    /// <summary>
    /// Each line is an id, then twenty model id template ids in columns 1 to 20, the base height in
    /// column 21, and an optional death drop duration in column 22. Every line needs at least 22
    /// columns.
    /// </summary>
    public void loadMobAppearanceTemplates()
    {
        TextAsset templateTextAsset = ResourceLocator.LoadTextAssetImmediately("template_list.txt");
        using (var tr = new StringReader(templateTextAsset.text))
        {
            string nextLine;
            while ((nextLine = tr.ReadLine()) != null)
            {

                var splitLine = nextLine.Split(',');
                int templateID = int.Parse(splitLine[0]);
                CMobAppearanceTemplate template = new CMobAppearanceTemplate(templateID);
                for (int i = 0; i < 20; ++i)
                {
                    // Column i+1 fills index i, so column 1 lands at index 0 and column 20 at
                    // index 19.
                    template.m_ModelIDTemplate_Ids[i] = int.Parse(splitLine[(i + 1)]);
                }

                template.m_baseHeight = float.Parse(splitLine[21], CultureInfo.InvariantCulture);

                // Without column 22, the death drop duration keeps whatever value the
                // CMobAppearanceTemplate constructor set.
                if(splitLine.Length > 22)
                {
                    template.m_deathDropDuration = float.Parse(splitLine[22], CultureInfo.InvariantCulture);
                }

                m_MobAppearanceTemplates.Add(template);
            }
        }
    }

    /// <summary>
    /// Lines are "mapId,mobId,characterServerId". Map and mob ids parse as bytes, so each must be 0
    /// to 255. The key is built from the parsed values, so "03,17" and "3,17" both give "3:17".
    /// Dictionary.Add throws on a repeated key, and the exception propagates out of the
    /// constructor.
    /// </summary>
    private void LoadMobImposterDict()
    {
        var mobImposterText = ResourceLocator.LoadTextAssetImmediately("mob_imposters.txt").text;

        using (var tr = new StringReader(mobImposterText))
        {
            string readLine;
            while ((readLine = tr.ReadLine()) != null)
            {
                string[] splitLine = readLine.Split(',');
                byte mapId = byte.Parse(splitLine[0]);
                byte mobId = byte.Parse(splitLine[1]);
                string key = string.Format("{0}:{1}",mapId,mobId);
                uint characterServerId = uint.Parse(splitLine[2]);

                mobImposterDict.Add(key, characterServerId);
            }
        }
    }

    /// <summary>
    /// Scans linearly and returns the first rig whose m_rigTemplateID matches, or null if none
    /// does.
    /// </summary>
    public CRigNameHolder getRigForID(int rigid)
    {
        for (int i = 0; i < m_rigFiles.Count; ++i)
        {
            if (m_rigFiles[i].m_rigTemplateID == rigid)
            {
                return m_rigFiles[i];
            }
        }
        return null;
    }

    /// <summary>
    /// The first texture with a matching id wins, so duplicate ids in textures_list.txt hide the
    /// later entries. Returns null when the id is absent.
    /// </summary>
    public CTextureTemplate getTextureTemplate(int textureTemplateID)
    {
        for (int i = 0; i < m_TextureTemplates.Count; ++i)
        {
            if (textureTemplateID == m_TextureTemplates[i].m_texture_template_id)
            {
                return m_TextureTemplates[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Negative ids, such as the -1 default used in loadModelIDTemplates, return null without
    /// scanning.
    /// </summary>
    public MaterialAsset getMaterialTemplate(int templateID)
    {
        if (templateID < 0)
            return null;
        for (int i = 0; i < materialTemplates.Count; ++i)
        {
            if (templateID == materialTemplates[i].materialID)
            {
                return materialTemplates[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Uses the same first-match scan as getTextureTemplate, over the mesh list, and returns null
    /// when the id is absent.
    /// </summary>
    public CMeshTemplate getMeshTemplate(int meshTemplateID)
    {
        for (int i = 0; i < m_MeshTemplates.Count; ++i)
        {
            if (meshTemplateID == m_MeshTemplates[i].m_mesh_template_id)
            {
                return m_MeshTemplates[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Both id and gender must match. Race must match too, unless the race passed in casts to 0, in
    /// which case the first skin with that id and gender is returned whatever its race. For
    /// example, with entries (5, male, race 2) then (5, male, race 3), asking for race 3 returns
    /// the second entry, while race 0 returns the first.
    /// </summary>
    public CSkinTemplate GetSkinTemplate(int skinID, GENDER gender, RACE_TYPE race)
    {
        for (int i = 0; i < m_SkinTemplates.Count; i++)
        {
            if (m_SkinTemplates[i].m_skin_id == skinID && m_SkinTemplates[i].m_gender_id == gender)
            {
                if (m_SkinTemplates[i].m_race_id == race || (int)race == 0)
                    return m_SkinTemplates[i];
            }
        }

        return null;
    }

    /// <summary>
    /// The face, hair, accessory and creature skin lookups share this shape. A negative id returns
    /// null at once; otherwise the full list, npc-only entries included, is scanned for the first
    /// match.
    /// </summary>
    public CModelIDTemplate getFaceTemplate(int faceID)
    {
        if (faceID < 0)
            return null;
        for (int i = 0; i < m_FaceModelIDTemplates.Count; ++i)
        {
            if (m_FaceModelIDTemplates[i].m_modelIDTemplate_id == faceID)
            {
                return m_FaceModelIDTemplates[i];
            }
        }
        return null;
    }

    /// <summary>
    /// TryGetValue leaves modeIDTemplate null for any slot outside the eight created in the
    /// constructor, so those slots return null instead of throwing.
    /// </summary>
    public CModelIDTemplate getEquipmentTemplate(HW_CHARACTER_SLOT_IDS slotID, int equipmentID)
    {
        if (equipmentID < 0)
            return null;

        List<CModelIDTemplate> modeIDTemplate;
        m_EquipmentModeIDTemplates.TryGetValue(slotID, out modeIDTemplate);
        if (modeIDTemplate != null)
        {
            for (int i = 0; i < modeIDTemplate.Count; ++i)
            {
                if (modeIDTemplate[i].m_modelIDTemplate_id == equipmentID)
                {
                    return modeIDTemplate[i];
                }
            }
        }
        return null;
    }

    public CModelIDTemplate getHairTemplate(int hairID)
    {
        if (hairID < 0)
            return null;
        for (int i = 0; i < m_HairModelIDTemplates.Count; ++i)
        {
            if (m_HairModelIDTemplates[i].m_modelIDTemplate_id == hairID)
            {
                return m_HairModelIDTemplates[i];
            }
        }
        return null;
    }

    public CModelIDTemplate getFaceAccessoryTemplate(int faceAccessoryID)
    {
        if (faceAccessoryID < 0)
            return null;
        for (int i = 0; i < m_FaceAccessoryModelIDTemplates.Count; ++i)
        {
            if (m_FaceAccessoryModelIDTemplates[i].m_modelIDTemplate_id == faceAccessoryID)
            {
                return m_FaceAccessoryModelIDTemplates[i];
            }
        }
        return null;
    }

    public CModelIDTemplate getCreatureSkinTemplate(int creatureSkinID)
    {
        if (creatureSkinID < 0)
            return null;
        for (int i = 0; i < m_CreatureSkinModelIDTemplates.Count; ++i)
        {
            if (m_CreatureSkinModelIDTemplates[i].m_modelIDTemplate_id == creatureSkinID)
            {
                return m_CreatureSkinModelIDTemplates[i];
            }
        }
        return null;
    }

    /// <summary>
    /// The colour lookups return Color.white when no template has the id, so a missing id shows as
    /// white instead of failing.
    /// </summary>
    public Color getCreatureSkinColour(int creatureSkinColourID)
    {
        for (int i = 0; i < m_CreatureSkinColourTemplates.Count; ++i)
        {
            if (m_CreatureSkinColourTemplates[i].m_colour_id == creatureSkinColourID)
            {
                return m_CreatureSkinColourTemplates[i].m_colour;
            }
        }
        return Color.white;
    }

    /// <summary>
    /// Face accessory colours come from the hair and beard palette; there is no separate accessory
    /// colour list.
    /// </summary>
    public Color getFaceAccessoryColor(int faceAccessoryColourID)
    {
        for (int i = 0; i < m_HairAndBeardColourTemplates.Count; ++i)
        {
            if (m_HairAndBeardColourTemplates[i].m_colour_id == faceAccessoryColourID)
            {
                return m_HairAndBeardColourTemplates[i].m_colour;
            }
        }
        return Color.white;
    }

    public Color getSkinColour(int skinColourID)
    {
        for (int i = 0; i < m_SkinColourTemplates.Count; ++i)
        {
            if (m_SkinColourTemplates[i].m_colour_id == skinColourID)
            {
                return m_SkinColourTemplates[i].m_colour;
            }
        }
        return Color.white;
    }

    public Color getComponentColour(int componentColourID)
    {
        for (int i = 0; i < m_ComponentColourTemplates.Count; ++i)
        {
            if (m_ComponentColourTemplates[i].m_colour_id == componentColourID)
            {
                return m_ComponentColourTemplates[i].m_colour;
            }
        }
        return Color.white;
    }

    /// <summary>
    /// Returns null when no skin matches the id, gender and race. Otherwise the skin template
    /// chooses the texture name for the slot.
    /// </summary>
    public string getSkinTexture(HW_CHARACTER_SLOT_IDS slotID, int skinID, GENDER gender, RACE_TYPE race)
    {
        CSkinTemplate skinTemplate = GetSkinTemplate(skinID, gender, race);
        if (skinTemplate != null)
        {
            return skinTemplate.getSkinTextureName(slotID);
        }
        return null;
    }

    /// <summary>
    /// Steps forward through the player list. It finds the current id's index and returns the id
    /// after it, wrapping past the end to index 0. An id not in the list leaves pos at 0, so the
    /// result is the second entry, or the first if the list has only one. The list must not be
    /// empty, or the final indexing throws.
    /// </summary>
    public int getNextValidFace(int faceID)
    {
        int pos = 0;
        for (int i = 0; i < m_PCFaceModelIDTemplates.Count; ++i)
        {
            if (m_PCFaceModelIDTemplates[i].m_modelIDTemplate_id == faceID)
            {
                pos = i;
                break;
            }
        }
        pos++;
        if (pos >= m_PCFaceModelIDTemplates.Count)
            pos = 0;
        return m_PCFaceModelIDTemplates[pos].m_modelIDTemplate_id;
    }

    /// <summary>
    /// Mirrors getNextValidFace: it steps back one place and wraps from index 0 to the last entry.
    /// An unknown id also starts at 0, so it returns the last entry. For example, with ids [4,7,9],
    /// an unknown id gives 9 and 7 gives 4.
    /// </summary>
    public int getPrevValidFace(int faceID)
    {
        int pos = 0;
        for (int i = 0; i < m_PCFaceModelIDTemplates.Count; ++i)
        {
            if (m_PCFaceModelIDTemplates[i].m_modelIDTemplate_id == faceID)
            {
                pos = i;
                break;
            }
        }
        pos--;
        if (pos < 0)
            pos = m_PCFaceModelIDTemplates.Count - 1;
        return m_PCFaceModelIDTemplates[pos].m_modelIDTemplate_id;
    }

    /// <summary>
    /// Uses the same next and previous wrap-around scheme over the player skin colours, compared by
    /// colour id. For example, with ids [1,2,3], next of 3 wraps to 1 and previous of 1 wraps to 3.
    /// </summary>
    public int getNextValidSkinColour(int skinColourid)
    {
        int pos = 0;
        for (int i = 0; i < m_PCSkinColourTemplates.Count; ++i)
        {
            if (m_PCSkinColourTemplates[i].m_colour_id == skinColourid)
            {
                pos = i;
                break;
            }
        }
        pos++;
        if (pos >= m_PCSkinColourTemplates.Count)
            pos = 0;
        return m_PCSkinColourTemplates[pos].m_colour_id;
    }

    public int getPrevValidSkinColour(int skinColourid)
    {
        int pos = 0;
        for (int i = 0; i < m_PCSkinColourTemplates.Count; ++i)
        {
            if (m_PCSkinColourTemplates[i].m_colour_id == skinColourid)
            {
                pos = i;
                break;
            }
        }
        pos--;
        if (pos < 0)
            pos = m_PCSkinColourTemplates.Count - 1;
        return m_PCSkinColourTemplates[pos].m_colour_id;
    }

    /// <summary>
    /// The next and previous hair pickers follow the same scheme over the player hair list.
    /// </summary>
    public int getNextValidHair(int hairid)
    {
        int pos = 0;
        for (int i = 0; i < m_PCHairModelIDTemplates.Count; ++i)
        {
            if (m_PCHairModelIDTemplates[i].m_modelIDTemplate_id == hairid)
            {
                pos = i;
                break;
            }
        }
        pos++;
        if (pos >= m_PCHairModelIDTemplates.Count)
            pos = 0;
        return m_PCHairModelIDTemplates[pos].m_modelIDTemplate_id;
    }

    public int getPrevValidHair(int hairid)
    {
        int pos = 0;
        for (int i = 0; i < m_PCHairModelIDTemplates.Count; ++i)
        {
            if (m_PCHairModelIDTemplates[i].m_modelIDTemplate_id == hairid)
            {
                pos = i;
                break;
            }
        }
        pos--;
        if (pos < 0)
            pos = m_PCHairModelIDTemplates.Count - 1;
        return m_PCHairModelIDTemplates[pos].m_modelIDTemplate_id;
    }

    /// <summary>
    /// The hair colour and accessory colour pickers both walk the same player hair and beard colour
    /// list, so they step through identical values.
    /// </summary>
    public int getNextValidHairColour(int haircolourid)
    {
        int pos = 0;
        for (int i = 0; i < m_PCHairAndBeardColourTemplates.Count; ++i)
        {
            if (m_PCHairAndBeardColourTemplates[i].m_colour_id == haircolourid)
            {
                pos = i;
                break;
            }
        }
        pos++;
        if (pos >= m_PCHairAndBeardColourTemplates.Count)
            pos = 0;
        return m_PCHairAndBeardColourTemplates[pos].m_colour_id;
    }

    public int getPrevValidHairColour(int haircolourid)
    {
        int pos = 0;
        for (int i = 0; i < m_PCHairAndBeardColourTemplates.Count; ++i)
        {
            if (m_PCHairAndBeardColourTemplates[i].m_colour_id == haircolourid)
            {
                pos = i;
                break;
            }
        }
        pos--;
        if (pos < 0)
            pos = m_PCHairAndBeardColourTemplates.Count - 1;
        return m_PCHairAndBeardColourTemplates[pos].m_colour_id;
    }

    /// <summary>
    /// The previous and next accessory pickers follow the same wrap-around scheme over the player
    /// face accessory list.
    /// </summary>
    public int getPrevValidAccessory(int accessoryid)
    {
        int pos = 0;
        for (int i = 0; i < m_PCFaceAccessoryModelIDTemplates.Count; ++i)
        {
            if (m_PCFaceAccessoryModelIDTemplates[i].m_modelIDTemplate_id == accessoryid)
            {
                pos = i;
                break;
            }
        }
        pos--;
        if (pos < 0)
            pos = m_PCFaceAccessoryModelIDTemplates.Count - 1;
        return m_PCFaceAccessoryModelIDTemplates[pos].m_modelIDTemplate_id;
    }

    public int getNextValidAccessory(int accessoryid)
    {
        int pos = 0;
        for (int i = 0; i < m_PCFaceAccessoryModelIDTemplates.Count; ++i)
        {
            if (m_PCFaceAccessoryModelIDTemplates[i].m_modelIDTemplate_id == accessoryid)
            {
                pos = i;
                break;
            }
        }
        pos++;
        if (pos >= m_PCFaceAccessoryModelIDTemplates.Count)
            pos = 0;
        return m_PCFaceAccessoryModelIDTemplates[pos].m_modelIDTemplate_id;
    }

    public int getPrevValidAccessoryColour(int accessoryColourid)
    {
        int pos = 0;
        for (int i = 0; i < m_PCHairAndBeardColourTemplates.Count; ++i)
        {
            if (m_PCHairAndBeardColourTemplates[i].m_colour_id == accessoryColourid)
            {
                pos = i;
                break;
            }
        }
        pos--;
        if (pos < 0)
            pos = m_PCHairAndBeardColourTemplates.Count - 1;
        return m_PCHairAndBeardColourTemplates[pos].m_colour_id;
    }

    public int getNextValidAccessoryColour(int accessoryColourid)
    {
        int pos = 0;
        for (int i = 0; i < m_PCHairAndBeardColourTemplates.Count; ++i)
        {
            if (m_PCHairAndBeardColourTemplates[i].m_colour_id == accessoryColourid)
            {
                pos = i;
                break;
            }
        }
        pos++;
        if (pos >= m_PCHairAndBeardColourTemplates.Count)
            pos = 0;
        return m_PCHairAndBeardColourTemplates[pos].m_colour_id;
    }

    /// <summary>
    /// The random pickers draw an index from CommonValues.m_rand, bounded by the player list's
    /// count, so they choose only from entries in the player list.
    /// </summary>
    public int getRandomFace()
    {
        int pos = CommonValues.m_rand.Next(m_PCFaceModelIDTemplates.Count);
        return m_PCFaceModelIDTemplates[pos].m_modelIDTemplate_id;
    }

    public int getRandomSkinColour()
    {
        int pos = CommonValues.m_rand.Next(m_PCSkinColourTemplates.Count);
        return m_PCSkinColourTemplates[pos].m_colour_id;
    }

    public int getRandomHair()
    {
        int pos = CommonValues.m_rand.Next(m_PCHairModelIDTemplates.Count);
        return m_PCHairModelIDTemplates[pos].m_modelIDTemplate_id;
    }

    public int getRandomHairColour()
    {
        int pos = CommonValues.m_rand.Next(m_PCHairAndBeardColourTemplates.Count);
        return m_PCHairAndBeardColourTemplates[pos].m_colour_id;
    }

    public int getRandomAccessory()
    {
        int pos = CommonValues.m_rand.Next(m_PCFaceAccessoryModelIDTemplates.Count);
        return m_PCFaceAccessoryModelIDTemplates[pos].m_modelIDTemplate_id;
    }

    /// <summary>
    /// The validity checks scan the full list, not the player list, and return the negation of the
    /// first match's m_npcOnly flag. An id found nowhere also counts as invalid and returns false.
    /// </summary>
    public bool getFaceIsValidForPlayer(int modelID)
    {
        bool valid = false;
        for (int i = 0; i < m_FaceModelIDTemplates.Count; ++i)
        {
            if (m_FaceModelIDTemplates[i].m_modelIDTemplate_id == modelID)
            {
                return !m_FaceModelIDTemplates[i].m_npcOnly;
            }
        }
        return valid;
    }

    /// <summary>
    /// Applies the same rule to skin colours by colour id: unknown or npc-only ids give false.
    /// </summary>
    public bool getSkinColourIsValidForPlayer(int modelID)
    {
        bool valid = false;
        for (int i = 0; i < m_SkinColourTemplates.Count; ++i)
        {
            if (m_SkinColourTemplates[i].m_colour_id == modelID)
            {
                return !m_SkinColourTemplates[i].m_npcOnly;
            }
        }
        return valid;
    }

    public bool getHairIsValidForPlayer(int modelID)
    {
        bool valid = false;
        for (int i = 0; i < m_HairModelIDTemplates.Count; ++i)
        {
            if (m_HairModelIDTemplates[i].m_modelIDTemplate_id == modelID)
            {
                return !m_HairModelIDTemplates[i].m_npcOnly;
            }
        }
        return valid;
    }

    public bool getHairColourIsValidForPlayer(int modelID)
    {
        bool valid = false;
        for (int i = 0; i < m_HairAndBeardColourTemplates.Count; ++i)
        {
            if (m_HairAndBeardColourTemplates[i].m_colour_id == modelID)
            {
                return !m_HairAndBeardColourTemplates[i].m_npcOnly;
            }
        }
        return valid;
    }

    public bool getAccessoryIsValidForPlayer(int modelID)
    {
        bool valid = false;
        for (int i = 0; i < m_FaceAccessoryModelIDTemplates.Count; ++i)
        {
            if (m_FaceAccessoryModelIDTemplates[i].m_modelIDTemplate_id == modelID)
            {
                return !m_FaceAccessoryModelIDTemplates[i].m_npcOnly;
            }
        }
        return valid;
    }

    /// <summary>
    /// Scans for the first template whose mob appearance id matches, and returns null when none
    /// does.
    /// </summary>
    public CMobAppearanceTemplate getMobAppearanceTemplate(int templateID)
    {
        for (int i = 0; i < m_MobAppearanceTemplates.Count; ++i)
        {
            if (m_MobAppearanceTemplates[i].m_mobAppearanceTemplate_id == templateID)
            {
                return m_MobAppearanceTemplates[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the imposter server id mapped to the key, or the characterServerId passed in,
    /// unchanged, when the key is absent. The key must use the "mapId:mobId" form built in
    /// LoadMobImposterDict, such as "3:17".
    /// </summary>
    public uint GetMobImposter(string key, uint characterServerId)
    {
        if (!mobImposterDict.ContainsKey(key))
        {
            return characterServerId;
        }

        return mobImposterDict[key];
    }
}
