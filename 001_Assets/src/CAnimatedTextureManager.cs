/*
 * Reads a comma-separated text resource of animated texture settings into a list of config records
 * once, at construction, and answers lookups by base name. Each record pairs a frame count and
 * frame rate with a UV scroll vector.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

/// <summary>
/// One parsed line of the config file, with the u and v scroll values packed into m_uvAnim.
/// </summary>
public class CAnimatedTextureConfig
{
    public string m_baseName;
    public int m_numFrames;
    public double m_frameRate;
    public Vector2 m_uvAnim;

    public CAnimatedTextureConfig(string baseName, int numFrames, double frameRate, float uAnim, float vAnim)
    {
        m_baseName = baseName;
        m_numFrames = numFrames;
        m_frameRate = frameRate;
        m_uvAnim = new Vector2(uAnim, vAnim);
    }
}

class CAnimatedTextureManager
{
    List<CAnimatedTextureConfig> m_configs = new List<CAnimatedTextureConfig>();

    public CAnimatedTextureManager()
    {
        CUtilities.logDebug("loading animated Texture config");
        TextAsset keyValues = ResourceLocator.LoadTextAssetImmediately("animated_textures.txt");
        using (StringReader reader = new StringReader(keyValues.text))
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                // Each line is base name, frame count, frame rate, u scroll and v scroll. Parsing
                // uses the invariant number format for decimal values.
                string[] fields = line.Split(',');
                string baseName = fields[0];
                int numFrames = int.Parse(fields[1]);
                double frameRate = double.Parse(fields[2], CultureInfo.InvariantCulture);
                float uAnim = float.Parse(fields[3], CultureInfo.InvariantCulture);
                // The v scroll is stored negated, so a 0.5 in the file becomes -0.5 in m_uvAnim.y,
                // while u keeps its sign.
                float vAnim = -float.Parse(fields[4], CultureInfo.InvariantCulture);
                CAnimatedTextureConfig config = new CAnimatedTextureConfig(baseName, numFrames, frameRate, uAnim, vAnim);
                m_configs.Add(config);
            }
        }
    }

    /// <summary>
    /// Linear scan with exact, case-sensitive string comparison. If a base name appears twice, the
    /// first line read wins. Returns null when no line matches.
    /// </summary>
    public CAnimatedTextureConfig getConfig(string filename)
    {
        for (int i = 0; i < m_configs.Count; i++)
        {
            if (filename.Equals(m_configs[i].m_baseName))
            {
                return m_configs[i];
            }
        }
        return null;
    }
}
