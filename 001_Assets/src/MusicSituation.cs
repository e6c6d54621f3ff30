/// <summary>
/// Enum of music contexts: Menu (0), Area (1) and Combat (2).
/// </summary>
public enum MusicSituation { Menu, Area, Combat }
