/*
 * Reports app sessions and game events to the MAT tracking SDK through MATBinding, but only when
 * the runtime platform passes SupportedPlatforms. Start initializes the binding, then on the first
 * run recorded in PlayerPrefs it sets the user id, flags the user as existing and measures a
 * session. Each later resume from pause measures another session. The static event methods, called
 * by game code, set the user id and name before measuring a named event. Every binding call sits
 * between begin and end debug log lines stamped with the local time.
 */
using System;
using System.Globalization;
using UnityEngine;
using MATSDK;

public class MobileAppTracker : MonoBehaviour
{
	/// <summary>
	/// PlayerPrefs key whose presence marks that Start has already done its first-run steps; only
	/// presence is checked, so the stored value does not matter.
	/// </summary>
	private const string INSTALLED_KEY = "CelticHeroesInstalled";
	private const string AdvertiserId = "YOUR_ADVERTISER_ID";
	private const string ConversionKey = "YOUR_CONVERSION_KEY";

	/// <summary>
	/// The platform check comes first so that Init, and every binding call after it, is skipped on
	/// unsupported platforms.
	/// </summary>
	void Start ()
	{
		if(!(SupportedPlatforms.IsRuntimePlatform(Application.platform)))
		{
			return;
		}

		DebugLog("MobileAppTracker Start() initNativeCode() begin");

		MATBinding.Init(AdvertiserId, ConversionKey);
		
		DebugLog("MobileAppTracker Start() initNativeCode() -end-");


		// Once the key exists, Start stops here after Init, so the user id, existing-user flag and
		// session steps run once per PlayerPrefs store.
		bool gameAlreadyInstalled = PlayerPrefs.HasKey(INSTALLED_KEY);
		DebugLog("MobileAppTracker check game installed: " + gameAlreadyInstalled);
		if(gameAlreadyInstalled)
		{
			return;
		}


		// The key is written before the binding calls that follow it.
		PlayerPrefs.SetString(INSTALLED_KEY, INSTALLED_KEY);
		TemplateSetUserId(SystemInfo.deviceUniqueIdentifier, "Start");

		string message = "MobileAppTracker setExistingUser(true)";
		DebugLogStart(message);
		MATBinding.SetExistingUser(true);
		DebugLogStopX(message);

		message = "MobileAppTracker measureSession()";
		DebugLogStart(message);
		MATBinding.MeasureSession();
		DebugLogStopX(message);
	}




	/// <summary>
	/// A false pauseStatus means the app is resuming, and each resume is measured as a new session.
	/// </summary>
	void OnApplicationPause(bool pauseStatus)
	{
		if(!pauseStatus)
		{
			MATBinding.MeasureSession();
		}
	}
	




	/// <summary>
	/// Like the event methods below, this takes the platform from the caller and does nothing when
	/// it is unsupported.
	/// </summary>
	internal static void LoginEvent(RuntimePlatform platform, string deviceId, string username)
	{
		if(!SupportedPlatforms.IsRuntimePlatform(platform))
		{
			return;
		}
		
		TemplateSetUserId(deviceId, "LoginEvent");
		TemplateSetUserName(username, "LoginEvent");
		TemplateMeasureAction("login", "LoginEvent");
	}


	internal static void RegisterEvent(RuntimePlatform platform, string deviceId, string username, Assets.Engine.Enums.Registration_Type whatRegistrationType)
	{
		if(!SupportedPlatforms.IsRuntimePlatform(platform))
		{
			return;
		}
		
		TemplateSetUserId(deviceId, "RegisterEvent");
		TemplateSetUserName(username, "RegisterEvent");
		
		// The enum is cast to its integer value and formatted with the invariant culture, so the
		// digits do not depend on locale; a member with value 2 becomes "2".
		int eventAttribute1 = (int)whatRegistrationType; 
		string strEventAttribute1 = eventAttribute1.ToString(CultureInfo.InvariantCulture);
		string message = "MobileAppTracker " + "RegisterEvent" + " setEventAttribute1('"  + strEventAttribute1 + "')";

		DebugLogStart(message);

		MATEvent registrationEvent = new MATEvent("registration");

		// Tag this event to show exactly which type of registration it was
		registrationEvent.attribute1 = strEventAttribute1; // int to string

		DebugLogStopX(message);

		TemplateMeasureAction(registrationEvent, "RegisterEvent");
	}


