/*
 * Connects the game to Facebook through the Prime31 Android plugin. The constructor starts the
 * plugin and subscribes handlers to FacebookManager events, while Login, Logout, Post and OpenPost
 * send requests. When a session opens, RequestUserName sends three graph requests for profile,
 * likes and friends. Their callbacks fill in the name, ID, username, like flag and friend count,
 * and they set m_updated. The UI polls Refresh, which returns true once per batch of changes, so
 * the screen redraws only after new data arrives. Posts that succeed are reported to the network
 * manager with the stored user ID and friend count, so those values mean something only after the
 * graph callbacks have run.
 */
using System;
using UnityEngine;
using Prime31;
using System.Collections.Generic;

public class CFacebookSettings
{
	// Settings
	private bool m_signedin = false;
	private bool m_autoPost = false;
	/// <summary>
	/// Keeps SendLikedOnFacebookIfTrue from reporting the like more than once per login; Login and
	/// Logout both reset it.
	/// </summary>
	private bool m_sentLikedThisLogin = false;
	
	private CController m_controller;
	
	private string m_name = string.Empty;
	private string m_userID = string.Empty;
	
	private string m_postFailedText;
	private string m_postSuccessText;

	/// <summary>
	/// Starts true so the first Refresh call reports a change and the UI draws itself once when it
	/// opens.
	/// </summary>
	private bool m_updated = true;
	
	private bool m_likesOnFacebook = false;
	/// <summary>
	/// -1 means the friend count is not known yet. The value goes straight into
	/// SendSentPostViaSocialNetwork, so a post made before the friends reply arrives reports -1.
	/// </summary>
	private int m_numberOfFriends = -1;
	
	/// <summary>
	/// Internal, and profileCompletionHandler writes it directly as well as through SetUsername.
	/// </summary>
	internal string m_username = string.Empty;
	
	private bool m_infoRequested = false;
	
	private DateTime m_lastCheckedLogin;

    /// <summary>
    /// The permission list Login passes to loginWithPublishPermissions.
    /// </summary>
    private string[] m_facebookPermissions = new string[] { "read_stream", "publish_stream", "user_likes" };

	/// <summary>
	/// Set by loginFailedEvent; cleared by Login and by a successful session open.
	/// </summary>
	private bool m_lastLoginFailed = false;

	internal CFacebookSettings(CController controller)
	{
		m_controller = controller;

		m_postSuccessText = "Posted to wall";
		m_postFailedText = "Failed to post to wall";
		
		m_sentLikedThisLogin = false;
		
		m_numberOfFriends = -1;
		m_infoRequested = false;	

		// The plugin must be initialised before isSessionValid is asked below.
		FacebookAndroid.init(true);

		// see if were already authed
		if (FacebookAndroid.isSessionValid())
		{
			Debug.Log("already logged in");
		}
		else
		{
			Debug.Log("not logged in");
		}
		
		DateTime currDateTime = System.DateTime.Now;
		
		// Listen to all important events so you can respond to success or failure.
		FacebookManager.sessionOpenedEvent += sessionOpenedEvent;
		FacebookManager.loginFailedEvent += loginFailedEvent;
		
		FacebookManager.dialogCompletedWithUrlEvent += dialogCompletedEvent;
		FacebookManager.dialogFailedEvent += dialogFailedEvent;
		
		FacebookManager.graphRequestCompletedEvent += graphRequestCompletedEvent;
		FacebookManager.graphRequestFailedEvent += facebookCustomRequestFailed;
		
		FacebookManager.facebookComposerCompletedEvent += facebookComposerCompletedEvent;
		
		FacebookManager.reauthorizationFailedEvent += reauthorizationFailedEvent;
		FacebookManager.reauthorizationSucceededEvent += reauthorizationSucceededEvent;
		
		FacebookManager.shareDialogFailedEvent += shareDialogFailedEvent;
		FacebookManager.shareDialogSucceededEvent += shareDialogSucceededEvent;
	}
	
	private void SaveSettings()
	{
	}
	
	private void LoadSettings()
	{
    }
	
	/// <summary>
	/// Lets callers tell a failed login apart from one that has not happened yet.
	/// </summary>
	internal bool LastLoginFailed
	{
		get { return m_lastLoginFailed; }
	}
	
	void facebookCustomRequestFailed( P31Error error )
	{
		Debug.Log( "facebookCustomRequestFailed failed: " + error );
	}
	
	void restRequestCompletedEvent( object obj )
	{
		Debug.Log( "restRequestCompletedEvent" );
		Utils.logObject( obj );
	}

