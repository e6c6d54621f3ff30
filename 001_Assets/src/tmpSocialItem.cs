/*
 * Sizes a toggle item's box collider and its background and checkmark sprites to one length,
 * divided by the global UI scaling.
 */
using UnityEngine;

public class tmpSocialItem : MonoBehaviour
{
	
	private UIToggle m_tmpSocialItem;
	private float m_itemLength = 428.0f;
	
	/// <summary>
	/// Setting this before Start only stores the value, since the toggle is still null; Start then
	/// applies it.
	/// </summary>
	internal float ItemLength
	{
		set
		{
			m_itemLength = value;
			UpdateItemLength();
		}
	}
	
	// Use this for initialization
	void Start ()
	{
		GameObject tempObject = gameObject;
		m_tmpSocialItem = tempObject.GetComponent<UIToggle>();
		
		UpdateItemLength();
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
	
	/// <summary>
	/// For example, a length of 428 with m_uiScaling 2 gives a collider and sprites 214 wide; the
	/// integer cast truncates sprite widths.
	/// </summary>
	void UpdateItemLength()
	{
		if(m_tmpSocialItem != null)
		{
			GameObject backgroundSprite = CUtilities.RecursiveFind(m_tmpSocialItem.gameObject, "imgBackground");
			GameObject checkmarkSprite = CUtilities.RecursiveFind(m_tmpSocialItem.gameObject, "imgCheckmark");
			Vector3 itemCollider = m_tmpSocialItem.GetComponent<BoxCollider>().size;
			
			m_tmpSocialItem.GetComponent<BoxCollider>().size = new Vector3((m_itemLength / CController.m_uiScaling), itemCollider.y, itemCollider.z);
			backgroundSprite.GetComponent<UISprite>().width = (int)(m_itemLength / CController.m_uiScaling);
			checkmarkSprite.GetComponent<UISprite>().width = (int)(m_itemLength / CController.m_uiScaling);
		}
	}
}
