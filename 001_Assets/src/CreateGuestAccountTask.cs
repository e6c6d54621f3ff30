using System;
using Assets.Engine.Enums.MainMenu;

/// <summary>
/// Makes the credential of a new guest account: a random pass, which the main menu saves and logs
/// in with; the server opens the guest account on that first guest login.
/// </summary>
internal class CreateGuestAccountTask : BaseTask
{
	internal CreateGuestAccountTask()
	{
	}

	internal override bool TakeAction(CController controller)
	{
		string guestPass = Guid.NewGuid().ToString("N");
		UIMainMenu.NewGuestAccount = guestPass;
		UIMainMenu.AccountCreated = VERIFY_STATE.VERIFY_STATE_SUCCESS;
		return true;
	}
}
