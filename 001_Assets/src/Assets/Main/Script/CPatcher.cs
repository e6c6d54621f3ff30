/*
 * Declares a patcher that keeps a list of per-file records and a current stage from an ordered
 * enum of stages, plus an empty event-args type and a file record whose private constructor takes
 * a name, version, sizes, hash and reset flag.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


namespace Assets.Main.Script
{
	class PatchInfo :EventArgs
	{
	}
}

class CPatcherFile
{
	private CPatcherFile(	string filename, int patchVersion, int compressedSize, 
		int uncompressedSize, string hashStr, bool requiresReset)
	{}
}

public class CPatcher
{
	private CPatcher( NetworkManager networkManager)
	{}
	
	private void startPatching()
	{}
	private void update()
	{}
	private void finishPatching( string patchError)
	{}
	
	private void clearWorkingFileList()
	{}

	/// <summary>
	/// Starts empty rather than null, so items can be added without a null check.
	/// </summary>
	private List<CPatcherFile> m_workingFileList = new List<CPatcherFile>();
	
	
	internal void setPatchStateString( ref string str, ref string additionalMsg)
	{
	}

	internal enum PatchState
	{
		PSTATE_NOT_STARTED,
		PSTATE_STARTED,
		PSTATE_BUILDING_OBSOLETE_LIST,
		PSTATE_DELETING_OBSOLETE_FILES,
		PSTATE_FINISHED_DELETING_OBSOLETE_FILES,
		PSTATE_DOWNLOADING_CONTENTS,
		PSTATE_FINISHED_DOWNLOADING_CONTENTS,
		PSTATE_EVALUATING_CONTENTS,
		PSTATE_FINISHED_EVALUATING_CONTENTS,
		PSTATE_DOWNLOADING_FILE,
		PSTATE_FINISHED_DOWNLOADING_FILE,
		PSTATE_FINISHED,
	};

	/// <summary>
	/// With no initializer it defaults to PSTATE_NOT_STARTED, the enum's zero value.
	/// </summary>
	internal PatchState m_currentPatchState;
}
