/*
 * Bridges native iOS push-notification registration to the game. On iPhone, Start gives the native
 * side this GameObject's name, so native code can send its results as Unity messages to the two
 * handler methods below. A device token that is neither null nor empty is stored on the
 * CController found in Start, and errors are only logged.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using System.Security.Cryptography;


public class PushNotificationManager : MonoBehaviour{

    private const string api_key = "YOUR_API_KEY";
    private const string secret_key = "YOUR_SECRET_KEY";

    CController m_controller;

    void Start () {
        m_controller = GameObject.Find("ControllerObject").GetComponent<CController>();

        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            setListenerGameObject(name);
        }
            
    }

	[DllImport("__Internal")]
	public static extern void registerForRemoteNotifications();
	
	[DllImport("__Internal")]
	public static extern void setListenerGameObject(string listenerName);

    void onDidRegisterForRemoteNotificationsWithDeviceToken(string deviceToken)
    {
        Debug.Log("onDidRegisterForRemoteNotificationsWithDeviceToken " + deviceToken);
        // A null or empty token is ignored, so the controller keeps whatever token it already had.
        if (!string.IsNullOrEmpty(deviceToken))
        {
            m_controller.PushNotificationDeviceToken = deviceToken;                        
            CUtilities.logDebug("App Store Push Notifications device token:" + deviceToken);
        }
    }

    void onDidFailToRegisterForRemoteNotificcallBackationsWithError(string error)
    {
        CUtilities.logDebug("App Store Push Notifications Error:" + error);
    }
}
