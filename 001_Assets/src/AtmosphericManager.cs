/*
 * Drives scene-wide fog, ambient light, camera far clip and wind from up to four atmospheric
 * regions, mixing them by the colour of a region map sampled at the player's position. Setup, or
 * Awake on a placed instance, installs the single static instance that every static accessor
 * reads, and binds atmospheric particles and the skydome camera to the given player and camera.
 * UpdateDrawDistance, called after Setup because applying a blend writes to the stored camera,
 * prepares each assigned region for the requested distance, picks a blend routine by how many
 * regions are assigned and applies it. Update then re-samples the map as the player moves and
 * animates the wind. Fade distances derived from the applied far clip are exposed to other
 * systems, which can also subscribe through AddCallback.
 */
using UnityEngine;

public class AtmosphericManager : MonoBehaviour
{
    //Starting size defaults for the fade range of the terrain
    //and detail/vegetation layers. Be sure these settings make
    //sense for your game.
    internal const float TERRAIN_MIN_RANGE = 30f;
    internal const float TERRAIN_MAX_RANGE = 200f;

    /// <summary>
    /// Also the floor that UpdateDistances clamps both the buildings and the detail fade starts to,
    /// so neither drops below 10 units even at very short draw distances.
    /// </summary>
    internal const float DETAILS_MIN_RANGE = 10f;

    /// <summary>
    /// Global shader property names for the height fog; ApplyBlend and
    /// AtmosphericRegion.PreviewSettings both write them, so shaders read whichever ran last.
    /// </summary>
    internal const string FOG_DEPTH_START_HEIGHT = "OTM_FogDepthStartHeight";
    internal const string FOG_DEPTH_BLEND_DISTANCE = "OTM_FogDepthBlendDistance";

    //Control the hidden instance of the manager
    private static AtmosphericManager s_instance;


    //The region map used to determine which blend of atmospheric regions is used
    //at each location in the scene
    public Texture2D regionMap;

    //The set of up to 4 atmospheric regions which make up the regions map
    //RGB is used to indicate for regions and the remaining blend is used for black
    public AtmosphericRegion redRegion;
    public AtmosphericRegion greenRegion;
    public AtmosphericRegion blueRegion;
    /// <summary>
    /// Weighted by whatever the red, green and blue channels leave over (1 - r - g - b), and only
    /// used when red, green and blue are all assigned.
    /// </summary>
    public AtmosphericRegion blackRegion;

    public Color lightmapAmbientLight = Color.black;

    /// <summary>
    /// Each wind target is drawn between windMinIntensity and windMinIntensity + windGustIntensity.
    /// </summary>
    public float windMinIntensity = 1f;

    public float windGustIntensity = 1f;

    /// <summary>
    /// Seconds between successive wind targets, and so the length of each eased transition.
    /// </summary>
    public float windGustFrequency = 1f;

    /// <summary>
    /// Replaced in Awake by a cubemap loaded from Resources when unassigned, then exposed to every
    /// shader as _OTMReflection.
    /// </summary>
    public Cubemap reflection;

    /// <summary>
    /// Set in Setup from whether a skybox material exists; when false, fog is not written to the
    /// skybox and blended fog strength is zeroed.
    /// </summary>
    private bool useSkydome;

    /// <summary>
    /// When false, the blend routines skip the depth values and ApplyBlend writes fixed globals
    /// (start height 1000, blend distance 0) instead.
    /// </summary>
    public bool useDepthFog;

    /// <summary>
    /// Signature shared by SetColor and the Blend*Color routines, one of which UpdateDistances
    /// stores in blendFunction.
    /// </summary>
    private delegate void BlendDelegate();

    [SerializeField]
    private bool m_useWind;

    /// <summary>
    /// Normalized in Awake before it reaches shaders and AtmosphericParticles.
    /// </summary>
    [SerializeField]
    private Vector3 m_windDirection;

    /// <summary>
    /// Target intensity of the current gust interval; previousWindIntensity is the value eased away
    /// from, and nextWindGust is the level time at which the interval ends.
    /// </summary>
    private float nextWindIntensity;

    private float previousWindIntensity;

    private float nextWindGust;

    /// <summary>
    /// Far clip of the last applied blend capped at 230; the basis for both fade starts.
    /// </summary>
    private float m_drawDistance;

