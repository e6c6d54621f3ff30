/*
 * Enum of friend replies, where NONE is an alias of ERROR (0).
 */
namespace Assets.Engine.Enums
{
    public enum HW_FRIEND_REPLY
    {
        ERROR = 0,
        ACCEPT = 1,
        REJECT = 2,
        TIMEOUT = 3,
        NONE = ERROR
    }
}
