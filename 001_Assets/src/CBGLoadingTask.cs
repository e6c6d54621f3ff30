using System;
using System.IO;
using UnityEngine;

/// <summary>
/// One asset to load from the resources. A task goes Queued, Loading, then CompleteSuccess, or
/// Error when nothing was found; the manager reports an Error once and settles it as
/// CompleteFailure. Every stage after Error is final.
/// </summary>
internal class CBGLoadingTask
{
	internal enum LoadingStage
	{
		Queued,
		Loading,
		Error,
		CompleteSuccess,
		CompleteFailure
	}

	/// <summary>
	/// Immediate loads as the task is made; Mid before Low, a few each frame.
	/// </summary>
	internal enum Priority
	{
		Immediate,
		Mid,
		Low
	}

	internal readonly string m_filename;
	private readonly Type m_assetType;
	private readonly Priority m_priority;
	private UnityEngine.Object m_asset;

	internal CBGLoadingTask(string filename, Type assetType, Priority priority)
	{
		m_filename = filename;
		m_assetType = assetType;
		m_priority = priority;
		LoadStage = LoadingStage.Queued;
	}

	internal LoadingStage LoadStage { get; private set; }

	internal Priority LoadPriority
	{
		get { return m_priority; }
	}

	internal bool IsFinished
	{
		get { return LoadStage > LoadingStage.Error; }
	}

	internal UnityEngine.Object getAsset()
	{
		return m_asset;
	}

	internal void Load()
	{
		if (LoadStage != LoadingStage.Queued)
		{
			return;
		}
		LoadStage = LoadingStage.Loading;
		string path = m_filename;
		string extension = Path.GetExtension(path);
		if (!string.IsNullOrEmpty(extension))
		{
			path = path.Substring(0, path.Length - extension.Length);
		}
		m_asset = Resources.Load(path, m_assetType);
		LoadStage = m_asset != null ? LoadingStage.CompleteSuccess : LoadingStage.Error;
	}

	/// <summary>
	/// Settles a failed load; called by the manager after the error has been reported.
	/// </summary>
	internal void SettleError()
	{
		if (LoadStage == LoadingStage.Error)
		{
			LoadStage = LoadingStage.CompleteFailure;
		}
	}
}
