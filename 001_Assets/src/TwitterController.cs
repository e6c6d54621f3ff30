/*
 * Wraps the Prime31 Android Twitter plugin in a serial request queue and tracks the player's
 * Twitter state for the game controller. Each request is a CSocialNetworkingPostData holding an
 * HTTP method, an API path and parameters. TwitterController queues these and sends only the head
 * of the queue, and the plugin's finish or fail events remove the head and send the next. Because
 * only one request is in flight at a time, each result is matched to its request by the head's
 * path. Logging in queues a follower-count request and a friendship lookup, and their results set
 * the follower count and the following flag and mark state as changed for Refresh.
 */
using UnityEngine;
using Prime31;
using System.Collections.Generic;

/// <summary>
/// One queued Twitter API request, plus the post type and level that are reported to the network
/// manager once a status update succeeds.
/// </summary>
internal class CSocialNetworkingPostData
{
	/// <summary>
	/// The API path, such as "/1.1/statuses/update.json"; requestDidFinishEvent switches on this
	/// value to decide how to parse a result.
	/// </summary>
	private string m_text= null;
	/// <summary>
	/// The HTTP method string passed to performRequest ("get", "post" or "POST" in the callers
	/// here).
	/// </summary>
	private string m_postType = null;
	private int m_level;
	private SOCIAL_NETWORKING_POST_TYPE m_type;
	private Dictionary<string, string> m_params;

	public CSocialNetworkingPostData(string postType, string text, SOCIAL_NETWORKING_POST_TYPE type, int level, Dictionary<string, string> parameters)
	{
		m_text = text;
		m_postType = postType;
		m_type = type;
		m_params = parameters;
		m_level = level;
	}

	internal string GetText()
	{
		return m_text;
	}
	
	internal SOCIAL_NETWORKING_POST_TYPE GetPType()
	{
		return m_type;
	}
	
	internal string GetPostType()
	{
		return m_postType;
	}
	
	internal System.Object GetPostParams()
	{
		return m_params;
	}
	
	internal int GetLevel()
	{
		return m_level;
	}
	
	/// <summary>
	/// Starts the request asynchronously; its outcome comes back through the TwitterManager events
	/// that TwitterController handles.
	/// </summary>
	public void process()
	{
		System.Console.WriteLine("processing " + m_text);
		TwitterAndroid.performRequest(m_postType, m_text, m_params);
	}
}

public class TwitterController 
{
	/// <summary>
	/// FIFO queue whose element 0 is the request currently in flight; the other elements wait until
	/// postComplete reaches them.
	/// </summary>
	private List<CSocialNetworkingPostData> m_pendingPosts = new List<CSocialNetworkingPostData>();
	private bool m_signedin = false;
	/// <summary>
	/// Starts true, so the first Refresh call reports a change.
	/// </summary>
	private bool m_updated = true;

	private bool m_followingOnTwitter = false;
	private string m_username = null;
	private CController m_controller;
	private string m_tweetFailedText = null;
	private string m_tweetSuccessText = null;
	private bool m_sentFollowedThisLogin = false;
	/// <summary>
	/// -1 means the count is unknown; it is reset on every Login and Logout and is set by the
	/// followers/ids result.
	/// </summary>
	private int m_numberOfFollowers = -1;
	
	internal TwitterController(CController controller)
	{
		m_controller = controller;
		m_followingOnTwitter = false; 
		m_sentFollowedThisLogin = false;
		m_numberOfFollowers = -1;
		
		m_tweetFailedText = "Tweet Failed!";
		m_tweetSuccessText = "Tweet Succeeded!";
		
		// The plugin is initialised before the handlers are attached and before the automatic
		// Login below can show a dialog.
		TwitterAndroid.init("YOUR_TWITTER_CONSUMER_KEY",
		               			"YOUR_TWITTER_CONSUMER_SECRET");
		                 
		
		TwitterManager.loginSucceededEvent += loginSucceeded;
		TwitterManager.loginFailedEvent += loginFailed;
		TwitterManager.requestDidFinishEvent += requestDidFinishEvent;
		TwitterManager.requestDidFailEvent += requestDidFailEvent;
		TwitterManager.tweetSheetCompletedEvent += tweetSheetCompletedEvent;
		
		// A previously authorised user is logged in again as soon as the controller is built.
		if(m_controller.m_settings.TwitterAuthorised)
		{
			Login();
		}
	}
	
	private void ClearPendingMessages()
	{
		m_pendingPosts.Clear();
	}
	
	internal void Login()
	{
		m_numberOfFollowers = -1;
		m_sentFollowedThisLogin = false;
		// This flag stays true until loginSucceeded or loginFailed clears it.
		m_controller.SocialNetworkLogin = true;
		TwitterAndroid.showLoginDialog();
	}
	
