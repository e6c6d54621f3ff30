/*
 * Keeps a vertical stack of HUD popups. CreateNotification chooses a prefab by type, builds the
 * popup, parents it here and shows it with a delay based on the current stack height. Each Update
 * hides expired popups, slides the later ones down in small steps to close the gap, and moves the
 * whole widget right while the group display has more than two members. Init must run before
 * Update, because it caches the widget and its original left anchor.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Main.HUD
{
    public class HUDNotifications : MonoBehaviour
    {
        private const float m_animationTotalTime = 2.5f;
        private GameHUD hud;
        private double m_notificationStartTime = 0;
        private double m_FadeAnimDuration;

        public List<HUDNotificationPopup> notifications;
        public GameObject notificationPrefab;
        public GameObject mobkillNotificationPrefab;
        public GameObject questNotificationPrefab;
		public GameObject levelupNotificationPrefab;
        /// <summary>
        /// Running total of the heights of the popups in the list; a new popup adds its height and
        /// is placed at the new total.
        /// </summary>
        private float startPosition;
        private UIWidget widget;
        private int startLeftPosition;

        public static int NOTIFICATION_DURATION = 5; // in seconds
        public static float SHUFFLE_AMOUNT = 5f; 

        public void Init(GameHUD _hud)
        {
            hud = _hud;
            widget = GetComponent<UIWidget>();
            // The original left anchor is kept so it can be restored when the group shrinks.
            startLeftPosition = widget.leftAnchor.absolute;
        }

        public void Resize()
        {
        }

        public void Highlight(bool highlighted)
        {
        }

        public void Update()
        {
            UpdateHudNotifications();

            // shift the notifications across if there are 3 or more people in the group
            if (hud.groupDisplay.NumberInGroup > 2)
            {
                widget.leftAnchor.absolute = startLeftPosition + (int)hud.groupDisplay.width;
            }
            else
            {
                widget.leftAnchor.absolute = startLeftPosition;
            }
        }

        public void NotificationPopupPressed()
        {
        }

        public void AddNotification(HUDNotificationType notification_type, string in_text, string icon = "")
        {
            string title = string.Empty; 

            // Types without a case get an empty title.
            switch(notification_type)
            {
                case HUDNotificationType.Map:
                    title = "Map";
                    break;
                case HUDNotificationType.Levelup:
                    title = "Level Up!"; 
                    break;
                case HUDNotificationType.Inventory:
                    title = "Inventory";
                    break;
                case HUDNotificationType.Ability:
                    title = "Ability"; 
                    break;
                case HUDNotificationType.PVPRating:
                    title = "New Rating!";
                    break;
                case HUDNotificationType.PVPRank:
                    title = "New Rank!";
                    break;
            }

            CreateNotification(notification_type, title, in_text, null, null);
        }

        public void CreateNotification(HUDNotificationType type, string title, string details, List<string> items, List<string> icons)
        {
            GameObject prefab = notificationPrefab;
            switch (type)
            {
                case HUDNotificationType.QuestUpdate:
                    prefab = questNotificationPrefab;
                    break;
                case HUDNotificationType.Inventory:
                    prefab = mobkillNotificationPrefab;
                    break;
            
				// A new level-up forces any existing level-up popups to hide on the next update,
				// so only the newest remains.
				case HUDNotificationType.Levelup:
					foreach (HUDNotificationPopup notification in notifications)
					{
						if (notification.type == HUDNotificationType.Levelup)
						{
							notification.hideTime = 0f;
						}
					}
					prefab = levelupNotificationPrefab;
					break;
            }

            GameObject newNotification = Instantiate(prefab) as GameObject;
            Transform container = newNotification.transform;
            HUDNotificationPopup popup = newNotification.GetComponent<HUDNotificationPopup>();
            popup.Build(type, title, details, items, icons);
            container.parent = transform;

            // The delay grows with the stack, e.g. a startPosition of 100 gives 2 s. A 40-high
            // popup then moves the total to 140, and the popup is placed at y 140.
            float delay = startPosition / 50;
            startPosition += popup.Show(delay);

            container.localPosition = new Vector2(0, startPosition);
            // The scale is reset after parenting to the HUD.
            container.localScale = Vector3.one;
            notifications.Add(popup);
        }

        public void UpdateHudNotifications()
        {
            // The loop walks backwards so RemoveAt does not skip entries. A hidden popup leaves
            // the list at once, though its object lives until the hide tween ends.
            for (int i = notifications.Count - 1; i >= 0; i--)
            {
                if (notifications[i].hideTime < Time.time)
                {
                    float height = notifications[i].Hide();
                    startPosition -= height;

                    // Entries after the removed one get its height as offset to slide down.
                    for (int j = i + 1; j < notifications.Count; j++)
                        notifications[j].offset += height;

                    notifications.RemoveAt(i);
                }
            }

            for (int i = 0; i < notifications.Count; i++)
            {
                // Each frame moves a popup 5 units down, so a 40 offset takes 8 frames.
                if (notifications[i].offset > 0)
                {
                    Vector3 lp = notifications[i].transform.localPosition;
                    notifications[i].offset -= SHUFFLE_AMOUNT;
                    lp.y -= SHUFFLE_AMOUNT;
                    notifications[i].transform.localPosition = lp;
                }
            }
        }

        /// <summary>
        /// Has the same effect as the level-up branch in CreateNotification.
        /// </summary>
        public void HideLevelupPopup()
        {
            foreach (HUDNotificationPopup notification in notifications)
            {
                if (notification.type == HUDNotificationType.Levelup)
                {
                    notification.hideTime = 0f;
                }
            }
        }
    }
}
