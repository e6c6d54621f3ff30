/*
 * Interface for an asynchronous loader that is tracked by path and reference count.
 */
using UnityEngine;

public interface IAsyncResourceLoader
{
	string FullPath
	{
		get;
		set;
	}

	int References
	{
		get;
		set;
	}

	bool Update();
	void Dispose();
	void UnloadFalse();
}
