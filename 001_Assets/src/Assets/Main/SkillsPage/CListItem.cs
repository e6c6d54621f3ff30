/*
 * Builds one row of the skills page's scrolling list as a small tree of GameObjects under a given
 * panel: a root with a drag-scroll box collider, a CIcon, and a two-line UILabel. One constructor
 * fills the row from a skill, with the icon looked up by skill ID and the label showing the name
 * and level. The other fills it from an inventory item, with the icon picked by gender, the label
 * showing name and count, and the icon type chosen by the consumable flag. Both size the collider
 * and label from BOX_SIZE, the panel's clip width and CController.m_uiScaling, and stack rows
 * downward by index. The owner keeps the instance and calls Destroy to remove icon and root
 * together.
 */
using UnityEngine;

namespace Assets.Main.SkillsPage
{
    class CListItem
    {
        /// <summary>
        /// Builds a row for a skill; index is the row's place in the list, and BOX_SIZE sets the
        /// icon size, the row pitch and the label offset.
        /// </summary>
        internal CListItem(CUI_SkillsPage skillsPage, CSkill skill, GameObject panel, int index, UIFont font, float BOX_SIZE)
        {
            // The root is named after the skill template, parented to the panel and put on the
            // panel's layer so it renders with the rest of the panel.
            m_rootObject = new GameObject("skill_"+skill.GetTemplate().m_name);
            m_rootObject.transform.parent = panel.transform;
            m_rootObject.layer = panel.layer;
            m_rootObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f );

            // rough calculation for size of icon background (inv_rightboxiconbg), assume 150% width & height of size
            int hSize = (int)((BOX_SIZE*1.5f)/CController.m_uiScaling);
            // wSize takes the panel's clip width minus room for the icon, then applies the same
            // 1.5 factor; with BOX_SIZE 100, clip width 400 and scaling 1, hSize is 150 and wSize
            // is (400-120)*1.5 = 420.
            int wSize = (int)(((panel.GetComponent<UIPanel>().baseClipRegion.z-(BOX_SIZE*1.2f)) *1.5f)/CController.m_uiScaling);
            
            BoxCollider coll = m_rootObject.AddComponent<BoxCollider>();
            // The collider is hSize tall unless that is no more than one scaled box, in which case
            // one scaled box is used; its width adds one scaled box to wSize, 520 in the example
            // above.
            if (hSize > BOX_SIZE*CController.m_uiScaling)
                coll.size = new Vector3( wSize+(BOX_SIZE*CController.m_uiScaling), hSize, 0.0f);
            else
                coll.size = new Vector3( wSize+(BOX_SIZE*CController.m_uiScaling), BOX_SIZE*CController.m_uiScaling, 0.0f);

            // The centre is worked out before the row is positioned below, so it reads the root's
            // local x as it stands right after parenting.
            coll.center = new Vector3( (wSize+m_rootObject.transform.localPosition.x)/2f + BOX_SIZE, 0.0f, 0.0f);
            // UIDragScrollView lets a drag that starts on the row's collider scroll the list.
            m_rootObject.AddComponent<UIDragScrollView>();

            // The icon file name comes from the skill template manager by skill ID; null becomes
            // empty so the length check below cannot fail.
            string iconFilename = skillsPage.m_game.GetSkillTemplateManager().getSkillIconFilenameForSkillID(skill.GetTemplate().GetSkillID());
            if (iconFilename == null)
                iconFilename = string.Empty;

            // Drops the last four characters, so a name like fire.png becomes fire; names of four
            // characters or fewer are passed on unchanged.
            if (iconFilename.Length > 4)
            {
                iconFilename = iconFilename.Substring(0, (iconFilename.Length-4));
            }

            // Passes the skill ID and ICON_TYPE.SKILL, with null where the equipment row passes an
            // overlay name.
            m_Icon = new CIcon(skillsPage, 
                               iconFilename,
                               m_rootObject,
                               "inv_rightboxiconbg",
                               index,
                               0,
                               skill.GetTemplate().GetSkillID(),
                               ICON_TYPE.SKILL,
                               BOX_SIZE,
                               font,
                               false,
							   false,
							   null,
                               0.75f);
            
            // Position Item 
            m_rootObject.transform.localPosition = new Vector3(panel.transform.localPosition.x + panel.transform.localScale.x/2 - BOX_SIZE*0.6f,
                                                               BOX_SIZE- index*BOX_SIZE,
                                                               -1.0f);           
            
            // Draw label
            GameObject labelContainerObject = new GameObject("labelContainer");
            // The container carries the UI scaling and sits 0.7 box sizes right of the root so the
            // text starts beside the icon; rows at index 0, 1 and 2 sit at y of BOX_SIZE, 0 and
            // -BOX_SIZE.
            labelContainerObject.transform.parent = m_rootObject.transform;
            labelContainerObject.layer = m_rootObject.layer;
            labelContainerObject.transform.localScale = new Vector3(CController.m_uiScaling, CController.m_uiScaling, 1.0f );
            labelContainerObject.transform.localPosition = new Vector3(BOX_SIZE*0.7f, 0.0f, 0.0f);
            
