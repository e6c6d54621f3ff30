// Stand-in for the MobileAppTracker (MAT) attribution SDK (MATSDK.MATBinding, MATSDK.MATEvent).
// Nothing is sent anywhere: the calls are recorded.
namespace MATSDK
{
	public class MATEvent
	{
		public string name;
		public string attribute1;

		public MATEvent(string name)
		{
			this.name = name;
		}

		public override string ToString()
		{
			return "MATEvent " + name + (attribute1 != null ? " attribute1: " + attribute1 : string.Empty);
		}
	}

	public static class MATBinding
	{
		public static void Init(string advertiserId, string conversionKey)
		{
			SdkCalls.Record("MATBinding.Init", advertiserId, conversionKey);
		}

		public static void SetUserId(string userId)
		{
			SdkCalls.Record("MATBinding.SetUserId", userId);
		}

		public static void SetUserName(string userName)
		{
			SdkCalls.Record("MATBinding.SetUserName", userName);
		}

		public static void SetExistingUser(bool isExistingUser)
		{
			SdkCalls.Record("MATBinding.SetExistingUser", isExistingUser);
		}

		public static void MeasureSession()
		{
			SdkCalls.Record("MATBinding.MeasureSession");
		}

		public static void MeasureEvent(string eventName)
		{
			SdkCalls.Record("MATBinding.MeasureEvent", eventName);
		}

		public static void MeasureEvent(MATEvent matEvent)
		{
			SdkCalls.Record("MATBinding.MeasureEvent", matEvent);
		}
	}
}
