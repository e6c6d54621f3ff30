/*
 * Builds a character rig resource from a text description. The first line gives a base rig ID,
 * which the animation manager resolves. Each later "number=id,id,..." line registers one animation
 * ID per set index in a CRigAnimationHolder. If low-end animations are requested, a low-end
 * variant file is tried first. Otherwise, for a defined class, a class-specific file named
 * filename + suffix can override entries through UpdateAnimation. After loading, the names of the
 * rig object's transforms are cached as bone names, and the holder answers animation queries for
 * callers.
 */
using System;
using System.IO;
using UnityEngine;


class CCharacterRig : CBaseResource
{
    private int m_characterRigID;
    private CRigAnimationHolder m_animations;

    private CResourceManager m_resourceManager;
    private CAnimationManager m_animationManager;

    private GameObject m_rigObject;

    /// <summary>
    /// Filled from every Transform under the rig object, inactive ones included, in the order
    /// GetComponentsInChildren returns them. It is not assigned when the holder has no rig object.
    /// </summary>
    public string[] m_rigBoneNames;

    private int m_num_joints;
    private Matrix4x4 m_invMatrices;

    /// <summary>
    /// Set from the first line of the base or low-end rig file. The class file's first line is
    /// skipped and never replaces it.
    /// </summary>
    public CRigFileIDStorage m_baseRigInfo;

    /// <summary>
    /// Fields are cleared first so that the reader builds a fresh animation holder, since it only
    /// creates one when m_animations is null.
    /// </summary>
    internal CCharacterRig(CResourceManager resourceManager, CAnimationManager animationManager, bool useLowEndAnimations, string filename, int characterRigID, CLASS_TYPE classType, string suffix)
    {
        NilAllPointers();
        SetUp(resourceManager, animationManager, useLowEndAnimations, filename, characterRigID, classType, suffix);
    }

    internal CRigAnimationHolder Animations
    {
        get
        {
            return m_animations;
        }
    }

    /// <summary>
    /// Resets the manager and holder references and the joint count. m_rigObject, m_rigBoneNames
    /// and m_baseRigInfo keep their values.
    /// </summary>
    private void NilAllPointers()
    {
        m_animations = null;
        m_resourceManager = null;
        m_animationManager = null;

        m_num_joints = 0;
    }
    /// <summary>
    /// The managers must be stored before reading. ReadCharacterRigFromFile passes both of them to
    /// the new animation holder and uses m_animationManager for the base rig lookup.
    /// </summary>
    private void SetUp(CResourceManager resourceManager, CAnimationManager animationManager, bool useLowEndAnimations, string filename, int characterRigID, CLASS_TYPE classType, string suffix)
    {
        m_ResourceType = RESOURCE_TYPE.RIG_RESOURCE;

        m_resourceManager = resourceManager;
        m_animationManager = animationManager;

        m_characterRigID = characterRigID;

        {
            ReadCharacterRigFromFile(useLowEndAnimations, filename, classType, suffix);
        }
    }
    /// <summary>
    /// Only drops the references held here. This call does not destroy the holder or the rig
    /// object.
    /// </summary>
    internal void Dispose()
    {
        NilAllPointers();
    }