            GameObject labelObject = new GameObject("labelObject");
            labelObject.transform.parent = labelContainerObject.transform;
            labelObject.layer = m_rootObject.layer;
            labelObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            
            // The label is added through the string overload of AddComponent and cast back to
            // UILabel.
            m_label = (UILabel)labelObject.AddComponent("UILabel");
            m_label.bitmapFont = font;
            // Levels are held zero-based and shown one-based, so compiled level 2 of max level 4
            // reads 3/5 under the skill name.
            m_label.text = skill.GetTemplate().m_name + "\n"+ (skill.GetCompiledLevel()+1) + "/" + (skill.GetMaxLevel()+1);
            m_label.pivot = UIWidget.Pivot.Left;
            
            m_label.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            m_label.transform.localScale = new Vector3(0.666f, 0.666f, 1.0f);
            
            // Width and height reuse wSize and hSize, which were divided by the UI scaling,
            // because the container above multiplies the scaling back in.
            m_label.width = wSize;
            m_label.height = hSize;
            
            m_label.gameObject.layer = m_rootObject.layer;

            
            
        } 
        
        /// <summary>
        /// Same layout as the skill row, but for an inventory item; gender picks the icon image and
        /// isConsumable picks the icon type.
        /// </summary>
        internal CListItem(CUI_SkillsPage skillsPage, CItem item, GameObject panel, int index, UIFont font, float BOX_SIZE, GENDER gender, bool isConsumable)
        {
            string name = item.m_itemTemplate.getName();
            m_rootObject = new GameObject("item_"+name);
            m_rootObject.transform.parent = panel.transform;
            m_rootObject.layer = panel.layer;
            m_rootObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f );
            
            // rough calculation for size of icon background (inv_rightboxiconbg), assume 150% width & height of size
            int hSize = (int)((BOX_SIZE*1.5f)/CController.m_uiScaling);
            int wSize = (int)(((panel.GetComponent<UIPanel>().baseClipRegion.z-(BOX_SIZE*1.2f)) *1.5f)/CController.m_uiScaling);
            
            BoxCollider coll = m_rootObject.AddComponent<BoxCollider>();
            // Unlike the skill row, the collider height is hSize here with no one-box minimum.
            coll.size = new Vector3( wSize+(BOX_SIZE*CController.m_uiScaling), hSize, 0.0f);
            coll.center = new Vector3( (wSize+m_rootObject.transform.localPosition.x)/2f + BOX_SIZE, 0.0f, 0.0f);
            m_rootObject.AddComponent<UIDragScrollView>();
            
            // The icon name is used as returned, with no trimming and no null check.
            string iconFilename = item.m_itemTemplate.getIconImage(gender);
            
            // Consumables get ICON_TYPE.CONSUMABLE with no overlay; other items get
            // ICON_TYPE.EQUIPMENT plus the favourite_overlay name and the item's IsFavourite flag,
            // and both pass the server inventory ID.
            if(isConsumable)
            {
                m_Icon = new CIcon(skillsPage, 
                                   iconFilename,
                                   m_rootObject,
                                   "inv_rightboxiconbg",
                                   index,
                                   0,
                                   item.m_ServerInventoryID,
                                   ICON_TYPE.CONSUMABLE,
                                   BOX_SIZE,
                                   font,
                                   false,
								false,
                                   null,
                                   0.75f);
            }
            else
            {
                m_Icon = new CIcon(skillsPage, 
                                   iconFilename,
                                   m_rootObject,
                                   "inv_rightboxiconbg",
                                   index,
                                   0,
                                   item.m_ServerInventoryID,
                                   ICON_TYPE.EQUIPMENT,
                                   BOX_SIZE,
                                   font,
                                   false,
								item.IsFavourite,
								"favourite_overlay",
                                   0.75f);
            }
            
            // Position Item 
            m_rootObject.transform.localPosition = new Vector3(panel.transform.localPosition.x + panel.transform.localScale.x/2 - BOX_SIZE*0.6f,
                                                               BOX_SIZE- index*BOX_SIZE,
                                                               -1.0f);
            // Draw label
            GameObject labelContainerObject = new GameObject("labelContainer");
            labelContainerObject.transform.parent = m_rootObject.transform;
            labelContainerObject.layer = m_rootObject.layer;
            labelContainerObject.transform.localScale = new Vector3(CController.m_uiScaling, CController.m_uiScaling, 1.0f );
            labelContainerObject.transform.localPosition = new Vector3(BOX_SIZE*0.7f, 0.0f, 0.0f);
            
            GameObject labelObject = new GameObject("labelObject");
            labelObject.transform.parent = labelContainerObject.transform;
            labelObject.layer = m_rootObject.layer;
            labelObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            
            m_label = (UILabel)labelObject.AddComponent("UILabel");
            m_label.bitmapFont = font;
            // The second line shows the item's m_number where the skill row shows its level.
            m_label.text = name + "\n"+item.m_number;
            m_label.pivot = UIWidget.Pivot.Left;
            
            m_label.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            m_label.transform.localScale = new Vector3(0.666f, 0.666f, 1.0f);
            
            m_label.width = wSize;
            m_label.height = hSize;
            
            m_label.gameObject.layer = m_rootObject.layer;
            
        } 
			
        /// <summary>
        /// Destroys the icon first, then the root, which takes the collider and label children with
        /// it.
        /// </summary>
        internal void Destroy()
        {
            m_Icon.Destroy();
            GameObject.Destroy(m_rootObject);
        }

		public CIcon m_Icon;
		private UILabel m_label;
        public GameObject m_rootObject;
	}
}
