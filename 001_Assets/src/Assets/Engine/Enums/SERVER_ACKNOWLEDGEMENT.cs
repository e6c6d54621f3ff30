/*
 * Server reply states, with -1 for no request and 0 for waiting.
 */
namespace Assets.Engine.Enums
{
    public enum SERVER_ACKNOWLEDGEMENT
    {
        SERVER_ACKNOWLEDGEMENT_NO_REQUEST = -1,
        SERVER_ACKNOWLEDGEMENT_WAITING_FOR_SERVER = 0,
        SERVER_ACKNOWLEDGEMENT_BAD_LOGIN,
        SERVER_ACKNOWLEDGEMENT_USERNAME_NOT_AVAILABLE,
        /// <summary>
        /// An alias, not a new value: it equals WAITING_FOR_SERVER, 0.
        /// </summary>
        SERVER_ACKNOWLEDGEMENT_WAITING = SERVER_ACKNOWLEDGEMENT_WAITING_FOR_SERVER
    }
}
