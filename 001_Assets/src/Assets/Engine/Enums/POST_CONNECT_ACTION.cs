/*
 * Five action codes numbered 0 to 4; 0 means no action.
 */
namespace Assets.Engine.Enums
{
    public enum POST_CONNECT_ACTION
    {
        PCON_ACT_NO_ACTION = 0,
        PCON_ACT_LOGIN,
        PCON_ACT_CREATE_ACCOUNT,
        PCON_ACT_CONTINUE,
        PCON_ACT_CHANGE_ACCOUNT
    }
}
