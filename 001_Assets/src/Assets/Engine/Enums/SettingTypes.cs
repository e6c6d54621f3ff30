/*
 * Setting codes start at 1, so 0 names no setting.
 */
namespace Assets.Engine.Enums
{
    public enum SettingTypes
    {
        ST_DeviceNotifications =1,
        ST_EmailNotifications,
        ST_RegisterRequired,
    }
}
