/*
 * Maps integer IDs to file names read from a comma-separated text resource. Each line adds one
 * record to a caller-owned list, and lookups scan that list for the first record whose ID matches.
 * The animation storage class derives from this one and reuses its two fields.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

// generic storage for any file; just return it's name based on the ID

internal class CFileNameIDStorage
{
    public int m_fileID;
    public string m_fileName;

    /// <summary>
    /// The animation storage subclass needs this constructor, because its own constructor sets the
    /// fields directly.
    /// </summary>
    public CFileNameIDStorage()
    {
    }
    public CFileNameIDStorage(int fileID, string fileName)
    {
        m_fileName = null;
        m_fileID = fileID;
        if (fileName != null)
        {
            m_fileName = fileName;
        }
    }

    /// <summary>
    /// The list is filled by appending, so calling this twice with the same list duplicates the
    /// entries. A null list only logs, and nothing is read.
    /// </summary>
    public static void ReadFilenameIDsIntoVector(List<CFileNameIDStorage> theVector, string theFileName)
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
                // Only the first two fields are used, so "5,castle_theme,extra" becomes ID 5 with
                // name "castle_theme". A line without a comma throws on temp[1].
                string[] temp = line.Split(',');

                int FileID = int.Parse(temp[0]);
                string FileName = temp[1];

                CFileNameIDStorage item = new CFileNameIDStorage(FileID, FileName);
                theVector.Add(item);
            }
        }
    }

    public static CFileNameIDStorage GetStorageForID(List<CFileNameIDStorage> theVector, int theID)
    {
        if (theVector == null)
            return null;

        // Returns the first record with a matching ID, or null when nothing matches. Duplicate IDs
        // therefore resolve to the earliest line.
        for (int i = 0; i < theVector.Count; i++)
        {
            CFileNameIDStorage item = (CFileNameIDStorage)theVector[i];
            if ((item != null) && (item.m_fileID == theID))
                return item;
        }

        return null;
    }
}
