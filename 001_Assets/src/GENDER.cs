/// <summary>
/// Enum of genders, where NOT_SPECIFIC is an alias of BOTH and both equal 0.
/// </summary>
public enum GENDER
{
	GENDER_BOTH = 0,
	GENDER_MALE,
	GENDER_FEMALE,
	GENDER_NONE,
	GENDER_NOT_SPECIFIC = GENDER_BOTH
};
