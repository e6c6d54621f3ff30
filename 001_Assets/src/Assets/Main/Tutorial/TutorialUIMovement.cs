/*
 * Holds one movement for a tutorial image: the displacement reached at the far end of the path,
 * the seconds for one pass, whether it restarts from the start (OneWay) instead of travelling
 * back, and the fraction of the path faded at each end. Every field is set by the constructor, and
 * TutorialUIElement reads them each frame.
 */
using Community.CsharpSqlite;
using UnityEngine;

namespace Assets.Main.Tutorial
{
	public class TutorialUIMovement
	{
		private int m_movementID = -1;
		private Vector3 m_finalDisplacement = new Vector3(0.0f,0.0f,0.0f);
		private float m_duration = 0.5f;
		
		private bool m_oneWay = false;
		private float m_fadeSections = 0.05f;
		
		internal TutorialUIMovement(int movementID, Vector3 finalDisplacement, float duration, bool oneWay, float fadeSections)
		{
			m_movementID = movementID;
			m_finalDisplacement = finalDisplacement;
			m_duration = duration;
			m_oneWay = oneWay;
			m_fadeSections = fadeSections;
		}
		
		internal int MovementID 
		{ 
			get
			{
				return m_movementID;
			}
			set
			{
				m_movementID = value;
			}
		}
		
		internal Vector3 FinalDisplacement 
		{ 
			get
			{
				return m_finalDisplacement;
			}
			set
			{
				m_finalDisplacement = value;
			}
		}
		
		internal float Duration
		{
			get
			{
				return m_duration;
			}
			set
			{
				m_duration = value;
			}
		}

		internal bool OneWay
		{
			get
			{
				return m_oneWay;
			}
			set
			{
				m_oneWay = value;
			}
		}
		
		internal float FadeSections
		{
			get
			{
				return m_fadeSections;
			}
			set
			{
				m_fadeSections = value;
			}
		}
	}
}
