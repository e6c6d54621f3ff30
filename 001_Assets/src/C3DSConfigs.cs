/// <summary>
/// One entry of 3dsfiles.txt: a prop model with one file per mip level.
/// </summary>
public class C3DSConfigs
{
    internal int m_configID;
    internal string m_strfilename;
    internal float m_orientToFloor;
    internal LOOPING_TYPE m_looping;
    internal C3DSMipConfig[] m_mipConfigArray;

    /// <summary>
    /// The second float is how far the prop turns to follow the floor's slope (0 upright, 1 fully
    /// aligned).
    /// </summary>
    internal C3DSConfigs(int configID, string filename, int mipCount, bool option1, bool option2, bool option3,
        float value1, LOOPING_TYPE looping, float orientToFloor, float value3)
    {
        m_configID = configID;
        m_strfilename = filename;
        m_looping = looping;
        m_orientToFloor = orientToFloor;
        m_mipConfigArray = new C3DSMipConfig[mipCount];
    }

    internal void addMipConfig(int mipIndex, string filename, int value1, int value2)
    {
        if (mipIndex >= 0 && mipIndex < m_mipConfigArray.Length)
        {
            m_mipConfigArray[mipIndex] = new C3DSMipConfig(filename);
        }
    }
}

/// <summary>
/// The model file of one mip level of a C3DSConfigs.
/// </summary>
public class C3DSMipConfig
{
    internal string m_strfilename;

    internal C3DSMipConfig(string filename)
    {
        m_strfilename = filename;
    }
}
