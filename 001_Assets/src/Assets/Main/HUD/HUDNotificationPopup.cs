/*
 * A single toast in the notification stack. Build sets the type icon, title and details and adds
 * one loot row per item, growing the popup's height. Show fades and slides the popup in and sets
 * the time it should hide. Hide slides it out and destroys it when the tween ends.
 * HUDNotifications calls these methods and uses the returned height to stack popups. A press opens
 * a screen that matches the type and then asks for the popup to hide.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Main.HUD
{
    public class HUDNotificationPopup : MonoBehaviour
    {
        private GameHUD hud;

        public float lootHeight = 30;
        /// <summary>
        /// Starts at the base height and grows by lootHeight per loot row; Show and Hide return it
        /// so the manager can stack popups.
        /// </summary>
        public float height = 40;
        public float duration = 6;
        public GameObject container;

        public UISprite typeSprite;
        public UILabel detailsLabel;
        public UILabel titleLabel;

        public GameObject lootItemPrefab;
        private List<GameObject> lootItems = new List<GameObject>();

        /// <summary>
        /// Absolute Time.time value; the manager hides the popup once the current time passes it.
        /// </summary>
        internal float hideTime;
        /// <summary>
        /// Distance still to slide down, added by the manager when an earlier popup is removed.
        /// </summary>
        internal float offset;

        internal HUDNotificationType type;

        internal void Build(HUDNotificationType _type, string title, string details, List<string> items, List<string> icons)
        {
            type = _type;

            // Types with no case here, such as Levelup, Inventory, QuestUpdate and QuestComplete,
            // keep the prefab's own sprite. Skill reuses the ability sprite.
            switch (type)
            {
                case HUDNotificationType.Map:
                    typeSprite.spriteName = "popup_map";
                    break;
                case HUDNotificationType.Ability:
                    typeSprite.spriteName = "popup_ability";
                    break;
                case HUDNotificationType.Achievement:
                    typeSprite.spriteName = "popup_achievement";
                    break;
                case HUDNotificationType.PVPRank:
                    typeSprite.spriteName = "popup_pvprank";
                    break;
                case HUDNotificationType.PVPRating:
                    typeSprite.spriteName = "popup_pvprating";
                    break;
                case HUDNotificationType.Bounty:
                    typeSprite.spriteName = "popup_bounties";
                    break;
                case HUDNotificationType.Skill:
                    typeSprite.spriteName = "popup_ability";
                    break;
            }

            titleLabel.text = title;

            detailsLabel.text = details;

            if (items != null)
            {
                // Icons are read at the same index as items, so icons needs at least items.Count
                // entries. Rows go downward: with the default 30, row i=2 sits at y -60, and three
                // rows take the height from 40 to 130.
                for (int i = 0; i < items.Count; i++)
                {
                    GameObject lootItem = Instantiate(lootItemPrefab) as GameObject;
                    lootItem.transform.parent = container.transform;
                    lootItem.transform.localPosition = new Vector2(0, lootHeight * -i);
                    lootItem.GetComponentInChildren<UILabel>().text = items[i];
                    lootItem.GetComponentInChildren<UITexture>().mainTexture = (Texture2D)Resources.Load("Icons/" + icons[i]);
                    height += lootHeight;
                    lootItems.Add(lootItem);
                }
            }
        }

        internal float Show(float delay)
        {
            // The container starts 100 units up and transparent, then moves to its origin at full
            // alpha over 0.5 s.
            container.transform.localPosition = new Vector2(0, 100);

            UIRect rect = container.GetComponent<UIRect>();
            rect.alpha = 0;

            TweenAlphaPosition tween = TweenAlphaPosition.Begin(container, 0.5f, Vector3.zero, 1f);
            tween.method = UITweener.Method.EaseOut;

            // With duration 6 and delay 0.4 at time 10, the popup hides after time 16.4.
            hideTime = Time.time + duration + delay;
            return height;
        }

        internal float Hide()
        {
            // Moves to y -50 and fades out over 0.3 s, and the whole object is destroyed when the
            // tween finishes.
            TweenAlphaPosition tween = TweenAlphaPosition.Begin(container, 0.3f, new Vector2(0,-50), 0f);
            tween.method = UITweener.Method.EaseIn;
            EventDelegate.Add(tween.onFinished, KillMe);
            return height;
        }

        private void KillMe()
        {
            Destroy(gameObject);
        }

        public void NotificationPopupPressed()
        {
            switch (type)
            {
                case HUDNotificationType.Inventory:
                    // Inventory opens only when the popup has loot rows.
                    if(lootItems.Count > 0)
                        CGame.Instance.setNextScreen(CGame.GameScreen.Inventory);
                    break;
                case HUDNotificationType.Levelup:
                    CGame.Instance.setNextScreen(CGame.GameScreen.Character);
                    break;
                case HUDNotificationType.Map:
                    CGame.Instance.setNextScreen(CGame.GameScreen.Map);
                    break;
                case HUDNotificationType.Ability:
                    CGame.Instance.setNextScreen(CGame.GameScreen.Abilities);
                    break;
                case HUDNotificationType.PVPRank:
                // PVP rank and rating open the abilities screen, like Ability.
                case HUDNotificationType.PVPRating:
                    CGame.Instance.setNextScreen(CGame.GameScreen.Abilities);
                    break;
                case HUDNotificationType.QuestUpdate:
                    CGame.Instance.GetOpeningPageData().OpenQuestPageSelectingQuestID(CGame.Instance, CGame.Instance.m_lastSelectedQuest);
                    break;
                case HUDNotificationType.Bounty:
                    CGame.Instance.GetOpeningPageData().OpenQuestPageSelectingQuestID(CGame.Instance, CGame.Instance.m_lastSelectedQuest);
                    break;
                case HUDNotificationType.QuestComplete:
                    CGame.Instance.GetOpeningPageData().OpenQuestPageSelectingQuestID(CGame.Instance, CGame.Instance.m_lastSelectedQuest);
                    break;
            }

            // Zeroing hideTime makes the manager hide the popup on its next update, for every
            // type, including those that open no screen.
            hideTime = 0;
        }
    }
}
