using System.Collections.Generic;

/// <summary>
/// A request to open a game page at a given entry: the page id and the ids the page reads
/// (quest id; or shop item, action and category). The page consumes it by setting the id to -1.
/// </summary>
internal class COpenPageInfo
{
	/// <summary>
	/// Page ids follow CGame.GameScreen; the item shop's is eCharacterSelectDataFlags.PopInItemShop.
	/// </summary>
	internal enum OpenPageType
	{
		None = -1,
		Quests = 3
	}

	private int m_openPageID = -1;
	private readonly List<int> m_actionIDs = new List<int>();

	internal COpenPageInfo()
	{
	}

	internal int GetOpenPageID()
	{
		return m_openPageID;
	}

	internal void SetOpenPageID(int openPageID)
	{
		m_openPageID = openPageID;
	}

	internal List<int> GetActionIDs()
	{
		return m_actionIDs;
	}

	internal void OpenItemShopSelectingItem(CGame game, int itemID, int actionID, int category)
	{
		m_openPageID = (int)eCharacterSelectDataFlags.PopInItemShop;
		m_actionIDs.Clear();
		m_actionIDs.Add(itemID);
		m_actionIDs.Add(actionID);
		m_actionIDs.Add(category);
		game.setNextScreen(CGame.GameScreen.ItemShop);
	}

	internal void OpenQuestPageSelectingQuestID(CGame game, int questID)
	{
		m_openPageID = (int)OpenPageType.Quests;
		m_actionIDs.Clear();
		m_actionIDs.Add(questID);
		game.setNextScreen(CGame.GameScreen.Quest);
	}
}
