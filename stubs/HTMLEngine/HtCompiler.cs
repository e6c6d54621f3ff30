// Part of the stand-in for the HTMLEngine library.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using HTMLEngine.Core;
using UnityEngine;

namespace HTMLEngine
{
	/// <summary>
	/// Compiles one page. Compile parses the markup into tags and text and hands each, in order, to
	/// the page parser set in m_parserContainer (its static didStartElement, didEndElement and
	/// foundCharacters), which builds the page's objects. Those lay themselves out into d.Lines;
	/// MergeSameTextChunks, UpdateHeight and Draw then finish the lines and draw them through the
	/// registered device.
	/// </summary>
	public class HtCompiler : PoolableObject
	{
		// Elements that never have an end tag, even when written without "/>".
		private static readonly HashSet<string> s_voidTags = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "br", "img", "hr" };

		private readonly DeviceChunkCollection m_d = new DeviceChunkCollection();
		private readonly ReaderDelegate[] m_steps;
		private PageParserBridge m_bridge;
		private bool m_hadText;
		private bool m_pendingSpace;

		/// <summary>
		/// The page parser the compiler reports tags and text to.
		/// </summary>
		public object m_parserContainer;

		public HtCompiler()
		{
			m_steps = new ReaderDelegate[] { ReadComment, ReadDeclaration, ReadEndTag, ReadStartTag, ReadText };
		}

		public DeviceChunkCollection d
		{
			get { return m_d; }
		}

		/// <summary>
		/// The width the page was compiled for.
		/// </summary>
		public int Width { get; private set; }

		protected internal override void OnAcquire()
		{
			m_d.Clear();
			m_parserContainer = null;
			Width = 0;
		}

		protected internal override void OnRelease()
		{
			m_d.Clear();
			m_parserContainer = null;
			m_bridge = null;
		}

