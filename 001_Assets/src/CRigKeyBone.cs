using UnityEngine;

// represents the ?key? bone in a rig, and its priority over any bone with the same name
// in a different rig

public class CRigKeyBone
{
    public int m_bone_id;
    public string m_bone_name;

    /// <summary>
    /// Holds one "BoneID,KeyboneName" line from the rig file, with values kept as given.
    /// </summary>
    public CRigKeyBone(int bone_id, string bone_name)
    {
        m_bone_id = bone_id;
        m_bone_name = bone_name;
    }
}