    private float m_buildingsFadeStart;

    private float m_detailFadeStart;

    private Transform m_player;

    private Camera m_camera;

    private Color m_fogColor;

    /// <summary>
    /// True only after UpdateDistances has chosen a multi-region blend, so Update never samples the
    /// map before blendFunction is set or when there is no map.
    /// </summary>
    private bool shouldUpdateBlend;

    /// <summary>
    /// Last sampled map colour; its channels are the region weights every Blend overload reads, and
    /// comparing against it lets UpdateBlend skip reapplying when nothing changed.
    /// </summary>
    private Color m_blendColor;

    private float m_windIntensity;

    private float originalFarClipPlane;

    private bool realtimeLighting;

    private BlendDelegate blendFunction;

    /// <summary>
    /// Receives the same percentages UpdateDrawDistance was given, after the fade starts have been
    /// recomputed.
    /// </summary>
    internal delegate void UpdateDrawDistanceCallback(float drawDistancePercentage, float detailDistancePercentage);
    private UpdateDrawDistanceCallback updateDrawDistanceCallback;

	//Public accessors used by other systems to retrieve current parameters

    internal static float drawDistance
    {
	    // Like every static accessor here, this reads s_instance without a null check, so Setup or
	    // a placed manager's Awake must have run first.
	    get { return s_instance.m_drawDistance; }
    }

    internal static float buildingsFadeStart
    {
	    get { return s_instance.m_buildingsFadeStart; }
    }

    internal static float detailFadeStart
    {
	    get { return s_instance.m_detailFadeStart; }
    }

    internal static Transform player
    {
	    get { return s_instance.m_player; }
    }

    internal static Camera camera
    {
	    get { return s_instance.m_camera; }
    }

    internal static Color fogColor
    {
        get { return s_instance.m_fogColor; }
    }

    internal static float windIntensity
    {
        get { return s_instance.m_windIntensity; }
    }

    internal static void Setup(Transform player, Camera camera, bool realtimeLighting)
    {
        // With no manager in the scene, a bare one is created with one default red region, which
        // is enough for UpdateDistances to take the single-region path.
        if (s_instance == null)
        {
            GameObject obj = new GameObject("DefaultAtmosphericManager");
            s_instance = obj.AddComponent<AtmosphericManager>();
            s_instance.redRegion = ScriptableObject.CreateInstance<AtmosphericRegion>();
        }

        s_instance.enabled = true;
        s_instance.m_player = player;
        s_instance.m_camera = camera;
        s_instance.realtimeLighting = realtimeLighting;

        // ApplyBlend needs a skybox material to receive the fog colour and strength.
        s_instance.useSkydome = RenderSettings.skybox != null;

        // Each particle system is bound to the player or the camera by its track type and
        // re-enabled, since AtmosphericParticles disables itself in Start when it has no tracker.
        AtmosphericParticles[] particles = FindObjectsOfType<AtmosphericParticles>();
        foreach (AtmosphericParticles p in particles)
        {
            if (p.trackType == AtmosphericParticles.TrackType.player)
            {
                p.tracker = player;
            }
            else if (p.trackType == AtmosphericParticles.TrackType.camera)
            {
                p.tracker = camera.transform;
            }
            p.enabled = true;
        }

        // A skydome camera already in the scene is initialized with the main camera; otherwise the
        // camera goes to SkydomeCamera.Reset.
        SkydomeCamera skydomeCamera = FindObjectOfType<SkydomeCamera>();
        if (skydomeCamera == null)
        {
            SkydomeCamera.Reset(camera);
        }
        else
        {
            skydomeCamera.Initialize(camera);
        }
    }

    /// <summary>
    /// Percentages in 0..1 place each region between its minimum and full draw distance.
    /// </summary>
    internal static void UpdateDrawDistance(float drawDistance, float detailDistance)
    {
        s_instance.UpdateDistances(drawDistance, detailDistance);
    }

    internal static bool useWind
    {
        get { return s_instance.m_useWind; }
    }

    internal static Vector3 windDirection
    {
        get { return s_instance.m_windDirection; }
    }

