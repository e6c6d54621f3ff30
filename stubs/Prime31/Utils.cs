// Stand-in for Utils of the Prime31 core library (P31RestKit): logObject writes a parsed JSON value
// (dictionaries, lists, strings, numbers) to the engine's log.
using System.Collections;
using System.Text;

namespace Prime31
{
	public static class Utils
	{
		public static void logObject(object obj)
		{
			StringBuilder text = new StringBuilder();
			Append(text, obj, string.Empty);
			UnityEngine.Debug.Log(text.ToString());
		}

		private static void Append(StringBuilder text, object obj, string indent)
		{
			IDictionary dictionary = obj as IDictionary;
			IEnumerable list = obj as IEnumerable;
			if (obj == null)
			{
				text.Append("null");
			}
			else if (dictionary != null)
			{
				text.Append("{\n");
				foreach (DictionaryEntry entry in dictionary)
				{
					text.Append(indent).Append("  ").Append(entry.Key).Append(": ");
					Append(text, entry.Value, indent + "  ");
					text.Append('\n');
				}
				text.Append(indent).Append('}');
			}
			else if (!(obj is string) && list != null)
			{
				text.Append("[\n");
				foreach (object item in list)
				{
					text.Append(indent).Append("  ");
					Append(text, item, indent + "  ");
					text.Append('\n');
				}
				text.Append(indent).Append(']');
			}
			else
			{
				text.Append(obj);
			}
		}
	}
}
