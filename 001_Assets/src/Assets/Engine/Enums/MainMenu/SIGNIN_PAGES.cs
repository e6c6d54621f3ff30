/*
 * Codes for sign-in and menu pages, with None, -1, meaning no page.
 */
using UnityEngine;

namespace Assets.Engine.Enums.MainMenu
{
    public enum SIGNIN_PAGES
    {
        None = -1,
        /// <summary>
        /// Pinned to 0, so later members count up by one; inserting one renumbers those after it.
        /// </summary>
        MainMenu = 0,
        MainMenuOptions,
        SignIn,
        SignInOptions,
        RegisterAccount,
        ResetPassword,
        Connected,
        CharacterSelect,
        CharacterCreate,
        WorldSelect,
        AccountOptions,
        RegisterEmail,
        ChangeEmail,
        ChangePassword
    }
}
