// Stand-in for the Prime31 Facebook plugin for Android (Facebook, FacebookAndroid, FacebookManager's
// events). No one is ever signed in: the session is never valid, a login is answered with
// loginFailedEvent, a dialog with dialogFailedEvent, and a graph request or post calls its
// completion handler with an error.
using System;
using System.Collections.Generic;

// Events raised only by an answer the stand-in never gives (a sign-in, a completed purchase).
#pragma warning disable CS0067

namespace Prime31
{
	public static class FacebookManager
	{
		public static event Action sessionOpenedEvent;
		public static event Action<P31Error> loginFailedEvent;
		public static event Action<string> dialogCompletedWithUrlEvent;
		public static event Action<P31Error> dialogFailedEvent;
		public static event Action<object> graphRequestCompletedEvent;
		public static event Action<P31Error> graphRequestFailedEvent;
		public static event Action<bool> facebookComposerCompletedEvent;
		public static event Action reauthorizationSucceededEvent;
		public static event Action<P31Error> reauthorizationFailedEvent;
		public static event Action<Dictionary<string, object>> shareDialogSucceededEvent;
		public static event Action<P31Error> shareDialogFailedEvent;

		internal static void RaiseLoginFailed(P31Error error)
		{
			if (loginFailedEvent != null)
			{
				loginFailedEvent(error);
			}
		}

		internal static void RaiseDialogFailed(P31Error error)
		{
			if (dialogFailedEvent != null)
			{
				dialogFailedEvent(error);
			}
		}
	}

	public static class FacebookAndroid
	{
		public static void init(bool printDebugInfo)
		{
			SdkCalls.Record("FacebookAndroid.init", printDebugInfo);
		}

		public static bool isSessionValid()
		{
			SdkCalls.Record("FacebookAndroid.isSessionValid");
			return false;
		}

		public static void loginWithPublishPermissions(string[] permissions)
		{
			SdkCalls.Record("FacebookAndroid.loginWithPublishPermissions", permissions);
			NativeCallbacks.Post(() => FacebookManager.RaiseLoginFailed(new P31Error("Facebook sign-in is not available")));
		}

		public static void logout()
		{
			SdkCalls.Record("FacebookAndroid.logout");
		}

		public static void showDialog(string dialogType, Dictionary<string, string> parameters)
		{
			SdkCalls.Record("FacebookAndroid.showDialog", dialogType, parameters);
			NativeCallbacks.Post(() => FacebookManager.RaiseDialogFailed(new P31Error("Facebook dialogs are not available: not signed in")));
		}
	}

	public class Facebook
	{
		private static readonly Facebook s_instance = new Facebook();

		public static Facebook instance
		{
			get { return s_instance; }
		}

		public void graphRequest(string path, Action<string, object> completionHandler)
		{
			SdkCalls.Record("Facebook.graphRequest", path);
			NotSignedIn(completionHandler);
		}

		public void post(string path, Dictionary<string, object> parameters, Action<string, object> completionHandler)
		{
			SdkCalls.Record("Facebook.post", path, parameters);
			NotSignedIn(completionHandler);
		}

		private static void NotSignedIn(Action<string, object> completionHandler)
		{
			if (completionHandler != null)
			{
				NativeCallbacks.Post(() => completionHandler("Facebook is not available: not signed in", null));
			}
		}
	}
}
