// Part of the stand-in for the HTMLEngine library.
using System;

namespace HTMLEngine
{
	/// <summary>
	/// An object handed out by a pool (OP&lt;T&gt;). Dispose gives it back to that pool, so it can be
	/// handed out again; a second Dispose does nothing.
	/// </summary>
	public abstract class PoolableObject : IDisposable
	{
		internal ObjectPoolHandler m_release;
		internal bool m_inUse;

		protected internal virtual void OnAcquire()
		{
		}

		protected internal virtual void OnRelease()
		{
		}

		public void Dispose()
		{
			if (!m_inUse)
			{
				return;
			}
			m_inUse = false;
			OnRelease();
			ObjectPoolHandler release = m_release;
			if (release != null)
			{
				release(this);
			}
		}
	}
}
