/*
 * Moves a position and two angles from start to end over a time window measured by NetTime.Now.
 * The constructor fixes the endpoints and starts at the end pose if the window is reversed. Each
 * update recomputes progress, optionally reshapes it with cosine ease-in and ease-out segments,
 * then writes the current position and angles. update returns true once the pan has finished.
 */
using UnityEngine;
using System.Xml.Serialization;
using Lidgren.Network;

internal class CPan
{
    /// <summary>
    /// Ease lengths are fractions of progress, not seconds: 0.2 eases the first and last 20% of the
    /// pan.
    /// </summary>
    private double m_easeInTime = 0.2;

    private double m_easeOutTime = 0.2;

    public CPan(Vector3 startPanPos, Vector3 endPanPos, float startPanXAngle, float startPanYAngle, float endPanXAngle, float endPanYAngle, double startTime, double endTime)
    {
        m_StartPanPos = startPanPos;
        m_EndPanPos = endPanPos;
        // Unwraps only the X angle so it turns the short way. For example, start 350 and end 10
        // becomes start -10, a 20-degree turn instead of 340.
        if (startPanXAngle - endPanXAngle > 180f)
        {
            startPanXAngle -= 360f;
        }
        else if (endPanXAngle - startPanXAngle > 180f)
        {
            startPanXAngle += 360f;
        }

        m_StartPanXAngle = startPanXAngle;
        m_StartPanYAngle = startPanYAngle;
        m_EndPanXAngle = endPanXAngle;
        m_EndPanYAngle = endPanYAngle;
        m_StartTime = startTime;
        m_EndTime = endTime;
        if (m_StartTime > m_EndTime)
        {
            m_isfinished = true;
            m_CurrentPanPos = m_EndPanPos;
            m_CurrentPanXAngle = m_EndPanXAngle;
            m_CurrentPanYAngle = m_EndPanYAngle;
            m_progress = 1f;
        }
        else
        {
            m_isfinished = false;
            m_CurrentPanPos = m_StartPanPos;
            m_CurrentPanXAngle = m_StartPanXAngle;
            m_CurrentPanYAngle = m_StartPanYAngle;
            m_progress = 0f;
        }
    }

    /// <summary>
    /// Setting EaseIn sets both ease lengths. A value of 0 turns easing off, because easing runs
    /// only while the ease-out length is positive.
    /// </summary>
    internal double EaseIn
    {
        set
        {
            m_easeOutTime = value;
            m_easeInTime = value;
        }
    }

    internal bool update()
    {
        // A zero-length window jumps straight to the end pose.
        if (m_EndTime - m_StartTime == 0.0)
        {
            m_progress = 1f;
            m_isfinished = true;
        }
        else
        {
            m_progress = (float)((NetTime.Now - m_StartTime) / (m_EndTime - m_StartTime));
            if (m_easeOutTime > 0.0)
            {
                double easedProgress = m_progress;
                // With both eases at 0.2, raw progress 0.1 becomes 0.1·(1+cos 1.25π) ≈ 0.029. Raw
                // 0.2 reaches 0.1.
                if (m_progress < m_easeInTime)
                {
                    double easeInFraction = m_progress / m_easeInTime;
                    float easeInCurve = 1f + Mathf.Cos((float)(Mathf.PI + easeInFraction * Mathf.PI / 2.0));
                    easedProgress = m_easeInTime / 2.0 * easeInCurve;
                }
                else if (m_progress < 1.0 - m_easeOutTime)
                {
                    // The linear middle runs from easeIn/2 to 1 - easeOut/2. With 0.2 each, raw
                    // 0.2 to 0.8 maps to 0.1 to 0.9, a slope of 4/3, which keeps the curve
                    // continuous.
                    double middleDuration = 1.0 - m_easeInTime - m_easeOutTime;
                    double middleFraction = (m_progress - m_easeInTime) / middleDuration;
                    easedProgress = m_easeInTime / 2.0;
                    double middleEasedSpan = 1.0 - (m_easeOutTime + m_easeInTime) / 2.0;
                    easedProgress += middleEasedSpan * middleFraction;
                }
                else if (m_progress < 1f)
                {
                    // Ease-out adds up to easeOut/2 on top of 1 - easeOut/2 and reaches exactly 1
                    // at raw progress 1.
                    easedProgress = 1.0 - m_easeOutTime / 2.0;
                    double easeOutFraction = (m_progress - (1.0 - m_easeOutTime)) / m_easeOutTime;
                    float easeOutCurve = Mathf.Cos((float)(0.0 - (1.0 - easeOutFraction) * Mathf.PI / 2.0));
                    easedProgress += m_easeOutTime / 2.0 * easeOutCurve;
                }

                m_progress = (float)easedProgress;
            }
        }

        // Only progress above 1 marks the pan finished, and progress is clamped to 1.
        if (m_progress > 1f)
        {
            m_progress = 1f;
            m_isfinished = true;
        }

        m_CurrentPanPos = m_StartPanPos + (m_EndPanPos - m_StartPanPos) * m_progress;
        m_CurrentPanXAngle = m_StartPanXAngle + (m_EndPanXAngle - m_StartPanXAngle) * m_progress;
        m_CurrentPanYAngle = m_StartPanYAngle + (m_EndPanYAngle - m_StartPanYAngle) * m_progress;
        return m_isfinished;
    }

    private Vector3 m_StartPanPos;

    private Vector3 m_EndPanPos;

    private float m_StartPanXAngle;

    private float m_StartPanYAngle;

    internal float m_EndPanXAngle;

    internal float m_EndPanYAngle;

    internal Vector3 m_CurrentPanPos;

    internal float m_CurrentPanXAngle;

    internal float m_CurrentPanYAngle;

    private double m_StartTime;

    private double m_EndTime;

    private bool m_isfinished;

    private float m_progress;
}
