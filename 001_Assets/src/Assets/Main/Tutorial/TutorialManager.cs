using System;
using System.Collections.Generic;
using Community.CsharpSqlite;

namespace Assets.Main.Tutorial
{
	/// <summary>
	/// The game's list of tutorial stages, read once from the text database's tutorial_stages
	/// table; each player's PlayerTutorialManager builds its own tutorials from it. With no
	/// database the list is empty and no tutorial runs.
	/// </summary>
	internal class TutorialManager
	{
		private class StageRow
		{
			internal int m_tutorialID;
			internal int m_stageID;
			internal int m_baseConditionID;
			internal bool m_canStart;
			internal bool m_canSkip;
		}

		private List<StageRow> m_stageRows = new List<StageRow>();

		internal TutorialManager()
		{
			try
			{
				SQLiteDB db = new SQLiteDB();
				db.Open(ResourceLocator.GetTextDBPath());
				SQLiteQuery query = new SQLiteQuery(db, "select * from tutorial_stages order by tutorial_id, tutorial_stage_id");
				while (query.Step())
				{
					StageRow row = new StageRow();
					row.m_tutorialID = query.GetInteger("tutorial_id");
					row.m_stageID = query.GetInteger("tutorial_stage_id");
					row.m_baseConditionID = query.GetInteger("base_condition_id");
					row.m_canStart = query.GetInteger("can_start") == 1;
					row.m_canSkip = query.GetInteger("can_skip") == 1;
					m_stageRows.Add(row);
				}
				query.Release();
				db.Close();
			}
			catch (Exception e)
			{
				CUtilities.logDebug("failed to read tutorial stages " + e);
				m_stageRows.Clear();
			}
		}

		/// <summary>
		/// New tutorials with their stages' conditions and actions read from the database, in
		/// tutorial and stage order.
		/// </summary>
		internal List<Tutorial> CreateTutorials()
		{
			List<Tutorial> tutorials = new List<Tutorial>();
			if (m_stageRows.Count == 0)
			{
				return tutorials;
			}
			try
			{
				SQLiteDB db = new SQLiteDB();
				db.Open(ResourceLocator.GetTextDBPath());
				List<TutorialStage> stages = null;
				for (int i = 0; i < m_stageRows.Count; i++)
				{
					StageRow row = m_stageRows[i];
					if (i == 0 || m_stageRows[i - 1].m_tutorialID != row.m_tutorialID)
					{
						stages = new List<TutorialStage>();
						tutorials.Add(new Tutorial(row.m_tutorialID, stages));
					}
					TutorialStage stage = new TutorialStage(row.m_tutorialID, row.m_baseConditionID, row.m_stageID, row.m_canStart, row.m_canSkip);
					stage.ReadAllConditionsFromDatabase(db);
					stage.ReadAllActionsFromDatabase(db);
					stages.Add(stage);
				}
				db.Close();
			}
			catch (Exception e)
			{
				CUtilities.logDebug("failed to read tutorials " + e);
				tutorials.Clear();
			}
			return tutorials;
		}
	}
}
