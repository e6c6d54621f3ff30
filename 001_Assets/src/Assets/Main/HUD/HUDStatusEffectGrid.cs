/*
 * Lays out one character's status effects as a grid of icons under a parent object and manages a
 * single details popup for them. UpdateStatusEffects is the main entry point. It marks every
 * existing icon as unneeded, then walks the new effect list, reusing icons whose id matches an
 * effect's template ID or creating new ones, and positions them row by row. Whatever stayed marked
 * is then destroyed. Pressing an icon reaches IIconProcessor.IconPressed, which looks the effect
 * up in the list stored by the last update and opens a popup; later updates refresh or close that
 * popup. SetUpForPlayerEffects or SetUpForTargetEffects must run before updating, since they set
 * the start point and spacing that the layout reads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Main.HUD
{
    internal class HUDStatusEffectGrid : IStatusPopupHolder, IIconProcessor
    {
        private const float HW_C_HUD_STATUS_EFFECT_NUM_IN_ROW = 8f;

        private const float HW_C_HUD_STATUS_EFFECT_PADDING = 3f;

        /// <summary>
        /// Icon size in UI units; one column or row step is width plus padding, 25 + 3 = 28.
        /// </summary>
        private const float HW_C_HUD_STATUS_EFFECT_WIDTH = 25f;

        /// <summary>
        /// This value drives the row/column split in UpdateStatusEffects, while m_numInRows only
        /// feeds the total row width, so the two must stay equal for the rows to stay centred.
        /// </summary>
        private const int numberOfEffectsPerLine = 8;

        private readonly CController m_controller;

        /// <summary>
        /// When true, each new row sits lower (y decreases per row); otherwise each new row sits
        /// higher.
        /// </summary>
        private readonly bool m_descending;

        private readonly GameObject m_parent;

        /// <summary>
        /// Popups are parented here rather than under m_parent.
        /// </summary>
        private readonly GameObject m_popupParent;

        private readonly List<HUDStatusEffectIcon> m_statusIcons = new List<HUDStatusEffectIcon>();

        private readonly GameObject m_statusDetailsTemplate;

        private float m_numInRows;

        private float m_statusEffectPad;

        private float m_statusEffectStartX;

        private float m_statusEffectStartY;

        private float m_statusEffectWidth;

        /// <summary>
        /// Holds the list from the latest UpdateStatusEffects call by reference; IconPressed
        /// searches it, so a press before any update finds nothing.
        /// </summary>
        private List<CCharacterStatusEffect> m_statusEffects;

        /// <summary>
        /// At most one popup is open at a time; every path that replaces or closes it destroys the
        /// old one and nulls this field.
        /// </summary>
        private StatusEffectBox m_statusPopup;

        private float m_totalWidth;

        internal HUDStatusEffectGrid(bool descending, GameObject parent, CController controller,
            GameObject popupParent)
        {
            m_descending = descending;
            m_controller = controller;
            // The popup prefab is loaded once here and instantiated on each press in IconPressed.
            m_statusDetailsTemplate = (GameObject) Resources.Load("prefabs/pnlStatusWindow");
            m_parent = parent;
            m_popupParent = popupParent;
        }

        #region IIconProcessor

        void IIconProcessor.IconPressed(GameObject gameObject)
        {
            // Any open popup is destroyed first, so pressing another icon replaces it, and
            // pressing an icon whose effect is gone just closes it.
            if (m_statusPopup != null)
            {
                m_statusPopup.Destroy();
                m_statusPopup = null;
            }

            HUDStatusEffectIcon icon = getIcon(gameObject);
            if (icon != null)
            {
                int serverID = icon.m_server_id;

                // Icon ids are template IDs, so the effect is found by matching its template ID in
                // the last stored list.
                CCharacterStatusEffect effect = GetStatusEffectForID(serverID);
                if (effect != null)
                {
                    GameObject go = (GameObject) UnityEngine.Object.Instantiate(m_statusDetailsTemplate);
                    m_statusPopup = go.GetComponent<StatusEffectBox>();
                    SetUpForStatusEffect(m_statusPopup, effect);
                    m_statusPopup.GetComponent<UIPanel>().depth = 5;
                    Transform popupTransform = m_statusPopup.transform;
                    popupTransform.parent = m_popupParent.transform;
                    // The scale is the inverse of CController.m_uiScaling on every axis, e.g. 0.5
                    // when the scaling is 2.
                    popupTransform.localScale = new Vector3(1f/ CController.m_uiScaling,
                        1f/ CController.m_uiScaling, 1f/ CController.m_uiScaling);
                    // The y tested here is the prefab's local position after reparenting, and it
                    // only chooses between two fixed spots: y -30 or y 200, both at z -8.
                    if (popupTransform.localPosition.y < 0.0)
                    {
                        popupTransform.localPosition = new Vector3(0f, -30f, -8f);
                    }
                    else
                    {
                        popupTransform.localPosition = new Vector3(0f, 200f, -8f);
                    }
                    // Layer 10 is applied to the whole popup hierarchy so every child is on the
                    // same layer.
                    CUtilities.SetLayerRecursively(m_statusPopup.gameObject, 10);
                }
                // The HUD is told a popup opened even when no effect matched and no popup was
                // made.
                if ((m_controller != null) && (CGame.Instance != null))
                {
                    CGame.GameHUD.StatusPopupOpened(this);
                }
            }
        }

        void IIconProcessor.IconUp(GameObject gameObject)
        {
            // Do nothing
        }

        void IIconProcessor.IconDragged(GameObject gameObject)
        {
            // Do nothing
        }

        void IIconProcessor.IconDragged(GameObject gameObject, Vector2 dragAmount)
        {
            // Do nothing
        }

        void IIconProcessor.IconClicked(GameObject gameObject)
        {
            // Do nothing
        }

        Material IIconProcessor.BackgroundMaterial
        {
            get { return null; }
        }

        Texture2DAtlasManager IIconProcessor.GetAtlasForSprite(string texName)
        {
            return null;
        }

        #endregion
        #region Status Effects

        /// <summary>
        /// Returns the live list, not a copy, so callers that change it change the grid.
        /// </summary>
        internal List<HUDStatusEffectIcon> getListOfStatusIcons()
        {
            return m_statusIcons;
        }

        internal void ClearStatusEffectIcons()
        {
            for (int p = 0; p < m_statusIcons.Count; p++)
            {
                m_statusIcons[p].Destroy();
            }
            m_statusIcons.Clear();
        }

        /// <summary>
        /// This is the mark step used by UpdateStatusEffects; icons still in use get unflagged
        /// there before the sweep.
        /// </summary>
        internal void MarkAsNoLongerRequired()
        {
            for (int p = 0; p < m_statusIcons.Count; p++)
            {
                m_statusIcons[p].m_noLongerRequired = true;
            }
        }

        internal void ClearObsoleteStatusEffectIcons()
        {
            // Walks backwards so that RemoveAt does not shift the indices still to be visited.
            for (int p = m_statusIcons.Count - 1; p >= 0; p--)
            {
                if (m_statusIcons[p].m_noLongerRequired)
                {
                    m_statusIcons[p].Destroy();
                    m_statusIcons.RemoveAt(p);
                }
            }
        }

        /// <summary>
        /// Remembered so that icons created later in UpdateStatusEffects start with the same
        /// visibility.
        /// </summary>
        private bool isShowing = true;

        internal void ShowAllEffects(bool show)
        {
            isShowing = show;
            for (int count = 0; count < m_statusIcons.Count; count++)
            {
                m_statusIcons[count].SetActive(show);
            }
        }

        internal void SetUpForPlayerEffects()
        {
            m_statusEffectWidth = HW_C_HUD_STATUS_EFFECT_WIDTH;
            m_statusEffectPad = HW_C_HUD_STATUS_EFFECT_PADDING;
            m_numInRows = HW_C_HUD_STATUS_EFFECT_NUM_IN_ROW;
            m_totalWidth = m_numInRows*(m_statusEffectWidth + m_statusEffectPad);
            // The Screen.width terms cancel, leaving -totalWidth/2 + width/2. With 8 icons of 25
            // plus 3 padding, totalWidth is 224, so the first icon centre is at -112 + 12.5 =
            // -99.5, which centres the row on x = 0.
            m_statusEffectStartX = Screen.width*0.5f - m_totalWidth*0.5f + m_statusEffectWidth*0.5f -
                                   Screen.width/2f;
            // Player rows start 12.5 below the origin, half an icon width.
            m_statusEffectStartY = -12.5f;
        }

        internal void SetUpForTargetEffects()
        {
            m_statusEffectWidth = HW_C_HUD_STATUS_EFFECT_WIDTH;
            m_statusEffectPad = HW_C_HUD_STATUS_EFFECT_PADDING;
            m_numInRows = HW_C_HUD_STATUS_EFFECT_NUM_IN_ROW;
            m_totalWidth = m_numInRows*(m_statusEffectWidth + m_statusEffectPad);
            m_statusEffectStartX = (Screen.width*0.5f) - (m_totalWidth*0.5f) + (m_statusEffectWidth*0.5f) - (Screen.width/2f);
            // Target rows differ from player rows only in starting 12.5 above the origin instead
            // of below it.
            m_statusEffectStartY = 12.5f;
        }

        internal void UpdateStatusEffects(List<CCharacterStatusEffect> statusEffects)
        {
            m_statusEffects = statusEffects;

            float iconWidth = m_statusEffectWidth;
            float startX = m_statusEffectStartX;
            float startY = m_statusEffectStartY;
            float padding = m_statusEffectPad;

            // Every icon is flagged first; icons matched below are unflagged, and the rest are
            // destroyed by ClearObsoleteStatusEffectIcons at the end.
            MarkAsNoLongerRequired();

            // A null list removes every icon and closes the popup; m_statusEffects is now null as
            // well, so later presses find nothing.
            if (statusEffects == null)
            {
                ClearObsoleteStatusEffectIcons();
                if (m_statusPopup != null)
                {
                    m_statusPopup.Destroy();
                    m_statusPopup = null;
                }
                return;
            }

            // Counts only icons that are actually placed, so slots stay packed when an effect is
            // not counted.
            int iconCount = 0;
            for (int count = 0; count < statusEffects.Count; count++)
            {
                CCharacterStatusEffect effect = statusEffects[count];

                int line = 0;

                // Example with the player setup: the tenth placed icon has iconCount 9, giving row
                // 1 and column 1, so x = -99.5 + 28 = -71.5 and, when descending, y = -12.5 - 28 =
                // -40.5.
                line = (int) Mathf.Floor(iconCount/numberOfEffectsPerLine);
                int startpos = iconCount%numberOfEffectsPerLine;
                float xpos = startX + (iconWidth + padding)*startpos;
                float ypos;
                if (m_descending)
                {
                    ypos = startY - ((iconWidth + padding)*line);
                }
                else
                {
                    ypos = startY + ((iconWidth + padding)*line);
                }

                HUDStatusEffectIcon icon = null;
                bool setPos = false;
                for (int count2 = 0; count2 < m_statusIcons.Count; count2++)
                {
                    if (m_statusIcons[count2].m_server_id == effect.m_statusEffectTemplate.m_ID)
                    {
                        icon = m_statusIcons[count2];
                        icon.CheckParent(m_parent);
                        // Only an icon that is still flagged is counted and repositioned. A second
                        // effect with the same template ID finds it already unflagged, so that
                        // effect takes no slot and moves nothing.
                        if (icon.m_noLongerRequired)
                        {
                            // Only incremement icon count if it's (or was) there
                            iconCount++;
                            icon.m_noLongerRequired = false;
                            setPos = true;
                        }
                        break;
                    }
                }

                if (icon == null)
                {
                    // No icon with this id exists yet, so one is created and takes the next slot.
                    icon = new HUDStatusEffectIcon(this, m_controller, effect, m_parent, iconWidth);
                    icon.SetActive(isShowing);
                    m_statusIcons.Add(icon);
                    iconCount++;
                    setPos = true;
                }

                if (setPos)
                {
                    icon.setLocalPosition(new Vector3(xpos, ypos, -1f));
                }
            }
            // Icons whose effect was absent from the new list are still flagged and are destroyed
            // here.
            ClearObsoleteStatusEffectIcons();

            // Also update any currently-running popup
            if (m_statusPopup != null)
            {
                // The open popup is matched by template ID against the new list; it is refreshed
                // if the effect remains and destroyed otherwise.
                int serverID = m_statusPopup.StatusEffectID;

                CCharacterStatusEffect effect = null;

                for (int count = 0; (count < statusEffects.Count) && (effect == null); count++)
                {
                    CCharacterStatusEffect test = statusEffects[count];
                    if (test.m_statusEffectTemplate.m_ID == serverID)
                    {
                        effect = test;
                    }
                }

                if (effect != null)
                {
                    UpdateBoxForStatusEffect(m_statusPopup, effect);
                }
                else
                {
                    m_statusPopup.Destroy();
                    m_statusPopup = null;
                }
            }
        }

        /// <summary>
        /// Looks up the effect info by the level's template ID, or by -1 when the effect has no
        /// level, then fills a new popup. If no icon filename exists for the info's icon id,
        /// SetData is never called.
        /// </summary>
        private void SetUpForStatusEffect(StatusEffectBox effectDetails, CCharacterStatusEffect statusEffect)
        {
            CStatusEffectLevel level = statusEffect.GetEffectLevel();
            int level_template_id = -1;
            if (level != null)
            {
                level_template_id = level.m_templateID;
            }
            CStatusEffectInfo effectInfo = CGame.Instance.GetStatusManager()
                .GetStatusEffectInfoForID(level_template_id);
            int iconID = effectInfo.m_iconID;

            // Get appropriate icon
            string icon_src = CGame.Instance.GetSkillTemplateManager()
                .getSkillIconFilenameForIconID(iconID);
            if (icon_src != null)
            {
                icon_src = icon_src.Replace(".png", string.Empty);
                string title = statusEffect.m_statusEffectTemplate.m_name;

                // Get description for this effect
                string description = effectInfo.GetDescription(CGame.Instance, statusEffect);

                effectDetails.SetData(this, m_controller, icon_src, title, description,
                    statusEffect.GetExpiryTime(), statusEffect.m_statusEffectTemplate.m_ID);
            }
        }

        /// <summary>
        /// Uses the same lookups as SetUpForStatusEffect but refreshes an existing popup through
        /// UpdateData, which takes the template ID before the expiry time.
        /// </summary>
        private void UpdateBoxForStatusEffect(StatusEffectBox effectDetails, CCharacterStatusEffect statusEffect)
        {
            CStatusEffectLevel level = statusEffect.GetEffectLevel();
            int level_template_id = -1;
            if (level != null)
            {
                level_template_id = level.m_templateID;
            }
            CStatusEffectInfo effectInfo = CGame.Instance.GetStatusManager()
                .GetStatusEffectInfoForID(level_template_id);
            int iconID = effectInfo.m_iconID;

            // Get appropriate icon
            string icon_src = CGame.Instance.GetSkillTemplateManager()
                .getSkillIconFilenameForIconID(iconID);
            if (icon_src != null)
            {
                icon_src = icon_src.Replace(".png", string.Empty);
                string title = statusEffect.m_statusEffectTemplate.m_name;

                // Get description for this effect
                string description = effectInfo.GetDescription(CGame.Instance, statusEffect);

                effectDetails.UpdateData(icon_src, title, description,
                    statusEffect.m_statusEffectTemplate.m_ID, statusEffect.GetExpiryTime());
            }
        }

        #endregion
        #region Functions

        /// <summary>
        /// Matches on the image object, the one carrying the IconHandler that reports presses, not
        /// on the root object.
        /// </summary>
        internal HUDStatusEffectIcon getIcon(GameObject gameObject)
        {
            for (int count = 0; count < m_statusIcons.Count; count++)
            {
                HUDStatusEffectIcon icon = m_statusIcons[count];
                if (icon.m_ImageObject == gameObject)
                {
                    return icon;
                }
            }
            return null;
        }

        internal HUDStatusEffectIcon getIconForStatusEffect(CCharacterStatusEffect statusEffect)
        {
            for (int count = 0; count < m_statusIcons.Count; count++)
            {
                HUDStatusEffectIcon icon = m_statusIcons[count];
                if (icon.m_server_id == statusEffect.m_statusEffectTemplate.m_ID)
                {
                    return icon;
                }
            }
            return null;
        }

        /// <summary>
        /// Linear search of the last stored list; returns the first effect with that template ID,
        /// or null when there is none or no list.
        /// </summary>
        private CCharacterStatusEffect GetStatusEffectForID(int serverID)
        {
            if (m_statusEffects != null)
            {
                for (int count = 0; count < m_statusEffects.Count; count++)
                {
                    CCharacterStatusEffect test = m_statusEffects[count];
                    if (test.m_statusEffectTemplate.m_ID == serverID)
                    {
                        return test;
                    }
                }
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Does nothing when no popup is open, so repeated calls are harmless.
        /// </summary>
        internal void CloseActivePopup()
        {
            if (m_statusPopup != null)
            {
                m_statusPopup.Destroy();
                m_statusPopup = null;
            }
        }

        /// <summary>
        /// Called back when a popup closes itself. The reference is dropped only if that box is the
        /// current popup, so a stale box closing leaves a newer popup tracked.
        /// </summary>
        public void PopupClosed(StatusEffectBox effectBox)
        {
            if (m_statusPopup == effectBox)
            {
                m_statusPopup = null;
            }
        }
    }
}