	//Basic setup on awake of the manager
    internal void Awake()
    {
        // A newer manager replaces the old one; Destroy on a component removes only that
        // component, not its GameObject.
        if (s_instance != null && s_instance != this)
        {
            Destroy(s_instance);
        }
        s_instance = this;

        //Just in case a mesh component was accidentally left
        //on the atmospheric manager itself, make sure we disable it
        if (this.renderer != null)
        {
            this.renderer.enabled = false;
        }

        // Shaders and particles expect a unit direction, so any authored length is discarded here.
        m_windDirection = Vector3.Normalize(m_windDirection);

        if (reflection == null)
        {
            reflection = Resources.Load<Cubemap>("Material/Reflections/cubemap");
        }
        Shader.SetGlobalTexture("_OTMReflection", reflection);
    }

    /// <summary>
    /// Recomputes every assigned region, chooses the blend routine, applies it and derives the fade
    /// starts; editorPreview skips the fade starts, which read the device specification from
    /// CController.
    /// </summary>
    private void UpdateDistances(float drawDistancePercentage, float detailDistancePercentage, bool editorPreview = false)
    {
        // Assume map sampling is needed; the single-region branch turns it back off.
        shouldUpdateBlend = true;

        if (redRegion == null)
        {
            throw new System.Exception("AtmosphericManager: missing redRegion setting");
        }

        // Region count is decided in order: no map or no green region means red alone, then blue
        // and black are added only while each earlier one is assigned, so a blue region without
        // green is ignored.
        if (regionMap == null || greenRegion == null)
        {
            redRegion.SetupValuesForScene(realtimeLighting, drawDistancePercentage);
            blendFunction = SetColor;
            shouldUpdateBlend = false;
        }
        else if (blueRegion == null)
        {
            redRegion.SetupValuesForScene(realtimeLighting, drawDistancePercentage);
            greenRegion.SetupValuesForScene(realtimeLighting, drawDistancePercentage);
            blendFunction = BlendTwoColor;
        }
        else if (blackRegion == null)
        {
            redRegion.SetupValuesForScene(realtimeLighting, drawDistancePercentage);
            greenRegion.SetupValuesForScene(realtimeLighting, drawDistancePercentage);
            blueRegion.SetupValuesForScene(realtimeLighting, drawDistancePercentage);
            blendFunction = BlendThreeColor;
        }
        else
        {
            redRegion.SetupValuesForScene(realtimeLighting, drawDistancePercentage);
            greenRegion.SetupValuesForScene(realtimeLighting, drawDistancePercentage);
            blueRegion.SetupValuesForScene(realtimeLighting, drawDistancePercentage);
            blackRegion.SetupValuesForScene(realtimeLighting, drawDistancePercentage);
            blendFunction = BlendFourColor;
        }

        // Sample first so the weights match the player's current spot before the blend is applied.
        if (m_player != null && shouldUpdateBlend)
        {
            UpdateBlend(m_player.position);
        }

        // Called every time because UpdateBlend only applies when the sampled colour changed,
        // while the region values have just been recomputed.
        blendFunction();

        if (!editorPreview)
        {
            // Reads m_drawDistance as set by ApplyBlend just above, so it must follow
            // blendFunction. Example: far clip 200 gives m_drawDistance 200; with LandscapeLOD 0.5
            // buildings fade from 100, and detail percentage 0 halves that to 50 since Lerp(0.5,
            // 1, 0) is 0.5.
            m_buildingsFadeStart = (m_drawDistance * CController.m_SelectedDeviceSpecification.LandscapeLOD);
            m_buildingsFadeStart = Mathf.Max(m_buildingsFadeStart, DETAILS_MIN_RANGE);

            m_detailFadeStart = m_buildingsFadeStart * Mathf.Lerp(0.5f, 1f, detailDistancePercentage);
            m_detailFadeStart = Mathf.Max(m_detailFadeStart, DETAILS_MIN_RANGE);
        }

        if (updateDrawDistanceCallback != null)
        {
            updateDrawDistanceCallback(drawDistancePercentage, detailDistancePercentage);
        }
    }

    private void Update()
    {
        if (useWind)
        {
            UpdateWind();
        }

        if (m_player != null && shouldUpdateBlend)
        {
            UpdateBlend(m_player.position);
        }
    }

