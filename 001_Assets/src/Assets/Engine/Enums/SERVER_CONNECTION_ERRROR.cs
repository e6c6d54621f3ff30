/*
 * Connection error codes 0 to 3, where 0 means no error.
 */
namespace Assets.Engine.Enums
{
    public enum SERVER_CONNECTION_ERRROR
    {
        SCE_NO_ERROR = 0,
        SCE_FAILED_TO_FIND_PATCH_SERVER,
        SCE_CLIENT_VERSION_INVALID,
        SCE_PATCHING_ERROR
    }
}
