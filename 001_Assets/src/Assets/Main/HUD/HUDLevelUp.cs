/*
 * Shows a level-up notice and pulses its transparency while it is visible. Init finds the level
 * and social notice objects by name and hides both, and it must run before Update, which reads the
 * level object. LevelUpNotification shows the notices, and Update runs the fade every frame while
 * the level notice is active.
 */
#region

using UnityEngine;

#endregion

namespace Assets.Main.HUD
{
    public class HUDLevelUp : MonoBehaviour
    {
        private const float m_animationTotalTime = 2.5f;
        private GameHUD hud;
        public GameObject m_objNotifyLevel;
        public GameObject m_objNotifySocial;
        private double m_FadeAnimDuration;

        public void Init(GameHUD _hud)
        {
            hud = _hud;
            // Init replaces any inspector-assigned objects with those found by name in the scene.
            m_objNotifyLevel = GameObject.Find("objNotifyLevel");
            m_objNotifySocial = GameObject.Find("objNotifySocial");
            m_objNotifyLevel.SetActive(false);
            m_objNotifySocial.SetActive(false);
        }

        public void Resize()
        {
        }

        public void Highlight(bool highlighted)
        {
        }

        public void Update()
        {
            if (m_objNotifyLevel.activeSelf)
            {
                FadeNotifyLevel();
            }
        }


        public void LevelUpNotification()
        {
            m_objNotifyLevel.SetActive(true);
	        hud.m_SwitchHud.setNotifyShouldBeActive(true);

            // The social notice appears when either the Facebook-post or the tweet level setting
            // is on.
            if (CController.instance.GetSettings().GetFacebookPostLevel() || CController.instance.GetSettings().GetTweetLevel())
            {
                m_objNotifySocial.SetActive(true);
            }
            else
            {
				m_objNotifySocial.SetActive(false);
            }
        }


        public void FadeNotifyLevel()
        {
            m_FadeAnimDuration += CGame.Instance.GetGameTick();

            // With alpha = 0.2 + 0.8·sin(π·step), the notice goes from 0.2 at step 0 to 1.0 at
            // step 0.5 (1.25 accumulated) and back to 0.2 at step 1.
            var step = (float)(m_FadeAnimDuration / m_animationTotalTime);
            var alpha = Mathf.Sin(Mathf.PI*step);
            alpha = 0.2f + (alpha*0.8f);
            m_objNotifyLevel.GetComponent<UIWidget>().alpha = alpha;

            // The counter resets so the pulse repeats, and nothing here hides the notice.
            if (step >= 1)
                m_FadeAnimDuration = 0;
        }
    }
}