    /// <summary>
    /// Steps run in this order: the base or low-end file registers animations with AddAnimation,
    /// then the class file overrides them on the same holder with UpdateAnimation, and only then is
    /// the rig object read from the holder for bone names.
    /// </summary>
    private void ReadCharacterRigFromFile(bool useLowEndAnimations, string filename, CLASS_TYPE classType, string suffix)
    {
        if (m_animations == null)
        {
            m_animations = new CRigAnimationHolder(m_resourceManager, m_animationManager);
        }


        TextAsset charFile = null;

        // Low-end files get an "le_" prefix unless the name already starts with "le". For example,
        // "orc" loads "le_orc.txt", while "leaper" is used unprefixed as "leaper.txt".
        if (useLowEndAnimations)
        {
            string filenameLE = filename + ".txt";

            if (!filenameLE.StartsWith("le"))
            {
                filenameLE = "le_" + filenameLE;
            }

            charFile = ResourceLocator.LoadTextAssetImmediately(filenameLE);

            setFilename(filenameLE);

        }
        // Falls back to the plain file when low-end was not requested or no low-end asset came
        // back. If this load also returns null, reading .text below throws.
        if (charFile == null)
        {
            charFile = ResourceLocator.LoadTextAssetImmediately(filename + ".txt");
            setFilename(filename);

        }

        string charFileData = charFile.text;
        {
            using (StringReader reader = new StringReader(charFileData))
            {
                int lineIndex = 0;
                while (true)
                {
                    string line = reader.ReadLine();
                    if (line == null)
                    {
                        break;
                    }

                    // The first line holds the base rig ID, and every line after it is an
                    // animation mapping.
                    if (lineIndex > 0)
                    {
                        int animationNumber = -1;
                        string theString = null;

                        // Example: "4=101,102" gives animation number 4 the ID 101 for set 0 and
                        // 102 for set 1. Lines without '=' are skipped, and any fields after a
                        // second '=' are ignored.
                        string[] SplitData = line.Split('=');

                        if (SplitData.Length > 1)
                        {
                            string numStr = SplitData[0];
                            animationNumber = int.Parse(numStr);

                            theString = SplitData[1];
                        }

                        if (theString == null)
                        {
                            continue;
                        }

                        string[] AnimationIDArray = theString.Split(',');
                        int numAnims = AnimationIDArray.Length;
                        for (int i = 0; i < numAnims; ++i)
                        {
                            string classTypeString = AnimationIDArray[i];
                            int animationID = int.Parse(classTypeString);

                            m_animations.AddAnimation(i, animationID, animationNumber);
                        }

                    }
                    else
                    {
                        // The first line must be a bare integer, or int.Parse throws and the rig
                        // fails to load.
                        int rigID = int.Parse(line);
                        m_baseRigInfo = m_animationManager.GetRigInfoForID(rigID);
                    }

                    lineIndex++;
                }

            }
        }

        // The class file is skipped whenever low-end animations are requested, even if the low-end
        // file was missing and the plain file was used instead.
        if (useLowEndAnimations == false)
        {
            if (classType != CLASS_TYPE.CLASS_TYPE_UNDEFINED)
            {
                string newFileName = filename + suffix;

                // Example: filename "orc" with suffix "_mage" loads "orc_mage.txt". If that asset
                // loads, the recorded filename becomes "orc_mage".
                TextAsset classCharFile = ResourceLocator.LoadTextAssetImmediately(newFileName + ".txt");



                if (classCharFile != null)
                {
                    setFilename(newFileName);
                    string charClassFileData = classCharFile.text;
                    {
                        using (StringReader reader = new StringReader(charClassFileData))
                        {
                            int lineIndex = 0;
                            while (true)
                            {
                                string line = reader.ReadLine();
                                if (line == null)
                                {
                                    break;
                                }

                                // The class file's first line is read but never used.
                                if (lineIndex > 0)
                                {
                                    int animationNumber = -1;
                                    string theString = null;

                                    string[] SplitData = line.Split('=');

                                    if (SplitData.Length > 1)
                                    {
                                        string numStr = SplitData[0];
                                        animationNumber = int.Parse(numStr);

                                        theString = SplitData[1];
                                    }

                                    if (theString == null)
                                    {
                                        continue;
                                    }

                                    string[] AnimationIDArray = theString.Split(',');
                                    int numAnims = AnimationIDArray.Length;
                                    for (int i = 0; i < numAnims; ++i)
                                    {
                                        string classTypeString = AnimationIDArray[i];
                                        int animationID = int.Parse(classTypeString);
                                        // Errors from UpdateAnimation are logged per entry and the
                                        // loop goes on, so one bad override does not stop the
                                        // rest. int.Parse failures on this line are not caught
                                        // here.
                                        try
                                        {
                                            m_animations.UpdateAnimation(i, animationID, animationNumber);
                                        }
                                        catch (Exception ex)
                                        {
                                            string debugLog = string.Format("SetID:{0} AnimID:{1} AnimNo:{2} Error:{3}", i, animationID, animationNumber, ex.ToString());
                                            CUtilities.logDebug(debugLog);
                                        }

                                    }

                                }


                                lineIndex++;
                            }
                        }
                    }
                }
            }
        }


        // Read only after every mapping line has been applied.
        m_rigObject = m_animations.getRigObject();



        if (m_rigObject != null)
        {
            UnityEngine.Object[] t = m_rigObject.GetComponentsInChildren(typeof(Transform), true);

            m_rigBoneNames = new string[t.Length];

            for (int i = 0; i < t.Length; i++)
            {
                m_rigBoneNames[i] = t[i].name;
            }
        }
        else
        {
            Debug.Log("no rig object for " + filename);
        }


    }

    public int GetNumJoints()
    {
        return m_num_joints;
    }

    /// <summary>
    /// Calls the holder directly. The holder always exists after construction, but Dispose clears
    /// it.
    /// </summary>
    public AnimationClip GetAnimation(int animationNumber, int setID)
    {
        return m_animations.GetAnimation(animationNumber, setID);
    }

    /// <summary>
    /// The two attack getters differ only in the flag they pass to the holder: false here, and true
    /// for GetAttackFirstAnimation.
    /// </summary>
    public AnimationClip GetAttackAnimation(int setID)
    {
        return m_animations.GetAttackAnimation(setID, false);
    }

    public AnimationClip GetAttackFirstAnimation(int setID)
    {
        return m_animations.GetAttackAnimation(setID, true);
    }


    /// <summary>
    /// Changes only the stored ID. The animations that were loaded are not reloaded.
    /// </summary>
    public void SetRigID(int newVal)
    {
        m_characterRigID = newVal;
    }

    public int GetRigID()
    {
        return m_characterRigID;
    }




    public GameObject getRigObject()
    {
        return m_rigObject;
    }

    /// <summary>
    /// sees if a specific animation is available in the CRigAnimationHolder of this class
    /// </summary>
    /// <param name="animationNumber">animation number being checked for existance</param>
    /// <param name="setID">rig set ID being checked for animation's existence</param>
    /// <returns>true if it exists in the pool, false if it doesn't</returns>
    public bool GetAnimationAvailable(int animationNumber, int setID)
    {
        // Stays false after Dispose, because the holder reference has been cleared.
        bool isAnimAvailable = false;

        if (m_animations != null)
        {
            isAnimAvailable = m_animations.AnimationAvailable(animationNumber, setID);
        }

        return isAnimAvailable;
    }

    /// <summary>
    /// Returns the live holder, not a copy.
    /// </summary>
    public CRigAnimationHolder GetAnimationHolder()
    {
        return m_animations;
    }
}
