/// <summary>
/// Small counts written out: (NumbersToEnglish)3 prints "three".
/// </summary>
internal enum NumbersToEnglish
{
	zero,
	one,
	two,
	three,
	four,
	five,
	six,
	seven,
	eight,
	nine,
	ten,
	eleven,
	twelve,
	thirteen,
	fourteen,
	fifteen,
	sixteen,
	seventeen,
	eighteen,
	nineteen,
	twenty
}
