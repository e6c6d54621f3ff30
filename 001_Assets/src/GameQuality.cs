/*
 * Holds game-wide settings derived from the selected device specification: a five-step quality
 * level, the global shader LOD cap and a sound effect limit. Initialize must be called with the
 * controller before any static accessor, since they all read the single instance. It reads the low
 * memory flag from the controller's settings, then sets the quality first because the shader LOD
 * and sound limit are chosen from it.
 */
using UnityEngine;

internal class GameQuality
{
    public enum Quality
    {
        fastest = 0,
        fast = 1,
        good = 2,
        great = 3,
        best = 4
    }

    private static GameQuality m_instance;

    private CController m_control;

    private bool m_lowMemory;

    private int m_maxSoundEffects;

    private Quality m_quality;

    private GameQuality()
    {
    }

    internal static void Initialize(CController controller)
    {
        if (m_instance == null)
        {
            m_instance = new GameQuality();
        }
        else
        {
            // A second call keeps the existing instance but still rebinds it to the new controller
            // and recomputes every value.
            Debug.LogWarning("Creating new GameQuality instance, but one already exists!");
        }

        m_instance.m_control = controller;
        m_instance.m_lowMemory = m_instance.m_control.m_settings.GetLowMemory();
        m_instance.SetQualityValue();
        m_instance.SetShaderLODs();
        m_instance.SetMaxSoundEffects();
    }

    internal static bool lowMemory
    {
        get
        {
            return m_instance.m_lowMemory;
        }
    }

    internal static int maxSoundEffects
    {
        get
        {
            return m_instance.m_maxSoundEffects;
        }
    }

    private void SetMaxSoundEffects()
    {
        // Rises from 10 at fastest to 30 at best in steps of 5.
        switch (m_quality)
        {
            case Quality.fastest: m_maxSoundEffects = 10; break;
            case Quality.fast: m_maxSoundEffects = 15; break;
            case Quality.good: m_maxSoundEffects = 20; break;
            case Quality.great: m_maxSoundEffects = 25; break;
            case Quality.best: m_maxSoundEffects = 30; break;
            default: m_maxSoundEffects = 20; break;
        }
    }

    internal static Quality quality
    {
        get
        {
            return m_instance.m_quality;
        }
    }

    private void SetShaderLODs()
    {
        switch (m_quality)
        {
            case Quality.fastest:
            case Quality.fast:
            default:
                // Fastest and fast share the lowest cap; each level above adds 100.
                Shader.globalMaximumLOD = 201;
                break;

            case Quality.good:
                Shader.globalMaximumLOD = 301;
                break;

            case Quality.great:
                Shader.globalMaximumLOD = 401;
                break;

            case Quality.best:
                Shader.globalMaximumLOD = 501;
                break;
        }
    }

    private void SetQualityValue()
    {
        // Device settings map as 0 fastest, 1 fast, 2 and 3 good, 7 great, 4 and 5 best; any other
        // value, 6 included, falls back to fastest.
        switch (CController.m_SelectedDeviceSpecification.m_qualitySetting)
        {
            case 0:
            default:
                m_quality = Quality.fastest;
                break;

            case 1:
                m_quality = Quality.fast;
                break;

            case 2:
            case 3:
                m_quality = Quality.good;
                break;

            case 7:
                m_quality = Quality.great;
                break;

            case 4:
            case 5:
                m_quality = Quality.best;
                break;
        }
    }

    /// <summary>
    /// Returns one device setting per level, so settings 2 and 4 come back as 3 and 5.
    /// </summary>
    public static int GetQualitySetting(Quality quality)
    {
        switch (quality)
        {
            case Quality.best:
            default:
                return 5;

            case Quality.great:
                return 7;
                
            case Quality.good:
                return 3;

            case Quality.fast:
                return 1;

            case Quality.fastest:
                return 0;
        }
    }
}
