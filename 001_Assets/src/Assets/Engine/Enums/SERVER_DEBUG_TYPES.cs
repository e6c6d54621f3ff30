/*
 * Debug kinds 0 to 2; TYPES_MAX, 3, counts them, and DEBUG_MAX aliases it.
 */
namespace Assets.Engine.Enums
{
    public enum SERVER_DEBUG_TYPES
    {
        SERVER_DEBUG_ENTITY_EFFECTS = 0,
        SERVER_DEBUG_ENTITY_STATS,
        SERVER_DEBUG_KEY_VAR,

        SERVER_DEBUG_TYPES_MAX,
        SERVER_DEBUG_MAX = SERVER_DEBUG_TYPES_MAX,
    }
}
