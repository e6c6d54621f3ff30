// Part of the stand-in for the HTMLEngine library.
using System.Collections.Generic;

namespace HTMLEngine.Core
{
	/// <summary>
	/// One line of a page: chunks side by side from the left, as wide as the room it was given.
	/// Width is the room taken so far (0 for an empty line), Height the tallest chunk (or more, when
	/// set), Y the line's top from the page top.
	/// </summary>
	public class DeviceChunkLine : PoolableObject
	{
		internal readonly List<DeviceChunk> m_chunks = new List<DeviceChunk>();

		public int Y;
		public int Height;
		public bool IsFull;

		// The room the line was given and how its chunks are placed in it.
		internal int m_availWidth;
		internal TextAlign m_align;
		internal VertAlign m_valign;
		private int m_width;

		public int Width
		{
			get { return m_width; }
		}

		public List<DeviceChunk> Chunks
		{
			get { return m_chunks; }
		}

		protected internal override void OnAcquire()
		{
			m_chunks.Clear();
			Y = 0;
			Height = 0;
			IsFull = false;
			m_availWidth = 0;
			m_width = 0;
			m_align = TextAlign.Left;
			m_valign = VertAlign.Top;
		}

		protected internal override void OnRelease()
		{
			for (int i = 0; i < m_chunks.Count; i++)
			{
				m_chunks[i].Dispose();
			}
			m_chunks.Clear();
		}

		/// <summary>
		/// Puts the chunk at the end of the line, after a word space when prevIsWord and the line
		/// already holds something. False, leaving the line as it was, when the line is full or the
		/// chunk does not fit in the room left.
		/// </summary>
		public bool AddChunk(DeviceChunk chunk, bool prevIsWord)
		{
			if (IsFull || chunk == null)
			{
				return false;
			}
			int space = 0;
			if (prevIsWord && m_chunks.Count > 0 && chunk is DeviceChunkDrawText && chunk.Font != null)
			{
				space = chunk.Font.Measure(" ").Width;
			}
			if (m_width + space + chunk.Rect.Width > m_availWidth)
			{
				return false;
			}
			chunk.m_spaceBefore = space;
			chunk.Rect.X = m_width + space;
			chunk.Rect.Y = Y;
			m_width += space + chunk.Rect.Width;
			if (chunk.Rect.Height > Height)
			{
				Height = chunk.Rect.Height;
			}
			m_chunks.Add(chunk);
			return true;
		}

		/// <summary>
		/// Places the chunks by the line's alignment: across the room the line was given, and each
		/// within the line's height.
		/// </summary>
		internal void Layout()
		{
			m_width = 0;
			for (int i = 0; i < m_chunks.Count; i++)
			{
				DeviceChunk c = m_chunks[i];
				m_width += c.m_spaceBefore + c.Rect.Width;
				if (c.Rect.Height > Height)
				{
					Height = c.Rect.Height;
				}
			}
			int x = 0;
			int room = m_availWidth - m_width;
			if (room > 0)
			{
				if (m_align == TextAlign.Right)
				{
					x = room;
				}
				else if (m_align == TextAlign.Center)
				{
					x = room / 2;
				}
			}
			for (int i = 0; i < m_chunks.Count; i++)
			{
				DeviceChunk c = m_chunks[i];
				x += c.m_spaceBefore;
				c.Rect.X = x;
				x += c.Rect.Width;
				int dy = 0;
				if (m_valign == VertAlign.Middle)
				{
					dy = (Height - c.Rect.Height) / 2;
				}
				else if (m_valign == VertAlign.Bottom)
				{
					dy = Height - c.Rect.Height;
				}
				c.Rect.Y = Y + dy;
			}
		}

		/// <summary>
		/// Joins neighbouring text chunks of the same look into one (keeping the word space between
		/// them in the text).
		/// </summary>
		internal void MergeTextChunks()
		{
			int i = 0;
			while (i + 1 < m_chunks.Count)
			{
				DeviceChunkDrawText a = m_chunks[i] as DeviceChunkDrawText;
				DeviceChunkDrawText b = m_chunks[i + 1] as DeviceChunkDrawText;
				if (a != null && b != null && a.CanMerge(b))
				{
					string gap = b.m_spaceBefore > 0 ? " " : string.Empty;
					a.Text = a.Text + gap + b.Text;
					a.Rect.Width += b.m_spaceBefore + b.Rect.Width;
					if (b.Rect.Height > a.Rect.Height)
					{
						a.Rect.Height = b.Rect.Height;
					}
					m_chunks.RemoveAt(i + 1);
					b.Dispose();
				}
				else
				{
					i++;
				}
			}
		}

		public override string ToString()
		{
			return string.Format("line y={0} h={1} w={2}/{3} chunks={4}", Y, Height, m_width, m_availWidth, m_chunks.Count);
		}
	}
}
