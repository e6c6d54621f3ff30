/*
 * Handles the two resurrection choices on the respawn popup: using an idol or totem from the
 * inventory, or resurrecting at a leystone. Each choice either sends a resurrection message or
 * hides this popup and opens a confirm popup for the player's character.
 */
using UnityEngine;


public class RespawnPopup : MonoBehaviour {
	
	#region general purpose methods
	
	internal void Destroy()
	{
        GameObject.Destroy(this.gameObject);
	}
	
	
	private CItem GetResurrectItem()
	{
		// An idol is preferred and a totem is tried only when no idol is found; the result is null
		// if the player has neither.
		CItem resurrectItem = CGame.Instance.m_playersInvent.GetItemOfInventoryIDType(EInventoryIDType.IDType_IDOL);
		if (resurrectItem == null)
		{
			resurrectItem = CGame.Instance.m_playersInvent.GetItemOfInventoryIDType(EInventoryIDType.IDType_TOTEM);
		}
		return resurrectItem;
	}
	
	#endregion
	
	public void ResurrectWithIdolPressed()
	{
		CItem resurrectItem = GetResurrectItem();
		if (resurrectItem != null)
		{
			NetworkManager networkManager = CController.instance.m_networkManager;
			networkManager.SendResurrectionMessage(true, resurrectItem.m_ServerInventoryID);
		}
		else
		{
			
			// With no item, this popup hides and an item-shop popup appears that names the totem.
			base.gameObject.SetActive(false);
			
			CItemTemplate idolTemplate = CController.instance.m_masterItemsManager.GetItemTemplateForID((int)EInventoryIDType.IDType_TOTEM);
			string idolName = string.Empty;
			if (idolTemplate != null)
			{
				idolName = idolTemplate.getName();
			}
			CController.instance.AddConfirmPopup(idolName, PopupDataContainer.POPUP_TYPE.POPUP_RES_TO_ITEMSHOP, HW_SOUND_EFFECT_ID.HW_SEI_POPUP,
			                                     (int)CGame.ThePlayer.CharacterData.m_ServerCharacter_id, 0, 0);
		}
	}
	
	
	public void ResurrectAtLeystonePressed()
	{
		CItem resurrectItem = GetResurrectItem();
		if (resurrectItem != null)
		{
			// Holding an item leads to a confirm popup naming it rather than an immediate leystone
			// resurrection.
			CItemTemplate resItemTemplate = CController.instance.m_masterItemsManager.GetItemTemplateForID(resurrectItem.GetTemplateID());
			string resItemName = string.Empty;
			
			if ( resItemTemplate != null )
			{
				resItemName = resItemTemplate.getName();
			}
			
			base.gameObject.SetActive(false);
			CController.instance.AddConfirmPopup(resItemName, PopupDataContainer.POPUP_TYPE.POPUP_CONFIRM_RES, HW_SOUND_EFFECT_ID.HW_SEI_POPUP,
			                                     (int)CGame.ThePlayer.CharacterData.m_ServerCharacter_id, 0, 0);
		}
		else
		{
			NetworkManager networkManager = CController.instance.m_networkManager;
			// With no item, resurrection is sent at once with no inventory ID (−1).
			networkManager.SendResurrectionMessage(false, -1);
		}
	}
	
}
