/*
 * Looks up tutorial placement records by ID, serving them from an in-memory list and falling back
 * to a query on the text database. A record read from the database is appended to the list, so
 * later lookups for that ID skip the query. The list is searched linearly.
 */
using System;
using System.Collections.Generic;
using Community.CsharpSqlite;
using UnityEngine;

namespace Assets.Main.Tutorial
{
	internal class TutorialPositionInfoManager
	{
		private List<TutorialPositionInfo> m_loadedPositionInfo = new List<TutorialPositionInfo>();

		internal TutorialPositionInfoManager()
		{

		}

		/// <summary>
		/// Adds five fixed records straight into the cache without touching the database.
		/// </summary>
		private void LoadTestData()
		{
			TutorialPositionInfo positionInfo;
			positionInfo = new TutorialPositionInfo(1, "imgBtnBackground", UIWidget.Pivot.Bottom, new Vector3(0,0,0), true, true, 0, true, UIWidget.Pivot.Top);
			m_loadedPositionInfo.Add(positionInfo);

			positionInfo = new TutorialPositionInfo(2, "pnlHud", UIWidget.Pivot.Center, new Vector3(0,100,0), true, true, 0, false, UIWidget.Pivot.Center);
			m_loadedPositionInfo.Add(positionInfo);

			positionInfo = new TutorialPositionInfo(3, "skill_icon", UIWidget.Pivot.Center, new Vector3(0,0,-1), true, true, 0, true, UIWidget.Pivot.Center);
			m_loadedPositionInfo.Add(positionInfo);

			positionInfo = new TutorialPositionInfo(4, "skill_icon", UIWidget.Pivot.Right, new Vector3(0,0,-1), true, true, 0, true, UIWidget.Pivot.Left);
			m_loadedPositionInfo.Add(positionInfo);

			positionInfo = new TutorialPositionInfo(5, "compassHub", UIWidget.Pivot.Bottom, new Vector3(0,32,-1), true, true, 0, false, UIWidget.Pivot.Left);
			m_loadedPositionInfo.Add(positionInfo);
		}

		internal TutorialPositionInfo GetTutorialPositionInfoForID(int positionID)
		{
			for (int cycle=0; cycle<m_loadedPositionInfo.Count; cycle++)
			{
				TutorialPositionInfo info = m_loadedPositionInfo[cycle];
				if (info.PositionInfoID == positionID)
				{
					return info;
				}
			}

			// Only successful reads are cached, so an ID with no matching row queries the database
			// again on every call.
			TutorialPositionInfo newInfo = ReadTutorialPositionInfoFromDB(positionID);
			if (newInfo != null)
			{
				m_loadedPositionInfo.Add(newInfo);
				return newInfo;
			}
			return null;
		}

		internal TutorialPositionInfo ReadTutorialPositionInfoFromDB(int positionID)
		{
			TutorialPositionInfo info = null;
			try 
			{
				// A connection is opened and closed for each lookup, and only the first matching
				// row is read.
				SQLiteDB db = new SQLiteDB();
				string path = ResourceLocator.GetTextDBPath();
				db.Open(path);
				SQLiteQuery query = new SQLiteQuery(db, "select *  from tutorial_position_info where position_info_id = ?");
				query.Bind(positionID);
				if (query.Step()) 
				{
					// Pivot columns hold the enum's integer value and are cast straight back to
					// it.
					UIWidget.Pivot imagePivot = (UIWidget.Pivot)query.GetInteger("image_pivot");
					string parentSearchName = query.GetString("parent_search_name");
					float offsetX = (float)query.GetDouble("offset_x");
					float offsetY = (float)query.GetDouble("offset_y");
					float offsetZ = (float)query.GetDouble("offset_z");
					int pageID = query.GetInteger("page_id");

					// Only the integer 1 reads as true; 0, 2 or any other value reads as false.
					bool doScaleImage = query.GetInteger("scale_image") == 1;
					bool doScalePosition = query.GetInteger("scale_position") == 1;
					bool parentIsWidget = query.GetInteger("parent_is_widget") == 1;
					UIWidget.Pivot parentPivot = (UIWidget.Pivot)query.GetInteger("parent_pivot");

					info = new TutorialPositionInfo(positionID, parentSearchName, imagePivot, new Vector3(offsetX, offsetY, offsetZ), doScaleImage, doScalePosition, pageID, parentIsWidget, parentPivot);
				}
				query.Release();
				db.Close();
			}
			catch (Exception) 
			{
				// Any failure while opening, querying or reading a column lands here, and the
				// lookup returns null, just as for a missing row.
				info = null;
			}

			return info;
		}
	}
}
