// Stand-in for the iOS device-model helper UIDeviceHardware: setup reads the device's model name,
// here from the engine's SystemInfo.
using UnityEngine;

public class UIDeviceHardware
{
	private string m_platform = string.Empty;

	public void setup()
	{
		m_platform = SystemInfo.deviceModel;
		SdkCalls.Record("UIDeviceHardware.setup", m_platform);
	}
}
