/*
 * Three verification outcomes; unverified, 0, is the default value.
 */
using UnityEngine;

namespace Assets.Engine.Enums.MainMenu
{
    public enum VERIFY_STATE
    {
        VERIFY_STATE_UNVERIFIED		= 0,
        VERIFY_STATE_FAILED,
        VERIFY_STATE_SUCCESS,
    }
}
