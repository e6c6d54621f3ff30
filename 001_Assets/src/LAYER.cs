/// <summary>
/// Engine layers set on models by number; mobs and other players use 16, the player its own layer.
/// </summary>
public enum LAYER
{
	LAYER_CHARACTER_RENDERER_ONLY = 17
};
