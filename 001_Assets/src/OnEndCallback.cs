/// <summary>
/// Parameterless void delegate, used as a callback that carries no data.
/// </summary>
public delegate void OnEndCallback();