	internal void Logout()
	{
		m_numberOfFollowers = -1;
		TwitterAndroid.logout();
		m_sentFollowedThisLogin = false;
		m_updated = true;
		m_signedin=false;
		m_controller.m_settings.TwitterAuthorised = false;
	}
	
	/// <summary>
	/// One-shot change flag for a polling caller: it returns true once after a change and false on
	/// later calls until m_updated is set again.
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
	
	private void SetSignedIn(bool newVal)
	{
		m_signedin = newVal;
	}
	
	private void appendPost(CSocialNetworkingPostData postData)
	{	
		m_pendingPosts.Add(postData);
		System.Console.WriteLine("append post " + m_pendingPosts.Count); 
		
		// A count of 1 means the queue was empty and nothing is in flight, so this request is sent
		// now. Otherwise postComplete sends it after the ones ahead of it finish or fail.
		if(m_pendingPosts.Count == 1)
			postData.process();
	}
	
	internal bool GetSignedIn()
	{
		return m_signedin;
	}
	
	private void SetUserName(string newVal)
	{
		m_username = newVal;
	}
	
	internal string GetUserName()
	{
		return m_username;
	}
	
	private void SetFollowingOnTwitter(bool newVal)
	{
		m_followingOnTwitter = newVal;
	}
	
	internal bool GetFollowingOnTwitter()
	{
		return m_followingOnTwitter;
	}
	
	internal void SendFollowsOnTwitterIfTrue()
	{
		// The follow is reported at most once per login, because Login and Logout reset
		// m_sentFollowedThisLogin. A null or empty username suppresses it.
		if(m_followingOnTwitter && m_sentFollowedThisLogin == false && m_username != null && m_username.Length > 0)
		{
			m_controller.m_networkManager.SendLikedOnSocialNetwork(m_username, SOCIAL_NETWORKING_TYPE.SNT_TWITTER);
			m_sentFollowedThisLogin = true;
		}
	}

	private void SetNumberOfFollowers(int newVal)
	{
		m_numberOfFollowers = newVal;
	}
	
	private string GetTweetFailedTest()
	{
		return m_tweetFailedText;
	}
	
	private string GetTweetSuccessTest()
	{
		return m_tweetSuccessText;
	}

	private void loginSucceeded(string username)
	{
		Debug.Log("Successfully logged in to Twitter: " + username);
		m_username = username;
		m_signedin=true;
		m_updated = true;
		
		//we need to get the number of followers now, and the followingOnTwitter
		
		CSocialNetworkingPostData tweetRequest = new CSocialNetworkingPostData("get", "/1.1/followers/ids.json", SOCIAL_NETWORKING_POST_TYPE.SNPT_NONE, -1, null);
		// On an empty queue the followers/ids request goes out first, and the lookup is sent only
		// after it completes.
		appendPost(tweetRequest);
		
		Dictionary<string, string> @params;
		@params = new Dictionary<string, string>();
		@params.Add("screen_name", "examplegameaccount");		//the game's account on twitter
		CSocialNetworkingPostData tweetRequest2 = new CSocialNetworkingPostData("get", "/1.1/friendships/lookup.json", SOCIAL_NETWORKING_POST_TYPE.SNPT_NONE, -1, @params);
		appendPost(tweetRequest2);
		
		m_controller.SocialNetworkLogin = false;
		m_controller.m_settings.TwitterAuthorised = true;
	}

	private void loginFailed(string error)
	{
		Debug.Log("Twitter login failed: " + error);
		m_signedin = false;
		m_updated = false;	
		m_controller.SocialNetworkLogin = false;
	}
	
	private void postComplete()
	{
		// An empty queue is tolerated, so a stray event cannot throw here.
		if(m_pendingPosts.Count > 0)
		{	
			m_pendingPosts.RemoveAt(0);
			// Sends the next waiting request, keeping a single request in flight.
			if(m_pendingPosts.Count > 0)
				m_pendingPosts[0].process();
		}
	}
	
	private void requestDidFailEvent( string error )
	{
		if(m_pendingPosts.Count > 0)
		{
			// Failures are logged against the head request's path and then the queue advances, so
			// a failed request is dropped rather than retried.
			Debug.Log("requestDidFailEvent: " + m_pendingPosts[0].GetText() + " : " + error );
			postComplete();
		}
		else
		{
			Debug.Log("requestDidFailEvent: "+error );
		}
	}
	
