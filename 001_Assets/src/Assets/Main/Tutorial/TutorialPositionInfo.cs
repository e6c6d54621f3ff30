/*
 * Holds one read-only placement record for a tutorial image: the name of the parent object to
 * search for, the pivots of the image and of that parent, a 3D offset, two scaling flags and a
 * page ID. The position manager builds instances from a database row or from hard-coded values.
 */
using Community.CsharpSqlite;
using UnityEngine;

namespace Assets.Main.Tutorial
{
	internal class TutorialPositionInfo
	{
		/// <summary>
		/// The constructor sets every field, so these initial values are always replaced.
		/// </summary>
		private int m_positionInfoID = -1;
		private string m_parentSearchName = string.Empty;
		private UIWidget.Pivot m_imagePivot = UIWidget.Pivot.Center;
		private Vector3 m_offset;
		private bool m_useScaling;
		private bool m_useScalingOnPosition;
		private int m_pageID;
		private bool m_parentIsWidget;
		private UIWidget.Pivot m_parentPivot;

		internal TutorialPositionInfo(int positionInfoID, string parentSearchName, UIWidget.Pivot imagePivot, Vector3 offset, bool useScaling, bool useScalingOnPosition, int pageID, bool parentIsWidget, UIWidget.Pivot parentPivot)
		{
			m_positionInfoID = positionInfoID;
			m_parentSearchName = parentSearchName;
			m_imagePivot = imagePivot;
			m_offset = offset;
			m_useScaling = useScaling;
			m_useScalingOnPosition = useScalingOnPosition;
			m_pageID = pageID;
			m_parentIsWidget = parentIsWidget;
			m_parentPivot = parentPivot;
		}

		internal int PositionInfoID
		{
			get
			{
				return m_positionInfoID;
			}
		}

		internal string ParentSearchName
		{
			get
			{
				return m_parentSearchName;
			}
		}

		internal UIWidget.Pivot ImagePivot
		{
			get
			{
				return m_imagePivot;
			}
		}

		internal Vector3 Offset
		{
			get
			{
				return m_offset;
			}
		}

		internal bool UseScaling
		{
			get
			{
				return m_useScaling;
			}
		}

		internal bool UseScalingOnPosition
		{
			get
			{
				return m_useScalingOnPosition;
			}
		}

		internal int PageID
		{
			get
			{
				return m_pageID;
			}
		}

		internal bool ParentIsWidget
		{
			get
			{
				return m_parentIsWidget;
			}
		}
		
		internal UIWidget.Pivot ParentPivot
		{
			get
			{
				return m_parentPivot;
			}
		}
	}
}
