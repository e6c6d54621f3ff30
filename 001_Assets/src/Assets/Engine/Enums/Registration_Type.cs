/*
 * Three registration kinds numbered 0 to 2; Normal, 0, is the default.
 */
namespace Assets.Engine.Enums
{
    public enum Registration_Type
    {
        Normal,
        Guest,
        Facebook
    }
}