	void restRequestFailedEvent( string error )
	{
		Debug.Log( "restRequestFailedEvent failed: " + error );
	}
	
	
	void facebookComposerCompletedEvent( bool didSucceed )
	{
		Debug.Log( "facebookComposerCompletedEvent did succeed: " + didSucceed );
	}
	
	
	void reauthorizationSucceededEvent()
	{
		Debug.Log( "reauthorizationSucceededEvent" );
	}
	
	
	void reauthorizationFailedEvent( P31Error error )
	{
		Debug.Log( "reauthorizationFailedEvent: " + error.message );
	}
	
	
	void shareDialogFailedEvent( P31Error error )
	{
		Debug.Log( "shareDialogFailedEvent: " + error.message );
	}
	
	
	void shareDialogSucceededEvent( Dictionary<string,object> dict )
	{
		Debug.Log( "shareDialogSucceededEvent" );
		Utils.logObject( dict );
	} 
	
	/// <summary>
	/// Dumps every raw graph reply through parseObject starting with empty padding; the named
	/// requests in RequestUserName also get their own completion handlers.
	/// </summary>
	void graphRequestCompletedEvent(object obj)
	{
		Debug.Log("graph request completed");
		parseObject(obj, string.Empty);
	}
	
	void dialogFailedEvent( P31Error obj)
	{
		Debug.Log("dialogDidNotCompleteWithURL");
	}
	
    /// <summary>
    /// A dialog that completes is reported as a user post, with level -1 and the friend count known
    /// at that moment.
    /// </summary>
    void dialogCompletedEvent(string obj)
	{
        m_controller.m_networkManager.SendSentPostViaSocialNetwork(GetUserID(), SOCIAL_NETWORKING_TYPE.SNT_FACEBOOK, SOCIAL_NETWORKING_POST_TYPE.SNPT_USER, -1, GetNumberOfFriends());

		Debug.Log("dialogCompleteWithUrl");
    }
	
	/// <summary>
	/// Marks the state as updated so the polling UI redraws with the login button, and clears the
	/// controller's SocialNetworkLogin flag that Login set.
	/// </summary>
	void loginFailedEvent(P31Error obj)
	{
		Debug.Log("fbDidNotLogin");
		
		m_lastLoginFailed = true;
		
		m_updated = true;
		
		SetSignedIn(false);
		m_controller.SocialNetworkLogin = false;
	}

    /// <summary>
    /// The signed-in flag is set before the profile request goes out, so the UI shows the logged-in
    /// panel at once while the name stays empty until the profile reply arrives.
    /// </summary>
    void sessionOpenedEvent()
	{
		Debug.Log("fbDidLogin");
		m_lastLoginFailed = false;
		
		SetSignedIn(true);
		DidLogin();
		
		m_lastCheckedLogin = System.DateTime.Now;
		
		m_infoRequested = true;
		m_updated = true;
		m_controller.SocialNetworkLogin = false;
		
		RequestUserName();
    }

    /// <summary>
    /// Clears per-user state before requesting login; the outcome arrives later through
    /// sessionOpenedEvent or loginFailedEvent.
    /// </summary>
    internal void Login()
    {
		m_lastLoginFailed = false;
		
		// reset this, as a different user might be logging in
		m_numberOfFriends = -1;
		m_sentLikedThisLogin = false;
		
		m_controller.SocialNetworkLogin = true;
		FacebookAndroid.loginWithPublishPermissions(m_facebookPermissions);
	}
	
	private void DidLogin()
	{

	}
	
	/// <summary>
	/// Clearing the user ID makes SendLikedOnFacebookIfTrue do nothing until a later profile reply
	/// sets it again.
	/// </summary>
	internal void Logout()
	{
		// Reset all friend info
		m_numberOfFriends = -1;
		m_sentLikedThisLogin = false;
		
		m_name = string.Empty;
		m_userID = string.Empty;
		m_username = string.Empty;
		
		FacebookAndroid.logout();
	}
	
