/*
 * Builds and controls one clickable status-effect icon: a root object under a given parent,
 * holding an image child with a texture, a box collider, a button and an IconHandler that forwards
 * input to an IIconProcessor. The texture comes from the effect's template ID through the status
 * and skill-template managers, falling back to the controller's fallback texture when loading
 * fails. Other methods move the root between parents and panels, position it in local or
 * screen-style coordinates, toggle visibility and enabled state, and destroy it. The grid reads
 * and writes m_server_id and m_noLongerRequired to match icons to effects across updates.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Main.HUD
{
    internal class HUDStatusEffectIcon
    {
        private readonly UIButton m_button;
        private readonly InventoryContainer m_inventoryLink;
        private readonly GameObject m_rootObject;
        private readonly Transform m_rootObjTransform;
        /// <summary>
        /// The grid's getIcon compares this against the pressed object, so it must be the object
        /// carrying the IconHandler.
        /// </summary>
        internal GameObject m_ImageObject;
        private BoxCollider m_collider;
        private bool m_active = true;

        internal IconHandler m_iconHandler;

        /// <summary>
        /// Set by the grid before each update and cleared for icons still in use; icons still
        /// flagged afterwards are destroyed.
        /// </summary>
        internal bool m_noLongerRequired;

        internal bool m_selected;

        /// <summary>
        /// Holds the effect template's ID, or stays 0 when the effect is null.
        /// </summary>
        internal int m_server_id;

        internal UITexture m_uiTexture;

        internal bool m_enabled = true;

        /// <summary>
        /// Only setPosition updates this; setLocalPosition and reparenting leave it unchanged.
        /// </summary>
        internal Vector3 m_pos = Vector3.zero;

        public HUDStatusEffectIcon(IIconProcessor iconProcessor, CController controller,
            CCharacterStatusEffect statusEffect, GameObject parent, float iconsize)
        {
            // Without a game, the constructor stops before creating anything, leaving the root,
            // image and button null.
            if (controller.m_game == null)
            {
                return;
            }
            m_rootObject = new GameObject();
            m_rootObjTransform = m_rootObject.transform;
            m_rootObjTransform.parent = parent.transform;
            m_rootObjTransform.localScale = new Vector3(1f, 1f, 1f);
            m_rootObject.layer = parent.layer;
            if (statusEffect != null)
            {
                m_rootObject.name = "status_icon_" + statusEffect.m_statusEffectTemplate.m_name;
                m_server_id = statusEffect.m_statusEffectTemplate.m_ID;
            }
            else
            {
                m_rootObject.name = "Blank icon";
            }

            CStatusEffectManager statusManager = controller.m_game.GetStatusManager();
            CSkillTemplateManager skillTemplateManager = controller.m_game.GetSkillTemplateManager();

            // The info is found here by template ID, whereas the grid's popup looks it up by the
            // effect level's template ID.
            CStatusEffectInfo effectInfo = statusManager.GetStatusEffectInfoForID(m_server_id);
            int iconID = effectInfo.m_iconID;
            string icon_src = skillTemplateManager.getSkillIconFilenameForIconID(iconID);

            Texture2D tex = null;

            if (icon_src != null)
            {
                icon_src = icon_src.Replace(".png", string.Empty);
                tex = CController.LoadTextureForFilename("Icons/" + icon_src);
            }

            if (tex == null)
            {
                tex = controller.FailedToLoadTexture;
            }

            // If even the fallback texture is missing, the root object stays but has no image,
            // collider, button or handler.
            if (tex == null)
            {
                return;
            }

            m_ImageObject = new GameObject();
            m_ImageObject.layer = parent.layer;
            Transform transformImageObject = m_ImageObject.transform;
            transformImageObject.parent = m_rootObjTransform;
            m_ImageObject.name = "ImageObject";

            m_uiTexture = m_ImageObject.AddComponent<UITexture>();
            m_uiTexture.shader = Shader.Find("Unlit/Transparent Colored");
            m_uiTexture.mainTexture = tex;
            // Texture size and collider size both come from iconsize, so the clickable area
            // matches the drawn square.
            m_uiTexture.width = (int) iconsize;
            m_uiTexture.height = (int) iconsize;

            transformImageObject.localScale = new Vector3(1f, 1f, 1f);
            transformImageObject.localPosition = new Vector3(0f, 0f, 0f);
            m_uiTexture.depth = 1;

            m_collider = m_ImageObject.AddComponent<BoxCollider>();
            m_collider.size = new Vector3(iconsize, iconsize, 0f);

            m_button = m_ImageObject.AddComponent<UIButton>() as UIButton;
            m_button.hover = new Color(1f, 1f, 1f, 1f);
            m_button.disabledColor = new Color(0.9f, 0.9f, 0.9f, 0.5f);

            m_iconHandler = m_ImageObject.AddComponent<IconHandler>();
            m_iconHandler.setProcessor(iconProcessor);
        }

        internal InventoryContainer InventoryLink
        {
            get { return m_inventoryLink; }
        }

        internal GameObject RootObject
        {
            get { return m_rootObject; }
        }

        internal UIButton getButton()
        {
            return m_button;
        }

        public void setPosition(Vector3 newPos)
        {
            m_pos = newPos;
            // Converts screen-style coordinates (origin top-left, y down) to local ones centred on
            // the screen with y up: on a 1280x720 screen, (640, 360) becomes (0, 0) and (0, 0)
            // becomes (-640, 360).
            m_rootObjTransform.localPosition = new Vector3((newPos.x - (Screen.width/2f)), ((Screen.height/2f) - newPos.y), newPos.z);
        }

        public Vector3 GetPosition()
        {
            Vector3 position = m_rootObjTransform.localPosition;
            // Inverse of setPosition, computed from the current local position rather than from
            // m_pos.
            Vector3 myPos = new Vector3(position.x + (Screen.width/2f), (Screen.height/2f) - position.y, position.z);
            return myPos;
        }

        public void setLocalPosition(Vector3 newPos)
        {
            m_rootObjTransform.localPosition = newPos;
        }

        public Vector3 getLocalPosition()
        {
            return m_rootObjTransform.localPosition;
        }

        public void select(GameObject panel)
        {
            m_selected = true;
            UIPanel p = panel.GetComponent<UIPanel>();
            m_rootObjTransform.parent = panel.transform;
            m_uiTexture.panel = p;
            // Saving the material before ParentHasChanged is what lets the step below put it back.
            Material mat = m_uiTexture.material;
            m_uiTexture.ParentHasChanged();

            if (m_uiTexture.material == null && mat != null)
            {
                // Force the material back... there seems to be a bug
                // whereby material is being nulled if there is a change in parenting
                m_uiTexture.material = mat;
            }
        }

        public void setEnabled(bool enable)
        {
            // Skips touching the button when the state is unchanged.
            if (enable == m_enabled)
            {
                return;
            }
            m_enabled = enable;
            m_button.isEnabled = enable;
        }

        public void deSelect(GameObject panel)
        {
            m_selected = false;
            m_rootObjTransform.parent = panel.transform;
            UIPanel p = panel.GetComponent<UIPanel>();
            if (p != null)
            {
                m_uiTexture.panel = p;
            }
            Material mat = m_uiTexture.material;
            m_uiTexture.ParentHasChanged();

            // Unlike select, this restores whenever the material is null, even if the saved one
            // was null too.
            if (m_uiTexture.material == null)
            {
                // Force the material back... there seems to be a bug
                // whereby material is being nulled if there is a change in parenting
                m_uiTexture.material = mat;
            }
        }

        public void Destroy()
        {
            Object.Destroy(m_rootObject);
        }

        public void SetActive(bool newActive)
        {
            if (m_rootObject != null)
            {
                CUtilities.SetActiveRecursively(m_rootObject, newActive);
            }
            // Recorded even when there is no root object, so IsActive reports the requested state.
            m_active = newActive;
        }

        public bool IsActive()
        {
            return m_active;
        }

        /// <summary>
        /// Returns the first non-null entry with the given id, or null; null entries are skipped
        /// and the loop stops at the first match.
        /// </summary>
        internal static CIcon GetIconForServerID(int serverID, List<CIcon> theList)
        {
            CIcon selectedIcon = null;
            for (int count = 0; (count < theList.Count) && (selectedIcon == null); count++)
            {
                CIcon icon = theList[count];
                if ((icon != null) && (icon.m_server_id == serverID))
                {
                    selectedIcon = theList[count];
                }
            }
            return selectedIcon;
        }

        internal void CheckParent(GameObject parent)
        {
            // When already under this parent nothing changes; otherwise the root takes the
            // parent's layer and its scale is reset to 1.
            if (m_rootObjTransform.parent.gameObject == parent)
            {
                return;
            }
            m_rootObjTransform.parent = parent.transform;
            m_rootObject.layer = parent.layer;
            m_rootObjTransform.localScale = new Vector3(1f, 1f, 1f);
        }
    }
}
