/*
 * Interface for main menu sub-pages covering fading, the end of a transition, self-destruction,
 * cameras and the Android back button.
 */
using Assets.Engine.Enums.MainMenu;

internal interface UIMainMenuSubPage
{
    void SetFadeVal(float currentFade);
    float GetFadeVal();
    void DestroySelf();
    void finishedTransition();
    SIGNIN_PAGES GetPageType();
    void enableCameras(bool enable);
    void androidBackButton();
}
