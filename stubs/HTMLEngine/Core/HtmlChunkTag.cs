// Part of the stand-in for the HTMLEngine library.
using System;
using System.Collections.Generic;

namespace HTMLEngine.Core
{
	/// <summary>
	/// One tag of the markup: its name, whether it is an end tag or stands alone (&lt;br/&gt;), and
	/// its attributes, looked up without regard to case.
	/// </summary>
	public class HtmlChunkTag
	{
		private readonly Dictionary<string, string> m_attrs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public string Tag { get; internal set; }
		public bool IsSingle { get; internal set; }
		public bool IsClosing { get; internal set; }

		/// <summary>
		/// The attribute's value, or null when the tag does not have it.
		/// </summary>
		public string GetAttr(string name)
		{
			string value;
			return m_attrs.TryGetValue(name, out value) ? value : null;
		}

		internal void SetAttr(string name, string value)
		{
			m_attrs[name] = value;
		}

		public override string ToString()
		{
			string s = "<" + (IsClosing ? "/" : string.Empty) + Tag;
			foreach (KeyValuePair<string, string> pair in m_attrs)
			{
				s += " " + pair.Key + "=\"" + pair.Value + "\"";
			}
			return s + (IsSingle ? "/>" : ">");
		}
	}
}