    private void UpdateWind()
    {
        // When the scheduled time passes, the old target becomes the start point and a new one is
        // drawn; nextWindGust starts at 0, so the first frame after load picks a target and ramps
        // up from 0.
        if (nextWindGust < Time.timeSinceLevelLoad)
        {

            previousWindIntensity = nextWindIntensity;
            nextWindIntensity = Random.value * windGustIntensity + windMinIntensity;

            nextWindGust = Time.timeSinceLevelLoad + windGustFrequency;
        }

        // factor runs from 0 at the interval's start to 1 at nextWindGust. Example: frequency 2,
        // next gust at 6, time 5 gives 0.5, so intensity sits halfway along the SmoothStep curve
        // between the previous and next targets.
        float factor = Mathf.InverseLerp(nextWindGust - windGustFrequency, nextWindGust, Time.timeSinceLevelLoad);
        m_windIntensity = Mathf.SmoothStep(previousWindIntensity, nextWindIntensity, factor);
        Shader.SetGlobalFloat("_WindGlobalIntensity", m_windIntensity);
        Shader.SetGlobalVector("_WindGlobalDirection", m_windDirection);
    }

    /// <summary>
    /// The manager's transform places the map: a point at its local origin samples the texture
    /// centre (0.5, 0.5), local x and y from -0.5 to 0.5 span the texture, so the transform's scale
    /// sets the covered area; local z is ignored.
    /// </summary>
    private void UpdateBlend(Vector3 position)
    {
        Vector3 mapPosition = transform.InverseTransformPoint(position) + new Vector3(0.5f, 0.5f, 0f);

        // Bilinear sampling gives weights that change smoothly across pixel borders instead of
        // jumping.
        Color blendColor = regionMap.GetPixelBilinear(mapPosition.x, mapPosition.y);

        if (blendColor != m_blendColor)
        {
            m_blendColor = blendColor;
            blendFunction();
        }
    }

    //called when only a single color is used
    private void SetColor()
    {
        // Red's values are applied unweighted; the map plays no part.
        ApplyBlend(     redRegion.m_fogColor,
                        redRegion.m_fogStartDistance,
                        redRegion.m_fogEndDistance,
                        redRegion.m_fogStrength,
                        redRegion.m_fogDepthBlendDistance,
                        redRegion.m_fogDepthStartHeight,
                        redRegion.m_farClipDistance,
                        redRegion.m_ambientColor);
    }

    //called when two colors are blended
    private void BlendTwoColor()
    {
        // Only red and green channels weight the result and they are not renormalized: with r 0.5
        // and g 0.25, fog starts of 40 and 80 give 40 * 0.5 + 80 * 0.25 = 40.
        Color colorFog = Blend(redRegion.m_fogColor, greenRegion.m_fogColor);
        float fogStartDistance = Blend(redRegion.m_fogStartDistance, greenRegion.m_fogStartDistance);
        float fogEndDistance = Blend(redRegion.m_fogEndDistance, greenRegion.m_fogEndDistance);
        // ApplyBlend only uses strength for a skydome, so it is zeroed otherwise.
        float fogStrength = useSkydome ? Blend(redRegion.m_fogStrength, greenRegion.m_fogStrength) : 0f;
        float farClipDistance = Blend(redRegion.m_farClipDistance, greenRegion.m_farClipDistance);
        Color colorAmbient = Blend(redRegion.m_ambientColor, greenRegion.m_ambientColor);

        // Depth values stay 0 when depth fog is off, since ApplyBlend then writes its fixed values
        // instead.
        float fogDepthStart = 0f;
        float fogDepthBlend = 0f;
        if (useDepthFog)
        {
            fogDepthStart = Blend(redRegion.m_fogDepthStartHeight, greenRegion.m_fogDepthStartHeight);
            fogDepthBlend = Blend(redRegion.m_fogDepthBlendDistance, greenRegion.m_fogDepthBlendDistance);
        }

        ApplyBlend(     colorFog,
                        fogStartDistance,
                        fogEndDistance,
                        fogStrength,
                        fogDepthBlend,
                        fogDepthStart,
                        farClipDistance,
                        colorAmbient);
    }

