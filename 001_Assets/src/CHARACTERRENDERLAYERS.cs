/// <summary>
/// Render layers for the character select models: the chosen character is drawn on layer 9, the
/// layer the character create screen uses for its model.
/// </summary>
public enum CHARACTERRENDERLAYERS
{
	CHARACTERRENDERLAYERS_DEFAULT = 0,
	CHARACTERRENDERLAYERS_PLAYER = 9
};
