/*
 * Holds the authored fog, draw distance and ambient settings of one atmospheric region and turns
 * them into the working m_ values that AtmosphericManager blends. SetupValuesForScene fills those
 * values for a draw distance percentage and lighting mode and must run before the manager reads
 * them. PreviewSettings writes the authored fog straight to render settings.
 */
using UnityEngine;

public class AtmosphericRegion : ScriptableObject
{
    public Color fogColor = Color.white;
    internal Color m_fogColor;

    public float fogStartPercentage = .25f;
    internal float m_fogStartDistance;

    public float fogEndDistance = 230f;
    internal float m_fogEndDistance;

    public float fogStrength;
    internal float m_fogStrength;

    public float fogDepthStartHeight;
    internal float m_fogDepthStartHeight;

    public float fogDepthBlendDistance;
    internal float m_fogDepthBlendDistance;

    public float minDrawDistance = 30f;

    public float drawDistance = 200f;
    internal float m_farClipDistance;

    public Color ambientColorLighting = Color.gray;
    public Color ambientColorNoLighting = Color.white;
    internal Color m_ambientColor;

    internal void SetupValuesForScene(bool realtimeLighting, float drawDistancePercentage)
    {

        //Configure the values for this single region
        //based on the current draw distance percentage
        //and whether or not we are using real time GFX or
        //lightmaps

        m_fogColor = fogColor;

        // Percentage 0 gives minDrawDistance and 1 gives drawDistance; 30 and 200 at 0.5 give 115.
        m_farClipDistance = (drawDistance - minDrawDistance) * drawDistancePercentage + minDrawDistance;

        // Fog end scales the same way but never exceeds its authored value: 230 at 0.5 with
        // minimum 30 gives 130, and start is then 130 * 0.25 = 32.5.
        m_fogEndDistance = Mathf.Min(((fogEndDistance - minDrawDistance) * drawDistancePercentage) + minDrawDistance, fogEndDistance);
        m_fogStartDistance = m_fogEndDistance * fogStartPercentage;

		// At full distance strength equals the authored value; at zero it is lifted into 0.8..1,
		// so authored 0.5 at percentage 0 gives 0.9.
		m_fogStrength = Mathf.Lerp(Mathf.Lerp(0.80f, 1f, fogStrength), fogStrength, drawDistancePercentage);

        m_fogDepthStartHeight = fogDepthStartHeight;
        m_fogDepthBlendDistance = fogDepthBlendDistance;

        m_ambientColor = realtimeLighting ? ambientColorLighting : ambientColorNoLighting;
    }

    public void PreviewSettings()
    {
        RenderSettings.fogColor = fogColor;
        RenderSettings.fogStartDistance = fogEndDistance * fogStartPercentage;
        RenderSettings.fogEndDistance = fogEndDistance;

        Shader.SetGlobalFloat(AtmosphericManager.FOG_DEPTH_START_HEIGHT, fogDepthStartHeight);
        Shader.SetGlobalFloat(AtmosphericManager.FOG_DEPTH_BLEND_DISTANCE, fogDepthBlendDistance);
    }
}
