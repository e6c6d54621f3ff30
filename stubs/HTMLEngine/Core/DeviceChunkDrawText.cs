// Part of the stand-in for the HTMLEngine library.
using UnityEngine;

namespace HTMLEngine.Core
{
	/// <summary>
	/// A run of text in one font, colour, decoration and effect.
	/// </summary>
	public class DeviceChunkDrawText : DeviceChunk
	{
		public string Text;
		public HtColor Color;
		internal DrawTextDeco Deco;
		// The decoration does not run on from the chunk before (it changed there).
		public bool DecoStop;
		public DrawTextEffect Effect;
		public int EffectAmount;
		public HtColor EffectColor;
		public bool PrevIsWord;

		protected internal override void OnAcquire()
		{
			base.OnAcquire();
			Text = string.Empty;
			Color = HtEngine.DefaultColor;
			Deco = DrawTextDeco.None;
			DecoStop = false;
			Effect = DrawTextEffect.None;
			EffectAmount = 0;
			EffectColor = HtEngine.DefaultColor;
			PrevIsWord = false;
		}

		internal override void Draw(HtDevice device, GameObject parent)
		{
			device.DrawText(this, parent);
		}

		/// <summary>
		/// Whether next can be drawn as part of this chunk: the same look, under the same object.
		/// </summary>
		internal bool CanMerge(DeviceChunkDrawText next)
		{
			return next.Font == Font && next.Color == Color && next.Deco == Deco && !next.DecoStop
				&& next.Effect == Effect && next.EffectAmount == EffectAmount && next.EffectColor == EffectColor
				&& next.parentObject == parentObject && next.Depth == Depth && next.Id == Id
				&& Text != "\n" && next.Text != "\n";
		}

		public override string ToString()
		{
			return "text \"" + Text + "\" " + Rect;
		}
	}
}
