// Part of the stand-in for the HTMLEngine library.
using HTMLEngine.Core;
using UnityEngine;

namespace HTMLEngine
{
	/// <summary>
	/// What the engine needs from the UI it draws on: fonts, images, and drawing a laid-out chunk
	/// under its parent object (see HtEngine.RegisterDevice).
	/// </summary>
	public abstract class HtDevice
	{
		/// <summary>
		/// Forgets the loaded fonts; fonts asked for later are loaded again.
		/// </summary>
		public abstract void ClearFonts();

		public abstract HtFont LoadFont(string face, int size, bool bold, bool italic);

		/// <summary>
		/// Loads src, or fallbackSrc when src is missing. The result is never null: an image that
		/// could not be loaded has no size.
		/// </summary>
		public abstract HtImage LoadImage(string src, string fallbackSrc, int id);

		internal abstract void DrawText(DeviceChunkDrawText chunk, GameObject parent);

		internal abstract void DrawImage(DeviceChunkDrawImage chunk, GameObject parent);
	}
}
