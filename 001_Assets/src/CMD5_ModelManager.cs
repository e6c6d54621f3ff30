/// <summary>
/// Holds no state or behavior; its only member is an empty parameterless constructor.
/// </summary>
public class CMD5_ModelManager
{
    public CMD5_ModelManager() {}
}
