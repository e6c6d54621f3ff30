// Part of the stand-in for the HTMLEngine library.
using System.Collections.Generic;

namespace HTMLEngine.Core
{
	/// <summary>
	/// The pool of one poolable type: Acquire reuses a disposed object or makes a new one.
	/// </summary>
	public sealed class OP<T> where T : PoolableObject, new()
	{
		private static readonly OP<T> s_instance = new OP<T>();

		private readonly Stack<T> m_free = new Stack<T>();
		private readonly ObjectPoolHandler m_release;

		private OP()
		{
			m_release = Release;
		}

		public static OP<T> Instance
		{
			get { return s_instance; }
		}

		public static T Acquire()
		{
			return s_instance.Get();
		}

		private T Get()
		{
			T obj = m_free.Count > 0 ? m_free.Pop() : new T();
			obj.m_release = m_release;
			obj.m_inUse = true;
			obj.OnAcquire();
			return obj;
		}

		private void Release(PoolableObject obj)
		{
			m_free.Push((T)obj);
		}
	}
}
