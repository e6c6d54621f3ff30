/*
 * Plain holder for a zone's file name, screen name and index. The constructor nulls both strings
 * and leaves the index at zero.
 */
using UnityEngine;

internal class CZoneDesc
{
    internal string m_fileName;
    internal int m_index;
    internal string m_screenName;

    internal CZoneDesc()
    {
        m_fileName = null;
        m_screenName = null;
    }

    internal void setFileName(string filename)
    {
        m_fileName = filename;
    }

    internal void setScreenName(string screenname)
    {
        m_screenName = screenname;
    }
}