	private void requestDidFinishEvent( System.Object result )
	{
		try
		{
			if(result != null)
			{
				if(m_pendingPosts.Count > 0)
				{
					System.Console.WriteLine("requestDidFinishEvent " + m_pendingPosts[0].GetText());
					// The head's path identifies which request this result answers, so the parsing
					// depends on the queue order matching the order of responses.
					switch(m_pendingPosts[0].GetText())
					{
					case "/1.1/friendships/create.json":
						{
							//check if they are following the celtic heroes and set flag appropriately
							bool following  = false;
							
							Dictionary<string, System.Object> resultDictionary = (Dictionary<string, System.Object>)result;
							following = (bool)resultDictionary["following"];
							if(following)
							{
								Debug.Log("They are following Celtic Heroes");
								SetFollowingOnTwitter(true);
								SendFollowsOnTwitterIfTrue();
							}
							else
							{
								Debug.Log("They are not following Celtic Heroes");
								SetFollowingOnTwitter(false);
							}
							m_updated = true;
						}
						break;
					case "/1.1/statuses/update.json":
						{
							// Reports the sent post with the follower count as it currently
							// stands, which is -1 if the followers/ids result has not arrived yet.
							m_controller.m_networkManager.SendSentPostViaSocialNetwork(m_username, SOCIAL_NETWORKING_TYPE.SNT_TWITTER, m_pendingPosts[0].GetPType(), m_pendingPosts[0].GetLevel(), m_numberOfFollowers);	//type is post tweet			
						}
						break;
					case "/1.1/followers/ids.json":
						{
							Dictionary<string, System.Object> resultDictionary = (Dictionary<string, System.Object>)result;
							// Counts the entries in the "ids" list; for example, three ids give a
							// follower count of 3.
							System.Collections.Generic.List<object> friends = (System.Collections.Generic.List<object>)resultDictionary["ids"];
							int numFriends = 0;
							if(friends != null)
							{
								numFriends = friends.Count;
							}
							Debug.Log("Has " + numFriends + " friends on twitter");
							
							SetNumberOfFollowers(numFriends);
						}
						break;
						
					case "/1.1/friendships/lookup.json":
						{
							System.Collections.Generic.List<object> resultList = (System.Collections.Generic.List<object>)result;
							bool following  = false;
				
							if(resultList != null)
							{
								// Only the first entry of the lookup result is checked.
								// Connections such as ["following", "followed_by"] contain
								// "following", so the flag becomes true.
								Dictionary<string, System.Object> resultDictionary = (Dictionary<string, System.Object>)resultList[0];
								if( resultDictionary != null)
								{
									System.Collections.Generic.List<object> connections = (System.Collections.Generic.List<object>)resultDictionary["connections"];
									for( int i = 0 ; i < connections.Count; i++)
									{
										if(((string)connections[i]).Equals("following"))
										{
											following = true;
											break;
										}
									}
								}
							}
						
							if(following)
							{
								Debug.Log("They are following Celtic Heroes");
								SetFollowingOnTwitter(true);
								SendFollowsOnTwitterIfTrue();
							}
							else
							{
								Debug.Log("They are not following Celtic Heroes");
								SetFollowingOnTwitter(false);	
							}
						
							m_updated = true;
						}
						break;
						
					default:
						Prime31.Utils.logObject( result );
						CFacebookSettings.parseObject(result, "");
						break;
					}
				}
				else
				{
					System.Console.WriteLine("requestDidFinishEvent");
					
				}
			}
		}
		catch(System.Exception ex)
		{
			// Parse errors are logged together with a dump of the raw result, and control falls
			// through to postComplete.
			System.Console.Write("Exception in process twitter result " + ex.Message);
			System.Console.Write(ex.StackTrace);
			Prime31.Utils.logObject( result );
			CFacebookSettings.parseObject(result, "");
		}
		// Runs whether the result was null, was parsed, or threw, so a finished request always
		// leaves the queue and the next one is sent.
		postComplete();
	}
	
	private void tweetSheetCompletedEvent( bool didSucceed )
	{
		Debug.Log( "tweetSheetCompletedEvent didSucceed: " + didSucceed );
	}
	
	/// <summary>
	/// Queues a request that follows the game's account. Its result sets the following flag and can
	/// trigger the one-per-login follow report.
	/// </summary>
	internal void followCH()
	{
		Dictionary<string, string> @params;
		@params = new Dictionary<string, string>();
		@params.Add("screen_name", "examplegameaccount");		//the game's account on twitter
		CSocialNetworkingPostData tweetRequest = new CSocialNetworkingPostData("POST", "/1.1/friendships/create.json", SOCIAL_NETWORKING_POST_TYPE.SNPT_NONE, -1, @params);
		appendPost(tweetRequest);
	}
	
	internal void postTweet(string tweet, SOCIAL_NETWORKING_POST_TYPE type, int level)
	{
		System.Console.Write("posting tweet " + tweet);
		Dictionary<string, string> @params;
		@params = new Dictionary<string, string>();
		@params.Add("status", tweet);
		// The type and level are stored with the request so that the statuses/update result can
		// report them.
		CSocialNetworkingPostData tweetRequest = new CSocialNetworkingPostData("post", "/1.1/statuses/update.json", type, level, @params);
		appendPost(tweetRequest);
	}
}
