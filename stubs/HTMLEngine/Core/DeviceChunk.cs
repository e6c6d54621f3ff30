// Part of the stand-in for the HTMLEngine library.
using UnityEngine;

namespace HTMLEngine.Core
{
	/// <summary>
	/// A laid-out piece of a page (a run of text or an image) with its place, its depth and the
	/// object it is drawn under.
	/// </summary>
	public abstract class DeviceChunk : PoolableObject
	{
		public HtRect Rect;
		public int Depth;
		public string Id;
		public HtFont Font;
		public GameObject parentObject;

		// Room left before the chunk on its line (a word space), and the object it was drawn as.
		internal int m_spaceBefore;
		internal GameObject m_drawn;

		protected internal override void OnAcquire()
		{
			Rect = new HtRect();
			Depth = 0;
			Id = null;
			Font = null;
			parentObject = null;
			m_spaceBefore = 0;
			m_drawn = null;
		}

		protected internal override void OnRelease()
		{
			Font = null;
			parentObject = null;
			m_drawn = null;
		}

		/// <summary>
		/// Draws the chunk through the device under its parent object (else under parent), or moves
		/// the object it was drawn as before.
		/// </summary>
		internal abstract void Draw(HtDevice device, GameObject parent);
	}
}
