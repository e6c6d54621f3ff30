/*
 * AddTask loads Immediate tasks at once and queues the others, and update drains the queues. A
 * failed load is held in m_failedTasks and only reported and settled on the next update. For that
 * one frame its stage stays Error and IsFinished is false. Example: with 6 Mid and 2 Low tasks
 * queued, four frames load 4 Mid, then 2 Mid, then 1 Low, then 1 Low.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Spreads asset loading over the frames: each update loads up to MID_LOADS_PER_FRAME Mid tasks,
/// or one Low task when no Mid task waits. Immediate tasks load as they are added.
/// </summary>
internal class CBGLoadingTaskManager
{
	private const int MID_LOADS_PER_FRAME = 4;

	private readonly CController m_controller;
	private readonly Queue<CBGLoadingTask> m_midTasks = new Queue<CBGLoadingTask>();
	private readonly Queue<CBGLoadingTask> m_lowTasks = new Queue<CBGLoadingTask>();
	private readonly List<CBGLoadingTask> m_failedTasks = new List<CBGLoadingTask>();

	internal CBGLoadingTaskManager(CController controller)
	{
		m_controller = controller;
	}

	internal CBGLoadingTask AddTask(string filename, Type assetType, CBGLoadingTask.Priority priority)
	{
		CBGLoadingTask task = new CBGLoadingTask(filename, assetType, priority);
		switch (priority)
		{
			case CBGLoadingTask.Priority.Immediate:
				Load(task);
				break;
			case CBGLoadingTask.Priority.Mid:
				m_midTasks.Enqueue(task);
				break;
			default:
				m_lowTasks.Enqueue(task);
				break;
		}
		return task;
	}

	/// <summary>
	/// Immediate tasks never enter a queue, so they are never counted here.
	/// </summary>
	internal int PendingCount
	{
		get { return m_midTasks.Count + m_lowTasks.Count; }
	}

	internal void update()
	{
		// Failures from the previous update or from an Immediate add are reported before anything
		// new loads, so each failed task is logged once.
		for (int i = 0; i < m_failedTasks.Count; i++)
		{
			CUtilities.logDebug("failed to load resource : '" + m_failedTasks[i].m_filename + "'");
			m_failedTasks[i].SettleError();
		}
		m_failedTasks.Clear();

		if (m_midTasks.Count > 0)
		{
			for (int i = 0; i < MID_LOADS_PER_FRAME && m_midTasks.Count > 0; i++)
			{
				Load(m_midTasks.Dequeue());
			}
		}
		else if (m_lowTasks.Count > 0)
		{
			Load(m_lowTasks.Dequeue());
		}
	}

	private void Load(CBGLoadingTask task)
	{
		task.Load();
		if (task.LoadStage == CBGLoadingTask.LoadingStage.Error)
		{
			m_failedTasks.Add(task);
		}
	}
}
