// Part of the stand-in for the HTMLEngine library.
using System.Collections.Generic;

namespace HTMLEngine.Core
{
	/// <summary>
	/// The lines a page is laid out in, and the helpers that make chunks and lines.
	/// </summary>
	public class DeviceChunkCollection
	{
		public readonly List<DeviceChunkLine> Lines = new List<DeviceChunkLine>();

		/// <summary>
		/// The page's height: the bottom of its lowest line (see HtCompiler.UpdateHeight).
		/// </summary>
		public int Height;

		/// <summary>
		/// Gives the lines and their chunks back to their pools.
		/// </summary>
		internal void Clear()
		{
			for (int i = 0; i < Lines.Count; i++)
			{
				Lines[i].Dispose();
			}
			Lines.Clear();
			Height = 0;
		}

		/// <summary>
		/// A text chunk measured in its font (the default font when it has none).
		/// </summary>
		internal static DeviceChunkDrawText AcquireDeviceChunkDrawText(string id, string text, HtFont font, HtColor color, DrawTextDeco deco, bool decoStop, bool prevIsWord)
		{
			DeviceChunkDrawText chunk = OP<DeviceChunkDrawText>.Acquire();
			chunk.Id = id;
			chunk.Text = text ?? string.Empty;
			chunk.Font = font ?? HtEngine.DefaultFont;
			chunk.Color = color;
			chunk.Deco = deco;
			chunk.DecoStop = decoStop;
			chunk.PrevIsWord = prevIsWord;
			if (chunk.Font != null)
			{
				HtSize size = chunk.Font.Measure(chunk.Text);
				chunk.Rect.Width = size.Width;
				chunk.Rect.Height = size.Height;
			}
			return chunk;
		}

		internal static DeviceChunkDrawText AcquireDeviceChunkDrawTextEffect(string id, string text, HtFont font, HtColor color, DrawTextDeco deco, bool decoStop, DrawTextEffect effect, int effectAmount, HtColor effectColor, bool prevIsWord)
		{
			DeviceChunkDrawText chunk = AcquireDeviceChunkDrawText(id, text, font, color, deco, decoStop, prevIsWord);
			chunk.Effect = effect;
			chunk.EffectAmount = effectAmount;
			chunk.EffectColor = effectColor;
			return chunk;
		}

		/// <summary>
		/// Places the line's chunks by these alignments, which the line keeps.
		/// </summary>
		internal static void FinishLine(DeviceChunkLine line, TextAlign align, VertAlign valign)
		{
			if (line == null)
			{
				return;
			}
			line.m_align = align;
			line.m_valign = valign;
			line.Layout();
		}

		/// <summary>
		/// Finishes line (when there is one) with these alignments and gives a new, empty line
		/// below it, width wide, which keeps them too until it is finished itself. The caller adds
		/// the new line to its list.
		/// </summary>
		internal static DeviceChunkLine SoftNewLine(DeviceChunkLine line, int width, TextAlign align, VertAlign valign)
		{
			DeviceChunkLine next = OP<DeviceChunkLine>.Acquire();
			if (line != null)
			{
				FinishLine(line, align, valign);
				next.Y = line.Y + line.Height;
			}
			next.m_availWidth = width;
			next.m_align = align;
			next.m_valign = valign;
			return next;
		}
	}
}
