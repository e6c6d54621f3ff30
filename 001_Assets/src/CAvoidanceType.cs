/// <summary>
/// An avoidance type of the character paired with its value.
/// </summary>
public class CAvoidanceType
{
    private int m_avoidanceType;
    private int m_value;

    public CAvoidanceType(int avoidanceType, int value)
    {
        m_avoidanceType = avoidanceType;
        m_value = value;
    }

    public int GetAvoidanceType()
    {
        return m_avoidanceType;
    }

    public int GetValue()
    {
        return m_value;
    }
}
