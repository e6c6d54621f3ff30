/*
 * Loads a comma-separated text resource of animation entries into a list and looks entries up by
 * ID. Each line becomes one entry that extends the base file-name record with two flags, preload
 * and hide-weapon.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

// storage for animation info: the file name for an ID, whether the animation is preloaded
// and whether the weapon is hidden while it plays.

class CAnimationFileNameIDStorage : CFileNameIDStorage
{
    public bool m_preload;
    public bool m_hideWeapon;

    /// <summary>
    /// Calling this constructor first runs the base class's parameterless constructor. A null
    /// fileName leaves m_fileName null.
    /// </summary>
    public CAnimationFileNameIDStorage(int fileID, string fileName, bool preload, bool hideWeapon)
    {
        m_fileName = null;
        m_fileID = fileID;
        m_preload = preload;
        m_hideWeapon = hideWeapon;

        if (fileName != null)
        {
            m_fileName = fileName;
        }
    }

    public static void ReadFilenameIDsIntoVector(List<CAnimationFileNameIDStorage> theVector, string theFileName)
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
                // Each line must have at least four fields, as in "ID,name,preload,hideWeapon". A
                // short line or a non-numeric ID throws, and entries already added stay in the
                // list.
                string[] temp = line.Split(',');

                int FileID = int.Parse(temp[0]);
                string FileName = temp[1];
                // Only the exact text "1" counts as true. For example, "12,run,1,0" gives ID 12
                // with preload on and hideWeapon off, while "true" or " 1" reads as false.
                bool Preload = (temp[2] == "1") ? true : false;
                bool HideWeapon = (temp[3] == "1") ? true : false;

                CAnimationFileNameIDStorage item = new CAnimationFileNameIDStorage(FileID, FileName, Preload, HideWeapon);
                theVector.Add(item);
            }
        }
    }

    public static CAnimationFileNameIDStorage GetStorageForID(List<CAnimationFileNameIDStorage> theVector, int theID)
    {
        if (theVector == null)
            return null;

        // This is a linear scan that returns the first match, so if IDs repeat, the earlier line
        // in the file wins.
        for (int i = 0; i < theVector.Count; i++)
        {
            CAnimationFileNameIDStorage item = (CAnimationFileNameIDStorage)theVector[i];
            if ((item != null) && (item.m_fileID == theID))
                return item;
        }

        return null;
    }
}