    //called when three colors are blended
    private void BlendThreeColor()
    {
        // Same as the two-region mix with the blue channel weighting the third region.
        Color colorFog = Blend(redRegion.m_fogColor, greenRegion.m_fogColor, blueRegion.m_fogColor);
        float fogStartDistance = Blend(redRegion.m_fogStartDistance, greenRegion.m_fogStartDistance, blueRegion.m_fogStartDistance);
        float fogEndDistance = Blend(redRegion.m_fogEndDistance, greenRegion.m_fogEndDistance, blueRegion.m_fogEndDistance);
        float fogStrength = useSkydome ? Blend(redRegion.m_fogStrength, greenRegion.m_fogStrength, blueRegion.m_fogStrength) : 0f;
        float farClipDistance = Blend(redRegion.m_farClipDistance, greenRegion.m_farClipDistance, blueRegion.m_farClipDistance);
        Color colorAmbient = Blend(redRegion.m_ambientColor, greenRegion.m_ambientColor, blueRegion.m_ambientColor);

        float fogDepthStart = 0f;
        float fogDepthBlend = 0f;
        if (useDepthFog)
        {
            fogDepthStart = Blend(redRegion.m_fogDepthStartHeight, greenRegion.m_fogDepthStartHeight, blueRegion.m_fogDepthStartHeight);
            fogDepthBlend = Blend(redRegion.m_fogDepthBlendDistance, greenRegion.m_fogDepthBlendDistance, blueRegion.m_fogDepthBlendDistance);
        }

        ApplyBlend(     colorFog,
                        fogStartDistance,
                        fogEndDistance,
                        fogStrength,
                        fogDepthBlend,
                        fogDepthStart,
                        farClipDistance,
                        colorAmbient);
    }

    //called when all four colors are blended
    private void BlendFourColor()
    {
        Color colorFog = Blend(redRegion.m_fogColor, greenRegion.m_fogColor, blueRegion.m_fogColor, blackRegion.m_fogColor);
        float fogStartDistance = Blend(redRegion.m_fogStartDistance, greenRegion.m_fogStartDistance, blueRegion.m_fogStartDistance, blackRegion.m_fogStartDistance);
        float fogEndDistance = Blend(redRegion.m_fogEndDistance, greenRegion.m_fogEndDistance, blueRegion.m_fogEndDistance, blackRegion.m_fogEndDistance);
        float fogStrength = useSkydome ? Blend(redRegion.m_fogStrength, greenRegion.m_fogStrength, blueRegion.m_fogStrength, blackRegion.m_fogStrength) : 0f;
        float farClipDistance = Blend(redRegion.m_farClipDistance, greenRegion.m_farClipDistance, blueRegion.m_farClipDistance, blackRegion.m_farClipDistance);
        Color colorAmbient = Blend(redRegion.m_ambientColor, greenRegion.m_ambientColor, blueRegion.m_ambientColor, blackRegion.m_ambientColor);  

        float fogDepthStart = 0f;
        float fogDepthBlend = 0f;
        if (useDepthFog)
        {
            fogDepthStart = Blend(redRegion.m_fogDepthStartHeight, greenRegion.m_fogDepthStartHeight, blueRegion.m_fogDepthStartHeight, blackRegion.m_fogDepthStartHeight);
            fogDepthBlend = Blend(redRegion.m_fogDepthBlendDistance, greenRegion.m_fogDepthBlendDistance, blueRegion.m_fogDepthBlendDistance, blackRegion.m_fogDepthBlendDistance);
        }

        ApplyBlend(     colorFog,
                        fogStartDistance,
                        fogEndDistance,
                        fogStrength,
                        fogDepthBlend,
                        fogDepthStart,
                        farClipDistance,
                        colorAmbient);
    }

    //Finally, update the settings of the atmospheric managed as determined by the blend functions
    internal void ApplyBlend(   Color fogColor,
                                float fogStartDistance,
                                float fogEndDistance,
                                float fogStrength,
                                float fogDepthBlendDistance,
                                float fogDepthStartHeight,
                                float minClipDistance,
                                Color ambientLight)
    {
        // Kept for the static fogColor accessor as well as pushed to render settings.
        m_fogColor = fogColor;
        RenderSettings.fogColor = fogColor;
        if (useSkydome)
        {
            RenderSettings.skybox.SetColor("_FogColor", fogColor);
            RenderSettings.skybox.SetFloat("_FogStrength", fogStrength);
        }

        // Background uses the fog colour so cleared areas look the same as fully fogged geometry.
        m_camera.backgroundColor = fogColor;

        RenderSettings.fogStartDistance = fogStartDistance;
        RenderSettings.fogEndDistance = fogEndDistance;

        if (useDepthFog)
        {
            Shader.SetGlobalFloat(FOG_DEPTH_START_HEIGHT, fogDepthStartHeight);
            Shader.SetGlobalFloat(FOG_DEPTH_BLEND_DISTANCE, fogDepthBlendDistance);
        }
        else
        {
            // Fixed values used whenever depth fog is off, independent of the regions.
            Shader.SetGlobalFloat(FOG_DEPTH_START_HEIGHT, 1000);
            Shader.SetGlobalFloat(FOG_DEPTH_BLEND_DISTANCE, 0);
        }

        // minClipDistance carries the blended far clip distance; the stored draw distance is the
        // same value capped at 230, so 300 gives 230.
        m_camera.farClipPlane = minClipDistance;
        m_drawDistance = Mathf.Min(minClipDistance, 230f);

        RenderSettings.ambientLight = ambientLight;
    }