	/// <summary>
	/// Test-and-clear: if two callbacks set m_updated between frames, the next call returns true
	/// and the one after returns false.
	/// </summary>
	internal bool Refresh()
	{
		if(m_updated)
		{
			m_updated = false;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Acts only on Android. It posts the text as the message field to me/feed, and postedLevel
	/// receives the result.
	/// </summary>
	internal void Post(string text)
	{
        if (Application.platform == RuntimePlatform.Android)
        {
				Dictionary<string, object> jsonObject = new Dictionary<string, object>();
				jsonObject["message"] = text;
				
				Facebook.instance.post("me/feed", jsonObject, postedLevel);
        }
	}

	/// <summary>
	/// On success, reports a level post using the player's current level and the stored friend
	/// count. m_updated is set either way so the UI refreshes.
	/// </summary>
	private void postedLevel(string error, object arg2)
	{
		if(error != null)
		{
			Debug.LogError("failed to process friends graph request " + error);
		}
		else
		{
			m_controller.m_networkManager.SendSentPostViaSocialNetwork(GetUserID(), SOCIAL_NETWORKING_TYPE.SNT_FACEBOOK, SOCIAL_NETWORKING_POST_TYPE.SNPT_LEVEL, CGame.ThePlayer.GetLevel(), GetNumberOfFriends());
		}
		
		m_updated = true;
	}
	
	/// <summary>
	/// Opens the stream.publish dialog; its completion comes back through dialogCompletedEvent.
	/// </summary>
	internal void OpenPost()
	{
		Dictionary<string,string> dialogParams = new Dictionary<string,string>();
		dialogParams.Add("link", "http://www.game.example");
		dialogParams.Add("name", "Download Celtic Heroes for free today!");
		dialogParams.Add("picture", "http://www.game.example/images/game_icon_1024.jpg");
		dialogParams.Add("caption", "Join thousands of other Heroes and defend the mythical land of Dal Riata from threatening dark forces in this open-world MMORPG.");
		
		FacebookAndroid.showDialog("stream.publish", dialogParams);
	}
	
	private void SetName(string name)
	{
		m_name = name;
	}
	
	private void SetUsername(string name)
	{
		m_username = name;
	}
	
	private void SetLikesOnFacebook(bool newVal)
	{
		m_likesOnFacebook = newVal;
	}

	private void SetSignedIn(bool newVal)
	{
		m_signedin = newVal;
	}
	
	private void SetUserID(string newVal)
	{
		m_userID = newVal;
	}
	
	internal string GetUserID()
	{
		return m_userID;
	}

	private void SetAutoPost(bool newVal)
	{
		m_autoPost = newVal;
		SaveSettings();
	}
	
	/// <summary>
	/// The flag lives in the controller's settings object, not in this class; GetPostLevel reads it
	/// back from there.
	/// </summary>
	internal void SetPostLevel(bool newVal)
	{
		m_controller.GetSettings().SetFacebookPostLevel(newVal);
	}
	
	internal bool GetAutoPost()
	{
		return m_autoPost;
	}
	
	internal bool GetSignedIn()
	{
		return m_signedin;
	}
	
	internal void RequestUserData()
	{
		RequestUserName();
	}
	
	internal bool GetLikesOnFacebook()
	{
		return m_likesOnFacebook;
	}
	
	internal bool GetPostLevel()
	{
		return m_controller.GetSettings().GetFacebookPostLevel();
	}
	
	internal string GetName()
	{
		return m_name;
	}
	
	internal string GetUsername()
	{
		return m_username;
	}
	
	/// <summary>
	/// Called from both the profile and likes handlers because their replies can arrive in either
	/// order. For example, if likes arrives first the user ID is still empty and nothing is sent;
	/// when the profile arrives later the ID is set, the report goes out and m_sentLikedThisLogin
	/// blocks any repeat.
	/// </summary>
	internal void SendLikedOnFacebookIfTrue()
	{
		if((m_likesOnFacebook) == true && (m_sentLikedThisLogin == false) && (!string.IsNullOrEmpty(m_userID) && m_name != null))
        {
            m_controller.m_networkManager.SendLikedOnSocialNetwork(m_userID, SOCIAL_NETWORKING_TYPE.SNT_FACEBOOK);
            
			m_sentLikedThisLogin = true;
		}
	}
	
	private void SetNumberOfFriends(int newVal)
	{
		m_numberOfFriends = newVal;
	}
	
	private int GetNumberOfFriends()
	{
		return m_numberOfFriends;
	}
	
	private string GetPostFailedTest()
	{
		return m_postFailedText;
	}
	
	private string GetPostSuccessTest()
	{
		return m_postSuccessText;
	}
	
	/// <summary>
	/// Brings m_signedin into line with whether the plugin's session is currently valid.
	/// </summary>
	private bool CheckLogin()
	{
        bool newLoginVal = false;
		if(FacebookAndroid.isSessionValid())
		{
            newLoginVal = true;
		}

        SetSignedIn(newLoginVal);

		return newLoginVal;
	}
	
	/// <summary>
	/// The three requests run independently and asynchronously; this code does not fix the order of
	/// their replies.
	/// </summary>
	private void RequestUserName()
	{
		Debug.Log("request username");
		
		Facebook.instance.graphRequest("me", profileCompletionHandler);
		
		Facebook.instance.graphRequest("me/likes", likesCompletionHandler);
		
		Facebook.instance.graphRequest("me/friends", friendsCompletionHandler);
	}
	
	/// <summary>
	/// On success, stores the name, ID and username, then tries to report the like now that an ID
	/// exists.
	/// </summary>
	private void profileCompletionHandler(string error, object result)
	{
		if(error != null)
		{
			Debug.LogError("failed to process profile graph request  " + error);
		}
		else
		{			
			// Expects the reply to hold name and id keys; a missing one throws before
			// m_updated is set. The username key is optional.
			Dictionary<string, object> dict = (Dictionary<string,object>) result;
			string name = (string)dict["name"];
			string userID = (string)dict["id"];
			
			m_username = dict.ContainsKey("username") ? (string)dict["username"] : string.Empty;
			
			SetName(name);
			SetUserID(userID);
			
			SendLikedOnFacebookIfTrue();
		}
		
		m_updated = true;
	}
	
	/// <summary>
	/// Scans only the entries in this one reply for one whose id matches either listed ID and whose
	/// name matches likesName, and stops at the first match.
	/// </summary>
	private void likesCompletionHandler(string error, object result)
	{
		if(error != null)
		{
			Debug.LogError("failed to process likes graph request " + error);
		}
		else
		{
			// Reset first so a user who no longer likes the page is not left marked as liking it.
			SetLikesOnFacebook(false);
			
			Dictionary<string, object> dict = (Dictionary<string,object>) result;
			List<object> data = (List<object>)dict["data"];
			
			bool found = false;
			
			int count = data.Count;
			string likesName = "Celtic Heroes";
			string likesID1 = "224017874315027";
            string likesID2 = "117383625016501";
			
			Debug.Log("Number Of Likes " + count);
			
			for(int i = 0; i < count && !found; ++i)
			{
				object curr = data[i];
				
				// Exact type check; entries that are not dictionaries are skipped.
				if(curr.GetType() == typeof(Dictionary<string, object>))
				{
					string tempID = (string)((Dictionary<string,object>)curr)["id"];
					string tempName = (string)((Dictionary<string,object>)curr)["name"];
					
					Console.Write("current Like Name = " + tempName + " \n current Like ID = " + tempID);
					
					if((tempID.Equals(likesID1) == true) || (tempID.Equals(likesID2) == true))
					{
						if(tempName.Equals(likesName) == true)
						{
							Console.Write("likes Celtic Heroes, Yey!");
						
							found = true;
							
							SetLikesOnFacebook(true);
							
							SendLikedOnFacebookIfTrue();
						}
					}
				}
			}
		}
		
		m_updated = true;
	}
	
	/// <summary>
	/// The friend count is the number of entries in this reply's data list.
	/// </summary>
	private void friendsCompletionHandler(string error, object result)
	{
		if(error != null)
		{
			Debug.LogError("failed to process friends graph request " + error);
		}
		else
		{
			Dictionary<string, object> dict = (Dictionary<string,object>) result;
			
			List<object> data = (List<object>)dict["data"];
			
			int numFriends = data.Count;
			
			SetNumberOfFriends(numFriends);
		}
		
		m_updated = true;
	}
	
   /// <summary>
   /// Writes a nested reply to the console, adding two spaces of padding per level. For example,
   /// parseObject(dict, "") calls parseDictionary with "  ", which writes "  Dictionary n" and
   /// passes each value on with "    ", so a string value prints as "    value".
   /// </summary>
   public static void parseObject( object obj, string padding )
    {
        if( obj == null )
        {
        	Console.Write( padding + "null" );
        }
        else if( obj.GetType() == typeof( Dictionary<string, object> ) )
        {
            parseDictionary( obj as Dictionary<string, object>, "  " + padding );
        }
        else if( obj.GetType() == typeof( List<object> ) )
        {
            parseList( obj as List<object>, "  " + padding );
        }
        else if( obj.GetType() == typeof( string ) )
        {
        	Console.Write( padding + (string)obj );
        }
        else if( obj.GetType() == typeof( double ) )
        {
        	Console.Write( padding + (double)obj );
        }
        else if( obj.GetType() == typeof( bool ) )
        {
        	Console.Write( padding + (bool)obj );
        }
        else
        {
        	Console.Write( padding + "unhandled type" + obj.GetType() );
        }
    }

    public static void parseDictionary( Dictionary<string, object> dictionary, string padding )
    {
    	Console.Write( padding + "Dictionary " + dictionary.Count );
        foreach( KeyValuePair<string, object> kv in dictionary )
        {
        	Console.Write( padding + "key=" + kv.Key.ToString() );
            parseObject( kv.Value, "  " + padding );
        }
    }

    public static void parseList( List<object> list, string padding )
    {
    	Console.Write( padding + "List " + list.Count );
        for( var i = 0; i < list.Count; i++ )
        {
            parseObject( list[i], "  " + padding );
        }
    }

}
