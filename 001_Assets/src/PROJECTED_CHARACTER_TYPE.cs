/// <summary>
/// Animation subtypes that change how a character is shown; the same subtype 11 hides the offhand
/// on the character create screen.
/// </summary>
public enum PROJECTED_CHARACTER_TYPE
{
	PROJ_SPELLCASTER = 11
};
