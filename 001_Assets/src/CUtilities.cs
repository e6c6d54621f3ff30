using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// Helpers shared by the whole client: finding and switching objects in a tree, wiring buttons to
/// their page, the %@ / %d string formatting of the text tables, colour strings, the chat filter
/// and the build settings.
/// </summary>
public static class CUtilities
{
	// The one setting that points the client at its servers. Every address the client uses is
	// built from it.
	public const string SERVER_ROOT_SETTING = "GAME_SERVER_ROOT";
	private const string DEFAULT_SERVER_ROOT = "http://127.0.0.1:14250/";

	private const string FILTERED_WORDS_FILE = "filtered_words.txt";

	// The build's environment is a setting; a build made for no other environment is Prod.
	public const string TARGET_ENVIRONMENT_SETTING = "GAME_TARGET_ENVIRONMENT";
	internal const string TARGET_BUILD_VERSION = "1.0.0";

	internal static int downloadPercentage;
	internal static bool NativeXSupported;

	private static List<string> m_filteredWords;

	/// <summary>
	/// The patch and web root, always ending in '/'.
	/// </summary>
	internal static string PATCH_SERVER_ROOT
	{
		get
		{
			string root = Environment.GetEnvironmentVariable(SERVER_ROOT_SETTING);
			if (string.IsNullOrEmpty(root))
			{
				root = DEFAULT_SERVER_ROOT;
			}
			if (!root.EndsWith("/"))
			{
				root += "/";
			}
			return root;
		}
	}

	/// <summary>
	/// The environment the build was made for: Prod unless the setting names Test or Beta.
	/// </summary>
	internal static TargetEnvironment TARGET_ENVIRONMENT
	{
		get
		{
			TargetEnvironment environment;
			if (!Enum.TryParse(Environment.GetEnvironmentVariable(TARGET_ENVIRONMENT_SETTING), true, out environment) || !Enum.IsDefined(typeof(TargetEnvironment), environment) || environment == TargetEnvironment.Unknown)
			{
				environment = TargetEnvironment.Prod;
			}
			return environment;
		}
	}

	#region Objects