	internal static void LevelUpEvent(RuntimePlatform platform, string deviceId, string username)
	{
		if(!SupportedPlatforms.IsRuntimePlatform(platform))
		{
			return;
		}
		
		TemplateSetUserId(deviceId, "LevelUpEvent");
		TemplateSetUserName(username, "LevelUpEvent");
		TemplateMeasureAction("Level_achieved", "LevelUpEvent");
	}


	internal static void RatedEvent(RuntimePlatform platform, string deviceId, string username)
	{
		if(!SupportedPlatforms.IsRuntimePlatform(platform))
		{
			return;
		}
		
		TemplateSetUserId(deviceId, "RatedEvent");
		TemplateSetUserName(username, "RatedEvent");
		
		TemplateMeasureAction("rated", "RatedEvent");
	}
	
	internal static void TutorialCompleteEvent(RuntimePlatform platform, string deviceId, string username)
	{
		if(!SupportedPlatforms.IsRuntimePlatform(platform))
		{
			return;
		}
		
		TemplateSetUserId(deviceId, "TutorialCompleteEvent");
		TemplateSetUserName(username, "TutorialCompleteEvent");

		TemplateMeasureAction("tutorial_complete", "TutorialCompleteEvent");
	}


	internal static void PurchaseEvent(RuntimePlatform platform, string deviceId, string username)
	{
		if(!SupportedPlatforms.IsRuntimePlatform(platform))
		{
			return;
		}
		
		TemplateSetUserId(deviceId, "PurchaseEvent");
		TemplateSetUserName(username, "PurchaseEvent");
	}

	#region templates
	
	/// <summary>
	/// A null or empty deviceId falls back to SystemInfo.deviceUniqueIdentifier, so SetUserId gets
	/// that identifier instead of an empty value.
	/// </summary>
	private static void TemplateSetUserId(string deviceId, string methodName)
	{
		if(string.IsNullOrEmpty(deviceId))
		{
			deviceId = SystemInfo.deviceUniqueIdentifier;
		}
		
		string message = "MobileAppTracker " + methodName + " setUserId('"  + deviceId + "')"; 
		
		DebugLogStart(message);
		MATBinding.SetUserId(deviceId);
		DebugLogStopX(message);
	}

	private static void TemplateSetUserName(string username, string methodName)
	{
		string message = "MobileAppTracker " + methodName + " setUserName(\"" + username + "\")";
		
		DebugLogStart(message);
		MATBinding.SetUserName(username);
		DebugLogStopX(message);
	}

	private static void TemplateMeasureAction(string whatEvent, string methodName)
	{
		string message = "MobileAppTracker " + methodName + " measureAction('"  + whatEvent + "')";
		
		DebugLogStart(message);
		MATBinding.MeasureEvent(whatEvent);
		DebugLogStopX(message);
	}

	/// <summary>
	/// Overload for an event object that carries attributes; only its name goes into the log text.
	/// </summary>
	private static void TemplateMeasureAction(MATEvent whatEvent, string methodName)
	{
		string message = "MobileAppTracker " + methodName + " measureAction('"  + whatEvent.name + "')";

		DebugLogStart(message);
		MATBinding.MeasureEvent(whatEvent);
		DebugLogStopX(message);
	}

	private static void DebugLogStart(string message)
	{

		DebugLog(message + " begin");
	}
	
	private static void DebugLogStopX(string message)
	{
		DebugLog(message + " -end-");
	}
	
	/// <summary>
	/// Appends the local time in invariant format, so logs from all cultures have the same layout.
	/// </summary>
	private static void DebugLog(string message)
	{
		CUtilities.logDebug(message + " [" + DateTime.Now.ToString(CultureInfo.InvariantCulture) + "]");
	}

	#endregion
}
