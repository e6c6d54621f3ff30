/// <summary>
/// Enum of target environments: Unknown (0), Test, Beta and Prod.
/// </summary>
internal enum TargetEnvironment
{
    Unknown,
    Test,
    Beta,
    Prod,
}