	/// <summary>
	/// Depth-first search below the object for a child of that name, inactive children included.
	/// A direct child is found before a deeper one.
	/// </summary>
	public static GameObject RecursiveFind(this GameObject root, string name)
	{
		if (root == null)
		{
			return null;
		}
		Transform child = root.transform.Find(name);
		if (child != null)
		{
			return child.gameObject;
		}
		for (int i = 0; i < root.transform.childCount; i++)
		{
			GameObject found = RecursiveFind(root.transform.GetChild(i).gameObject, name);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	public static void SetActiveRecursively(GameObject root, bool state)
	{
		if (root == null)
		{
			return;
		}
		for (int i = 0; i < root.transform.childCount; i++)
		{
			SetActiveRecursively(root.transform.GetChild(i).gameObject, state);
		}
		root.SetActive(state);
	}

	public static void SetLayerRecursively(GameObject root, int layer)
	{
		if (root == null)
		{
			return;
		}
		root.layer = layer;
		for (int i = 0; i < root.transform.childCount; i++)
		{
			SetLayerRecursively(root.transform.GetChild(i).gameObject, layer);
		}
	}

	/// <summary>
	/// Every button, toggle or clickable object under the handler's object reports its clicks to
	/// the handler's ButtonPressed. Calling it again does not add a second report.
	/// </summary>
	internal static void SetUpButtonManager(IButtonHandler handler)
	{
		GameObject root = handler.ButtonContainingObject;
		if (root == null)
		{
			return;
		}
		List<GameObject> buttons = new List<GameObject>();
		CollectButtons(root, buttons);
		SetUpNewButtons(handler, buttons);
	}

	internal static void SetUpNewButtons(IButtonHandler handler, List<GameObject> buttons)
	{
		for (int i = 0; i < buttons.Count; i++)
		{
			if (buttons[i] == null)
			{
				continue;
			}
			UIEventListener listener = UIEventListener.Get(buttons[i]);
			listener.onClick -= handler.ButtonPressed;
			listener.onClick += handler.ButtonPressed;
		}
	}

	private static void CollectButtons(GameObject obj, List<GameObject> buttons)
	{
		if (obj.GetComponent<UIButton>() != null || obj.GetComponent<UIToggle>() != null || obj.GetComponent<UIImageButton>() != null || obj.GetComponent<BoxCollider>() != null)
		{
			buttons.Add(obj);
		}
		for (int i = 0; i < obj.transform.childCount; i++)
		{
			CollectButtons(obj.transform.GetChild(i).gameObject, buttons);
		}
	}

	/// <summary>
	/// Renderers large enough to shade others cast shadows; small ones do not, so cheap devices
	/// skip most of the shadow work.
	/// </summary>
	internal static void scanForShadowCasters(GameObject root)
	{
		if (root == null)
		{
			return;
		}
		Renderer[] renderers = root.GetComponentsInChildren<Renderer>();
		for (int i = 0; i < renderers.Length; i++)
		{
			Vector3 size = renderers[i].bounds.size;
			renderers[i].castShadows = Mathf.Max(size.x, size.z) >= 4.0f || size.y >= 4.0f;
		}
	}

	/// <summary>
	/// The bounds of every renderer below the object together; zero-sized at the object's
	/// position when it has none.
	/// </summary>
	internal static Bounds getBounds(GameObject root)
	{
		Bounds bounds = new Bounds();
		bounds.center = root.transform.position;
		bool first = true;
		Renderer[] renderers = root.GetComponentsInChildren<Renderer>();
		for (int i = 0; i < renderers.Length; i++)
		{
			if (first)
			{
				bounds = renderers[i].bounds;
				first = false;
			}
			else
			{
				bounds.Encapsulate(renderers[i].bounds);
			}
		}
		return bounds;
	}

	#endregion

	#region Input and scrolling

	internal static bool isMobile()
	{
		return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
	}

	/// <summary>
	/// Index into Input.touches of the touch with that finger id, or -1 when no touch has it.
	/// </summary>
	internal static int getTouchWithFingerID(int fingerID)
	{
		Touch[] touches = Input.touches;
		for (int i = 0; i < touches.Length; i++)
		{
			if (touches[i].fingerId == fingerID)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Per-axis factor that keeps a drag to the axes the scroll view may move along.
	/// </summary>
	internal static Vector3 draggableScale(UIScrollView scrollView)
	{
		switch (scrollView.movement)
		{
			case UIScrollView.Movement.Vertical:
				return new Vector3(0f, 1f, 0f);
			case UIScrollView.Movement.Custom:
				return new Vector3(scrollView.customMovement.x, scrollView.customMovement.y, 0f);
			default:
				return new Vector3(1f, 1f, 0f);
		}
	}

	internal static void ManualDrag(UIScrollView scrollView, Vector2 delta)
	{
		UIControllableDragPanel panel = scrollView as UIControllableDragPanel;
		if (panel != null)
		{
			panel.ManualDrag(delta);
			return;
		}
		if (scrollView.enabled && NGUITools.GetActive(scrollView.gameObject))
		{
			Vector3 move = delta;
			move = scrollView.transform.InverseTransformDirection(move);
			move.Scale(draggableScale(scrollView));
			move = scrollView.transform.TransformDirection(move);
			scrollView.MoveAbsolute(move);
		}
	}

	#endregion

	#region Maths

	/// <summary>
	/// Unit direction on the ground plane for an angle about Y in degrees; 0 faces +Z.
	/// </summary>
	internal static Vector3 GetDirectionFromYAngle(float angle)
	{
		float radians = angle * Mathf.PI / 180f;
		return new Vector3(Mathf.Sin(radians), 0f, Mathf.Cos(radians));
	}

	/// <summary>
	/// Maps value from the range [fromMin, fromMax] to [toMin, toMax].
	/// </summary>
	internal static float ConvertToRange(float fromMin, float fromMax, float toMin, float toMax, float value)
	{
		if (fromMax == fromMin)
		{
			return toMin;
		}
		return toMin + (value - fromMin) * (toMax - toMin) / (fromMax - fromMin);
	}

	#endregion

	#region Strings

	/// <summary>
	/// Fills the text tables' place holders in order: %@ and %s take any value, %d and %i a whole
	/// number, %f (with an optional precision such as %.1f) a number; %% is a percent sign. Missing
	/// arguments leave the place holder as it is.
	/// </summary>
	internal static string CreateFormattedString(string format, params object[] args)
	{
		return Format(format, null, args);
	}

	/// <summary>
	/// As CreateFormattedString, with each value written in the colour tag given. The colour of the
	/// last value stays open for the caller to close.
	/// </summary>
	internal static string CreateFormattedColouredString(string format, string colour, params object[] args)
	{
		return Format(format, colour, args);
	}

	private static string Format(string format, string colour, object[] args)
	{
		if (format == null)
		{
			return string.Empty;
		}
		if (args == null)
		{
			args = new object[] { null };
		}
		StringBuilder sb = new StringBuilder();
		int argIndex = 0;
		int i = 0;
		while (i < format.Length)
		{
			char c = format[i];
			if (c != '%' || i + 1 >= format.Length)
			{
				sb.Append(c);
				i++;
				continue;
			}
			if (format[i + 1] == '%')
			{
				sb.Append('%');
				i += 2;
				continue;
			}
			int j = i + 1;
			int precision = -1;
			if (format[j] == '.')
			{
				int k = j + 1;
				while (k < format.Length && char.IsDigit(format[k]))
				{
					k++;
				}
				if (k > j + 1)
				{
					precision = int.Parse(format.Substring(j + 1, k - j - 1), CultureInfo.InvariantCulture);
				}
				j = k;
			}
			while (j < format.Length && format[j] == 'l')
			{
				j++;
			}
			if (j >= format.Length || "@sdifu".IndexOf(format[j]) < 0 || argIndex >= args.Length)
			{
				sb.Append(c);
				i++;
				continue;
			}
			string value = FormatValue(args[argIndex], format[j], precision);
			argIndex++;
			if (colour != null)
			{
				sb.Append(colour).Append(value);
				if (argIndex < args.Length)
				{
					sb.Append("[-]");
				}
			}
			else
			{
				sb.Append(value);
			}
			i = j + 1;
		}
		return sb.ToString();
	}

	private static string FormatValue(object arg, char type, int precision)
	{
		if (arg == null)
		{
			return "(null)";
		}
		switch (type)
		{
			case 'd':
			case 'i':
			case 'u':
				if (arg is float || arg is double)
				{
					return ((long)Convert.ToDouble(arg, CultureInfo.InvariantCulture)).ToString(CultureInfo.InvariantCulture);
				}
				break;
			case 'f':
				if (arg is IConvertible && !(arg is string))
				{
					double number = Convert.ToDouble(arg, CultureInfo.InvariantCulture);
					return number.ToString("F" + (precision < 0 ? 6 : precision), CultureInfo.InvariantCulture);
				}
				break;
		}
		IFormattable formattable = arg as IFormattable;
		if (formattable != null)
		{
			return formattable.ToString(null, CultureInfo.InvariantCulture);
		}
		return arg.ToString();
	}

	/// <summary>
	/// The name without the marks put in front of it: bracketed tags such as "[GM]" and leading
	/// symbols.
	/// </summary>
	internal static string GetNameNoPrefixes(string name)
	{
		if (name == null)
		{
			return null;
		}
		string result = name.Trim();
		bool changed = true;
		while (changed && result.Length > 0)
		{
			changed = false;
			if (result[0] == '[')
			{
				int close = result.IndexOf(']');
				if (close > 0)
				{
					result = result.Substring(close + 1).TrimStart();
					changed = true;
				}
			}
			else if (!char.IsLetterOrDigit(result[0]))
			{
				result = result.Substring(1).TrimStart();
				changed = true;
			}
		}
		return result;
	}

	/// <summary>
	/// Masked textures come as two files from one base name: the mask and the colour (RGB) part.
	/// </summary>
	internal static string getMaskName(string textureName)
	{
		return AddTextureSuffix(textureName, "_mask");
	}

	internal static string getRGBName(string textureName)
	{
		return AddTextureSuffix(textureName, "_rgb");
	}

	private static string AddTextureSuffix(string textureName, string suffix)
	{
		if (string.IsNullOrEmpty(textureName))
		{
			return textureName;
		}
		string extension = Path.GetExtension(textureName);
		if (string.IsNullOrEmpty(extension))
		{
			return textureName + suffix;
		}
		return textureName.Substring(0, textureName.Length - extension.Length) + suffix + extension;
	}

	/// <summary>
	/// The text as it is shown. With the filter on, every listed word standing on its own (any
	/// case, inside colour tags or not) is replaced by as many '*'; with it off the text is
	/// unchanged. A missing text is empty.
	/// </summary>
	internal static string GetFilteredString(string text, bool profanityFilter)
	{
		if (text == null)
		{
			return string.Empty;
		}
		if (!profanityFilter)
		{
			return text;
		}
		List<string> words = GetFilteredWords();
		if (words.Count == 0)
		{
			return text;
		}
		char[] result = text.ToCharArray();
		string lower = text.ToLowerInvariant();
		for (int w = 0; w < words.Count; w++)
		{
			string word = words[w];
			int index = lower.IndexOf(word, StringComparison.Ordinal);
			while (index >= 0)
			{
				int end = index + word.Length;
				bool startsWord = index == 0 || !char.IsLetterOrDigit(lower[index - 1]);
				bool endsWord = end >= lower.Length || !char.IsLetterOrDigit(lower[end]);
				if (startsWord && endsWord)
				{
					for (int i = index; i < end; i++)
					{
						result[i] = '*';
					}
				}
				index = lower.IndexOf(word, index + 1, StringComparison.Ordinal);
			}
		}
		return new string(result);
	}

	/// <summary>
	/// The filter's word list, one word a line, read once from the text data.
	/// </summary>
	private static List<string> GetFilteredWords()
	{
		if (m_filteredWords != null)
		{
			return m_filteredWords;
		}
		List<string> words = new List<string>();
		TextAsset asset = ResourceLocator.LoadTextAssetImmediately(FILTERED_WORDS_FILE);
		if (asset != null)
		{
			using (StringReader reader = new StringReader(asset.text))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					line = line.Trim().ToLowerInvariant();
					if (line.Length > 0)
					{
						words.Add(line);
					}
				}
			}
		}
		m_filteredWords = words;
		return m_filteredWords;
	}

	#endregion

	#region Colours

	/// <summary>
	/// The colour as an NGUI colour tag, "[RRGGBB]".
	/// </summary>
	internal static string ColorToRGB(Color32 colour)
	{
		return "[" + colour.r.ToString("X2") + colour.g.ToString("X2") + colour.b.ToString("X2") + "]";
	}

	internal static string ColorToRGB(Color colour)
	{
		return ColorToRGB((Color32)colour);
	}

	/// <summary>
	/// Reads "RRGGBB" or "RRGGBBAA", with or without the tag brackets or a '#'. Anything else is
	/// white.
	/// </summary>
	internal static Color hexStringToColor(string hex)
	{
		if (hex == null)
		{
			return Color.white;
		}
		hex = hex.Trim().Trim('[', ']').TrimStart('#');
		if (hex.Length != 6 && hex.Length != 8)
		{
			return Color.white;
		}
		int value;
		float[] channels = new float[] { 1f, 1f, 1f, 1f };
		for (int i = 0; i < hex.Length / 2; i++)
		{
			if (!int.TryParse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
			{
				return Color.white;
			}
			channels[i] = value / 255f;
		}
		return new Color(channels[0], channels[1], channels[2], channels[3]);
	}

	#endregion

	#region Logging and quitting

	internal static void logDebug(object message)
	{
		Debug.Log(message == null ? "null" : message.ToString());
	}

	internal static void logDebugError(string message)
	{
		Debug.LogError(message);
	}

	internal static void QuitGame()
	{
		Application.Quit();
	}

	#endregion
}
