using System;
using System.Collections.Generic;
using Community.CsharpSqlite;
using UnityEngine;

namespace Assets.Main.Tutorial
{
	/// <summary>
	/// Caches UI movements by id and reads each missing id from the text database's
	/// tutorial_ui_movements table the first time it is asked for.
	/// </summary>
	internal class TutorialUIMovementManager
	{
		private List<TutorialUIMovement> m_loadedMovements = new List<TutorialUIMovement>();

		internal TutorialUIMovementManager()
		{
		}

		internal TutorialUIMovement GetMovementForID(int movementID)
		{
			for (int i = 0; i < m_loadedMovements.Count; i++)
			{
				if (m_loadedMovements[i].MovementID == movementID)
				{
					return m_loadedMovements[i];
				}
			}

			TutorialUIMovement movement = ReadMovementFromDB(movementID);
			if (movement != null)
			{
				m_loadedMovements.Add(movement);
			}
			return movement;
		}

		/// <summary>
		/// Returns null if the row does not exist or the database cannot be read.
		/// </summary>
		private TutorialUIMovement ReadMovementFromDB(int movementID)
		{
			TutorialUIMovement movement = null;
			try
			{
				SQLiteDB db = new SQLiteDB();
				db.Open(ResourceLocator.GetTextDBPath());
				SQLiteQuery query = new SQLiteQuery(db, "select * from tutorial_ui_movements where movement_id = ?");
				query.Bind(movementID);
				if (query.Step())
				{
					Vector3 displacement = new Vector3((float)query.GetDouble("displacement_x"), (float)query.GetDouble("displacement_y"), (float)query.GetDouble("displacement_z"));
					float duration = (float)query.GetDouble("duration");
					bool oneWay = query.GetInteger("one_way") == 1;
					float fadeSections = (float)query.GetDouble("fade_sections");
					movement = new TutorialUIMovement(movementID, displacement, duration, oneWay, fadeSections);
				}
				query.Release();
				db.Close();
			}
			catch (Exception)
			{
				movement = null;
			}
			return movement;
		}
	}
}
