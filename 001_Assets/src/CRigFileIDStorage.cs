using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

// this is used primarily for identifying the names of files related to any given rig
// for an ID, I retrieve the file name and the key bones that define the rig


public class CRigFileIDStorage
{
    /* Each entry starts with a header line such as
     * 
     * 1,rig_file_name,17
     * It has ID, then filename, then the count of the extra lines that follow.
     * Each extra line is
     * BoneID,KeyboneName
     */
    public int m_fileID;
    public string m_fileName;
    /// <summary>
    /// Created with the object, so a rig whose header count is 0 has an empty list rather than
    /// null.
    /// </summary>
    public List<CRigKeyBone> m_keyBones = new List<CRigKeyBone>();
        
    public CRigFileIDStorage(int fileID, string fileName)
    {
        m_fileName = null;
        m_fileID = fileID;
        if (fileName != null)
        {
            m_fileName = fileName;
        }
    }

    /// <summary>
    /// Reads each header and then exactly as many bone lines as its count says. A count that is too
    /// large treats the next header as a bone line. Running past the end of the file throws.
    /// </summary>
    public static void ReadRigFileIDsIntoVector(List<CRigFileIDStorage> theVector, string theFileName)
    {
        if (theVector == null)
        {
            CUtilities.logDebug("failed to load file " + theFileName);
            return;
        }

        TextAsset dataInfoFile = ResourceLocator.LoadTextAssetImmediately(theFileName + ".txt");

        using (StringReader reader = new StringReader(dataInfoFile.text))
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                string[] temp = line.Split(',');

                int FileID = int.Parse(temp[0]);
                string FileName = temp[1];
                int iOtherHeaderLines = int.Parse(temp[2]);

                CRigFileIDStorage item = new CRigFileIDStorage(FileID, FileName);

                // Bone lines are consumed here, so the outer loop only ever sees header lines.
                for (int a = 0; a < iOtherHeaderLines; a++)
                {
                    line = reader.ReadLine();
                    string[] vals = line.Split(',');
                    int bone_id = int.Parse(vals[0]);
                    string bone_name = vals[1];

                    CRigKeyBone newKeyBone = new CRigKeyBone(bone_id, bone_name);
                    item.m_keyBones.Add(newKeyBone);
                }

                theVector.Add(item);
            }
        }
    }

    /// <summary>
    /// The first entry with a matching ID is returned. The result is null for a null list or an
    /// unknown ID.
    /// </summary>
    public static CRigFileIDStorage GetStorageForID(List<CRigFileIDStorage> theVector, int theID)
    {
        if (theVector == null)
            return null;

        for (int i = 0; i < theVector.Count; i++)
        {
            CRigFileIDStorage item = (CRigFileIDStorage)theVector[i];
            if ((item != null) && (item.m_fileID == theID))
                return item;
        }

        return null;
    }
}