    //A bunch of generic methods used to blend two,three, or four
    //colors (or floats) based on the combined RGB or single
    //Alpha channel information from the blend map
    private Color Blend(Color input1, Color input2)
    {
        // Colour products scale all four channels, alpha included, by the same weight.
        return (input1 * m_blendColor.r) + (input2 * m_blendColor.g);
    }

    private Color Blend(Color input1, Color input2, Color input3)
    {
        return (input1 * m_blendColor.r) + (input2 * m_blendColor.g) + (input3 * m_blendColor.b);
    }

    private Color Blend(Color input1, Color input2, Color input3, Color input4)
    {
        // Black takes the remainder, so a pixel of (0.5, 0.25, 0) gives red 0.5, green 0.25, blue
        // 0 and black 0.25.
        return (input1 * m_blendColor.r) + (input2 * m_blendColor.g) + (input3 * m_blendColor.b) + (input4 * (1f - m_blendColor.r - m_blendColor.g - m_blendColor.b));
    }

    private float Blend(float input1, float input2)
    {
        return (input1 * m_blendColor.r) + (input2 * m_blendColor.g);
    }

    private float Blend(float input1, float input2, float input3)
    {
        return (input1 * m_blendColor.r) + (input2 * m_blendColor.g) + (input3 * m_blendColor.b);
    }

    private float Blend(float input1, float input2, float input3, float input4)
    {
        return (input1 * m_blendColor.r) + (input2 * m_blendColor.g) + (input3 * m_blendColor.b) + (input4 * (1f - m_blendColor.r - m_blendColor.g - m_blendColor.b));
    }

	/// <summary>
	/// Applies the regions at full distance (1, 1) to the given camera and samples the map at the
	/// camera instead of the player, leaving the fade starts unchanged.
	/// </summary>
	public void PreviewBlend(Camera camera)
    {
        m_camera = camera;
        UpdateDistances(1, 1, true);

        // Same map placement as UpdateBlend, so the preview matches what a player at the camera's
        // position would get.
        Vector3 mapPosition = transform.InverseTransformPoint(camera.transform.position) + new Vector3(0.5f, 0.5f, 0f);

        if (regionMap != null)
        {
            Color blendColor = regionMap.GetPixelBilinear(mapPosition.x, mapPosition.y);

            if (blendColor != m_blendColor)
            {
                m_blendColor = blendColor;
                blendFunction();
            }
        }
        else
        {
            SetColor();
        }
    }

    /// <summary>
    /// intensity stands in for Random.value in UpdateWind: 0 gives windMinIntensity and 1 adds the
    /// full gust intensity.
    /// </summary>
    public void PreviewWind(float intensity)
    {
        if (m_useWind)
        {
            Shader.SetGlobalFloat("_WindGlobalIntensity", windGustIntensity * intensity + windMinIntensity);
            Shader.SetGlobalVector("_WindGlobalDirection", Vector3.Normalize(m_windDirection));
        }
    }

    /// <summary>
    /// Needs an existing manager, whereas RemoveCallback does nothing when there is none.
    /// </summary>
    internal static void AddCallback(UpdateDrawDistanceCallback callback)
    {
        s_instance.updateDrawDistanceCallback += callback;
    }

    internal static void RemoveCallback(UpdateDrawDistanceCallback callback)
    {
        if (s_instance != null)
        {
            s_instance.updateDrawDistanceCallback -= callback;
        }
    }

}
