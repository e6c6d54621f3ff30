/*
 * Enum of device classes, from low-end (0) to iPad (3).
 */
namespace Assets.Engine.Enums
{
    public enum DEVICE_TYPE
    {
        DEVICE_LOWEND = 0,
        DEVICE_NORMAL = 1,		// Non-Retina
        DEVICE_DOUBLESIZE = 2,	// Retina
		DEVICE_IPAD = 3,
    }
}
