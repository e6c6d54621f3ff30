// Part of the stand-ins for the device SDKs (Prime31 store/social plugins, NativeX, Supersonic,
// MobileAppTracker, Google Play expansion files): the log of the calls they were given.
using System.Collections.Generic;

public static class SdkCalls
{
	private static readonly List<string> s_calls = new List<string>();

	// Every call an SDK stand-in received, oldest first, as "Class.method(arg, ...)".
	public static IList<string> Calls
	{
		get
		{
			lock (s_calls)
			{
				return s_calls.ToArray();
			}
		}
	}

	public static void Clear()
	{
		lock (s_calls)
		{
			s_calls.Clear();
		}
	}

	internal static void Record(string call, params object[] args)
	{
		string[] parts = new string[args.Length];
		for (int i = 0; i < args.Length; i++)
		{
			parts[i] = Describe(args[i]);
		}
		string entry = call + "(" + string.Join(", ", parts) + ")";
		lock (s_calls)
		{
			s_calls.Add(entry);
		}
		UnityEngine.Debug.Log("[sdk stand-in] " + entry);
	}

	private static string Describe(object value)
	{
		if (value == null)
		{
			return "null";
		}
		if (value is string)
		{
			return "\"" + value + "\"";
		}
		System.Collections.IEnumerable list = value as System.Collections.IEnumerable;
		if (list != null)
		{
			List<string> items = new List<string>();
			foreach (object item in list)
			{
				items.Add(Describe(item));
			}
			return "[" + string.Join(", ", items) + "]";
		}
		return value.ToString();
	}
}
