// Part of the stand-in for the HTMLEngine library.
using UnityEngine;

namespace HTMLEngine.Core
{
	/// <summary>
	/// An image drawn at the chunk's size.
	/// </summary>
	public class DeviceChunkDrawImage : DeviceChunk
	{
		public HtImage Image;

		protected internal override void OnAcquire()
		{
			base.OnAcquire();
			Image = null;
		}

		protected internal override void OnRelease()
		{
			base.OnRelease();
			Image = null;
		}

		internal override void Draw(HtDevice device, GameObject parent)
		{
			device.DrawImage(this, parent);
		}

		public override string ToString()
		{
			return "image " + Id + " " + Rect;
		}
	}
}
