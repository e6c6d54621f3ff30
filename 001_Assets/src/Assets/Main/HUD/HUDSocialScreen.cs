/*
 * Handles a panel of social buttons by forwarding each press. The four list buttons switch the
 * GameHUD's social page, rankings opens the stats page, and leaderboards and achievements go to
 * the platform game services. Social networking only shows an alert. Init must supply the GameHUD
 * before any list button is pressed.
 */
using UnityEngine;

namespace Assets.Main.HUD
{
  public class HUDSocialScreen : MonoBehaviour
  {
    private GameHUD hud;

    internal void Init(GameHUD _hud)
    {
      hud = _hud;
    }

    internal void Resize()
    {
      CController.resizeObject(gameObject);
    }

    internal void Enable(bool enabled)
    {
      gameObject.SetActive(enabled);
    }

    public void AreaPressed()
    {
      hud.ChangeToSocialPage(SOCIAL_LIST.All);
    }

    public void ClanPressed()
    {
      hud.ChangeToSocialPage(SOCIAL_LIST.Clan);
    }

    public void FriendsPressed()
    {
      hud.ChangeToSocialPage(SOCIAL_LIST.Friends);
    }

    public void GroupPressed()
    {
      hud.ChangeToSocialPage(SOCIAL_LIST.Group);
    }

    public void OnlineRankingsPressed()
    {
      CController.instance.ShowStatsPage();
    }

    /// <summary>
    /// The in-game-center flag is raised before the leaderboards are shown. If the service reports
    /// failure, the flag is lowered again and an alert names the service to sign into; without a
    /// services manager, a placeholder alert appears instead.
    /// </summary>
    public void LeaderboardsPressed()
    {
      if (CController.instance.mGameServicesManager != null)
      {
        CController.instance.InGameCenterLeaderboards = true;
        if (!CController.instance.mGameServicesManager.ShowLeaderBoards())
        {
          CController.instance.CreateAlert("Not logged in", "Please sign into " + CController.instance.mGameServicesManager.ServiceStr() + " and try again.");
          CController.instance.InGameCenterLeaderboards = false;
        }
      }
      else
      {
        CController.instance.CreateAlert("Leaderboard", "Coming soon!");
      }
    }

    public void AchievementsPresssed()
    {
      if (CController.instance.mGameServicesManager != null)
      {
        // Achievements use the same flag and failure handling as leaderboards.
        CController.instance.InGameCenterLeaderboards = true;
        if (!CController.instance.mGameServicesManager.ShowAchievements())
        {
          CController.instance.CreateAlert("Not logged in", "Please sign into " + CController.instance.mGameServicesManager.ServiceStr() + " and try again.");
          CController.instance.InGameCenterLeaderboards = false;
        }
      }
      else
      {
        CController.instance.CreateAlert("Achievements", "Coming soon!");
      }
    }

    public void SocialNetworkingPressed()
    {
      CController.instance.CreateAlert("Social Networking", "Coming soon!");
    }
  }
}
