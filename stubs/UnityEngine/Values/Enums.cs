// Part of the stand-in for the UnityEngine engine.
namespace UnityEngine
{
    /// <summary>
    /// Only these keys are named here, each with the same number as in the engine's KeyCode, which
    /// has many more.
    /// </summary>
    public enum KeyCode
    {
        Return = 13,
        Escape = 27,
        Space = 32,
        A = 97,
        C = 99,
        D = 100,
        G = 103,
        H = 104,
        I = 105,
        M = 109,
        S = 115,
        W = 119,
        PageUp = 280,
        PageDown = 281,
        LeftShift = 304,
        LeftControl = 306,
        Menu = 319
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11
    }

    public enum AnimationCullingType
    {
        AlwaysAnimate = 0,
        BasedOnRenderers = 1
    }

    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Custom = 2
    }

    public enum LightShadows
    {
        None = 0
    }

    public enum LightmapsMode
    {
        Single = 0
    }

    public enum RenderingPath
    {
        UsePlayerSettings = -1,
        DeferredLighting = 2
    }

    public enum ScreenOrientation
    {
        Portrait = 1
    }

    public enum TextAnchor
    {
        UpperLeft = 0,
        MiddleLeft = 3
    }

    public enum FontStyle
    {
        Normal = 0,
        Bold = 1
    }

    public enum WrapMode
    {
        Default = 0,
        Loop = 2
    }

    public enum TouchScreenKeyboardType
    {
        Default = 0
    }

    // Values for Screen.sleepTimeout.
    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }
}
