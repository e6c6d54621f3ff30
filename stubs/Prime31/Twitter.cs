// Stand-in for the Prime31 Twitter plugin for Android (TwitterAndroid, TwitterManager's events).
// No one is ever signed in: the login dialog is answered with loginFailedEvent and every request
// with requestDidFailEvent.
using System;

// Events raised only by an answer the stand-in never gives (a sign-in, a completed purchase).
#pragma warning disable CS0067

namespace Prime31
{
	public static class TwitterManager
	{
		public static event Action<string> loginSucceededEvent;
		public static event Action<string> loginFailedEvent;
		public static event Action<object> requestDidFinishEvent;
		public static event Action<string> requestDidFailEvent;
		public static event Action<bool> tweetSheetCompletedEvent;

		internal static void RaiseLoginFailed(string error)
		{
			if (loginFailedEvent != null)
			{
				loginFailedEvent(error);
			}
		}

		internal static void RaiseRequestDidFail(string error)
		{
			if (requestDidFailEvent != null)
			{
				requestDidFailEvent(error);
			}
		}
	}

	public static class TwitterAndroid
	{
		public static void init(string consumerKey, string consumerSecret)
		{
			SdkCalls.Record("TwitterAndroid.init", consumerKey, consumerSecret);
		}

		public static void showLoginDialog()
		{
			SdkCalls.Record("TwitterAndroid.showLoginDialog");
			NativeCallbacks.Post(() => TwitterManager.RaiseLoginFailed("Twitter sign-in is not available"));
		}

		public static void logout()
		{
			SdkCalls.Record("TwitterAndroid.logout");
		}

		public static void performRequest(string methodType, string path, System.Collections.Generic.Dictionary<string, string> parameters)
		{
			SdkCalls.Record("TwitterAndroid.performRequest", methodType, path, parameters);
			NativeCallbacks.Post(() => TwitterManager.RaiseRequestDidFail("Twitter is not available: not signed in"));
		}
	}
}
