/// <summary>
/// Bits of a quad tree child index: X high is bit 0, Y high is bit 1, so children 0 to 3.
/// </summary>
public enum eChildNodeX
{
	HIGH = 1
};

public enum eChildNodeY
{
	HIGH = 2
};