		/// <summary>
		/// Drops what was compiled before, then reads the markup and reports it to the page parser.
		/// </summary>
		public void Compile(string html, int width)
		{
			m_d.Clear();
			Width = width;
			m_hadText = false;
			m_pendingSpace = false;
			m_bridge = PageParserBridge.For(m_parserContainer);
			if (m_bridge == null)
			{
				HtEngine.Log(HtLogLevel.Warning, "HtCompiler.Compile: no page parser to report to");
			}
			else
			{
				m_bridge.GiveDefaultFont(m_parserContainer);
			}

			Reader reader = new Reader(html);
			while (!reader.IsEof)
			{
				for (int i = 0; i < m_steps.Length; i++)
				{
					if (m_steps[i](reader))
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Joins neighbouring text chunks of the same look on each line.
		/// </summary>
		public void MergeSameTextChunks()
		{
			List<DeviceChunkLine> lines = m_d.Lines;
			for (int i = 0; i < lines.Count; i++)
			{
				lines[i].MergeTextChunks();
			}
		}

		/// <summary>
		/// Places every line's chunks and sets d.Height to the bottom of the lowest line.
		/// </summary>
		public void UpdateHeight()
		{
			int height = 0;
			List<DeviceChunkLine> lines = m_d.Lines;
			for (int i = 0; i < lines.Count; i++)
			{
				DeviceChunkLine line = lines[i];
				line.Layout();
				height = Mathf.Max(height, line.Y + line.Height);
			}
			m_d.Height = height;
		}

		/// <summary>
		/// Draws every chunk through the registered device, under the chunk's own parent object or
		/// else under parent. Chunks drawn before are moved to their place, not drawn again; the
		/// drawn objects are kept by the UI, so the time step has nothing to advance.
		/// </summary>
		public void Draw(float deltaTime, GameObject parent)
		{
			HtDevice device = HtEngine.Device;
			if (device == null)
			{
				HtEngine.Log(HtLogLevel.Error, "HtCompiler.Draw: no device registered");
				return;
			}
			List<DeviceChunkLine> lines = m_d.Lines;
			for (int i = 0; i < lines.Count; i++)
			{
				DeviceChunkLine line = lines[i];
				line.Layout();
				for (int j = 0; j < line.m_chunks.Count; j++)
				{
					line.m_chunks[j].Draw(device, parent);
				}
			}
		}

		// <!-- comment -->
		private bool ReadComment(Reader reader)
		{
			if (!reader.StartsWith("<!--"))
			{
				return false;
			}
			reader.SkipPast("-->");
			return true;
		}

		// <!DOCTYPE ...> and <?xml ...?>
		private bool ReadDeclaration(Reader reader)
		{
			if (reader.Peek() != '<' || (reader.Peek(1) != '!' && reader.Peek(1) != '?'))
			{
				return false;
			}
			reader.SkipPast(">");
			return true;
		}

		private bool ReadEndTag(Reader reader)
		{
			if (reader.Peek() != '<' || reader.Peek(1) != '/' || !Reader.IsNameChar(reader.Peek(2)))
			{
				return false;
			}
			reader.Read();
			reader.Read();
			HtmlChunkTag tag = new HtmlChunkTag();
			tag.Tag = reader.ReadName();
			tag.IsClosing = true;
			reader.SkipPast(">");
			if (m_bridge != null)
			{
				m_bridge.EndElement(tag, m_parserContainer);
			}
			return true;
		}

		private bool ReadStartTag(Reader reader)
		{
			if (reader.Peek() != '<' || !char.IsLetter(reader.Peek(1)))
			{
				return false;
			}
			reader.Read();
			HtmlChunkTag tag = new HtmlChunkTag();
			tag.Tag = reader.ReadName();
			while (true)
			{
				reader.SkipWhiteSpace();
				char c = reader.Peek();
				if (reader.IsEof)
				{
					break;
				}
				if (c == '>')
				{
					reader.Read();
					break;
				}
				if (c == '/' && reader.Peek(1) == '>')
				{
					reader.Read();
					reader.Read();
					tag.IsSingle = true;
					break;
				}
				string name = reader.ReadName();
				if (name.Length == 0)
				{
					// A stray character inside the tag.
					reader.Read();
					continue;
				}
				reader.SkipWhiteSpace();
				string value = string.Empty;
				if (reader.Peek() == '=')
				{
					reader.Read();
					reader.SkipWhiteSpace();
					char quote = reader.Peek();
					if (quote == '"' || quote == '\'')
					{
						reader.Read();
						value = reader.ReadUntil(ch => ch == quote);
						reader.Read();
					}
					else
					{
						value = reader.ReadUntil(ch => char.IsWhiteSpace(ch) || ch == '>' || (ch == '/' && reader.Peek(1) == '>'));
					}
				}
				tag.SetAttr(name, DecodeEntities(value));
			}
			if (s_voidTags.Contains(tag.Tag))
			{
				tag.IsSingle = true;
			}
			if (m_bridge != null)
			{
				m_bridge.StartElement(tag, m_parserContainer, m_hadText && m_pendingSpace);
			}
			return true;
		}

		/// <summary>
		/// Text up to the next tag. It follows a word (prevIsString) when there was text before it
		/// and white space between the two.
		/// </summary>
		private bool ReadText(Reader reader)
		{
			int start = reader.Position;
			StringBuilder raw = new StringBuilder();
			// A '<' that starts no tag is text.
			raw.Append(reader.Read());
			while (!reader.IsEof && !StartsMarkup(reader))
			{
				raw.Append(reader.Read());
			}
			string text = DecodeEntities(raw.ToString());
			string trimmed = text.Trim();
			if (trimmed.Length == 0)
			{
				m_pendingSpace |= text.Length > 0;
				return reader.Position > start;
			}
			bool prevIsString = m_hadText && (m_pendingSpace || char.IsWhiteSpace(text[0]));
			m_hadText = true;
			m_pendingSpace = char.IsWhiteSpace(text[text.Length - 1]);
			if (m_bridge != null)
			{
				m_bridge.FoundCharacters(text, m_parserContainer, prevIsString);
			}
			return true;
		}

		private static bool StartsMarkup(Reader reader)
		{
			if (reader.Peek() != '<')
			{
				return false;
			}
			char c = reader.Peek(1);
			return char.IsLetter(c) || c == '!' || c == '?' || (c == '/' && Reader.IsNameChar(reader.Peek(2)));
		}

		private static string DecodeEntities(string s)
		{
			if (s.IndexOf('&') < 0)
			{
				return s;
			}
			StringBuilder sb = new StringBuilder(s.Length);
			int i = 0;
			while (i < s.Length)
			{
				int semi = s[i] == '&' ? s.IndexOf(';', i) : -1;
				if (semi > i + 1 && semi - i <= 10)
				{
					string name = s.Substring(i + 1, semi - i - 1);
					string decoded = null;
					switch (name)
					{
					case "amp": decoded = "&"; break;
					case "lt": decoded = "<"; break;
					case "gt": decoded = ">"; break;
					case "quot": decoded = "\""; break;
					case "apos": decoded = "'"; break;
					case "nbsp": decoded = " "; break;
					default:
						int code;
						if (name.Length > 1 && name[0] == '#')
						{
							bool hex = name[1] == 'x' || name[1] == 'X';
							if (hex ? int.TryParse(name.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out code)
							        : int.TryParse(name.Substring(1), out code))
							{
								if (code > 0 && code <= 0x10FFFF)
								{
									decoded = char.ConvertFromUtf32(code);
								}
							}
						}
						break;
					}
					if (decoded != null)
					{
						sb.Append(decoded);
						i = semi + 1;
						continue;
					}
				}
				sb.Append(s[i]);
				i++;
			}
			return sb.ToString();
		}

		/// <summary>
		/// Reaches the page parser, a game class this library cannot name: its static
		/// didStartElement(HtmlChunkTag, parser, bool), didEndElement(HtmlChunkTag, parser) and
		/// foundCharacters(string, parser, bool), found by name as the engine finds messages, and
		/// the DefaultFont of its page container (m_container).
		/// </summary>
		private sealed class PageParserBridge
		{
			private static readonly Dictionary<Type, PageParserBridge> s_bridges = new Dictionary<Type, PageParserBridge>();
			private const BindingFlags StaticFlags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
			private const BindingFlags InstanceFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

			private MethodInfo m_start;
			private MethodInfo m_end;
			private MethodInfo m_text;
			private FieldInfo m_container;

			internal static PageParserBridge For(object parser)
			{
				if (parser == null)
				{
					return null;
				}
				Type type = parser.GetType();
				PageParserBridge bridge;
				if (!s_bridges.TryGetValue(type, out bridge))
				{
					bridge = new PageParserBridge();
					bridge.m_start = type.GetMethod("didStartElement", StaticFlags, null, new[] { typeof(HtmlChunkTag), type, typeof(bool) }, null);
					bridge.m_end = type.GetMethod("didEndElement", StaticFlags, null, new[] { typeof(HtmlChunkTag), type }, null);
					bridge.m_text = type.GetMethod("foundCharacters", StaticFlags, null, new[] { typeof(string), type, typeof(bool) }, null);
					bridge.m_container = type.GetField("m_container", InstanceFlags);
					s_bridges[type] = bridge;
				}
				return bridge;
			}

			/// <summary>
			/// A page container without a default font gets the engine's, since the page's font
			/// and text classes measure with it.
			/// </summary>
			internal void GiveDefaultFont(object parser)
			{
				object container = m_container != null ? m_container.GetValue(parser) : null;
				if (container == null)
				{
					return;
				}
				PropertyInfo prop = container.GetType().GetProperty("DefaultFont", InstanceFlags);
				if (prop != null && prop.PropertyType == typeof(HtFont) && prop.CanWrite && prop.GetValue(container) == null)
				{
					prop.SetValue(container, HtEngine.DefaultFont);
				}
			}

			internal void StartElement(HtmlChunkTag tag, object parser, bool prevIsString)
			{
				Call(m_start, tag, parser, prevIsString);
			}

			internal void EndElement(HtmlChunkTag tag, object parser)
			{
				Call(m_end, tag, parser);
			}

			internal void FoundCharacters(string text, object parser, bool prevIsString)
			{
				Call(m_text, text, parser, prevIsString);
			}

			private static void Call(MethodInfo method, params object[] args)
			{
				if (method == null)
				{
					return;
				}
				try
				{
					method.Invoke(null, args);
				}
				catch (TargetInvocationException ex)
				{
					ExceptionDispatchInfo.Capture(ex.InnerException ?? ex).Throw();
				}
			}
		}
	}
}
