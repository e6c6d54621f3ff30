using System.Collections.Generic;

/// <summary>
/// The player's attacks the server has not reported on yet, so incoming damage can be matched to
/// them. A record goes when its effect completes; one left over is dropped after a minute.
/// </summary>
internal class CPendingActionRecordManager
{
	private const double MAX_RECORD_AGE = 60.0;

	private class ActionRecord
	{
		internal int m_targetID;
		internal bool m_targetIsMob;
		internal ATTACK_TYPE m_attackType;
		internal int m_attackID;
		internal double m_time;
	}

	private readonly List<ActionRecord> m_records = new List<ActionRecord>();

	internal CPendingActionRecordManager()
	{
	}

	internal void AddRecord(int targetID, bool targetIsMob, ATTACK_TYPE attackType, int attackID, double time)
	{
		m_records.RemoveAll(record => time - record.m_time > MAX_RECORD_AGE);
		ActionRecord newRecord = new ActionRecord();
		newRecord.m_targetID = targetID;
		newRecord.m_targetIsMob = targetIsMob;
		newRecord.m_attackType = attackType;
		newRecord.m_attackID = attackID;
		newRecord.m_time = time;
		m_records.Add(newRecord);
	}

	internal bool ActionRecordExistsForReport(int targetID, bool targetIsMob, ATTACK_TYPE attackType, int attackID)
	{
		return FindRecord(targetID, targetIsMob, attackType, attackID) >= 0;
	}

	/// <summary>
	/// Removes the oldest matching record.
	/// </summary>
	internal void RemoveRecordFor(int targetID, bool targetIsMob, ATTACK_TYPE attackType, int attackID)
	{
		int index = FindRecord(targetID, targetIsMob, attackType, attackID);
		if (index >= 0)
		{
			m_records.RemoveAt(index);
		}
	}

	private int FindRecord(int targetID, bool targetIsMob, ATTACK_TYPE attackType, int attackID)
	{
		for (int i = 0; i < m_records.Count; i++)
		{
			ActionRecord record = m_records[i];
			if (record.m_targetID == targetID && record.m_targetIsMob == targetIsMob && record.m_attackType == attackType && record.m_attackID == attackID)
			{
				return i;
			}
		}
		return -1;
	}
}
