/*
 * Reports Unity's last crash to the server once, sending its time and then its text as two error
 * reports, but only in the Test environment and only after login. Update is meant to be called
 * repeatedly until those conditions hold.
 */
using UnityEngine;

namespace Assets.Main.Script
{
	class SimpleCrashReporter
	{
		private readonly CController m_controller;
		private bool crashReported;

		public SimpleCrashReporter(CController controller)
		{
			crashReported = false;
			m_controller = controller;
		}

		public void Update()
		{
			if (ShouldNotUpdate()) return;
			// With no report yet the flag stays false, so the check runs again on every call.
			if (CrashReport.lastReport != null)
			{
				m_controller.m_networkManager.SendErrorReport(CrashReport.lastReport.time.ToShortTimeString());
				m_controller.m_networkManager.SendErrorReport(CrashReport.lastReport.text);
				crashReported = true;
			}
		}

		private bool ShouldNotUpdate()
		{
			if (CUtilities.TARGET_ENVIRONMENT != TargetEnvironment.Test) return true;
			if (m_controller == null) return true;
			if (m_controller.m_networkManager == null) return true;
			if (!m_controller.m_networkManager.m_loggedIn) return true;
			if (crashReported) return true;
			return false;
		}
	}
}
