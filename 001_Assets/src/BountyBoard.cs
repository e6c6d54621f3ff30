/*
 * Keeps the client's copy of the daily bounty list and limits sent by the server, and turns it
 * into bounty board conversation content. RecBounties parses a '~'-separated message, replaces the
 * static list through RecBounty, tells the game NPC to update and then calls RebuildConversation.
 * RebuildConversation reads the list and the player's quest progress to choose which conversation
 * writers and menu entries to add. The query helpers all read the same static list. Init must
 * supply the controller before any method that dereferences mController, such as RecBounties,
 * IsBountyDone or SendDropBountyRequest.
 */
using System;
using System.Collections.Generic;
using System.Linq; 
using Assets.Engine.Enums;
using UnityEngine;

internal static class BountyBoard
{
    // Bounty related constants
    public const String BB_BOUNTY_DATA = "BB-DATA";
    public const String BB_PURCHASE_BOUNTY = "BB-BUY";
    
    // These values are populated by the server
    private static CController mController;
    /// <summary>
    /// Fields 1 to 6 of the message parsed by RecBounties fill these, in declaration order except
    /// that the free count is read before the paid count.
    /// </summary>
    public static int Token = 0;
    public static int MaxBountiesToday = 0;
    public static int MaxConcurrent = 0;
    public static int NumPaidBountiesAvailableToday = 0;
    public static int NumFreeBountiesAvailableToday = 0;
    public static int MinimumLevelRequirement = 0;
    /// <summary>
    /// Cleared and refilled on each complete RecBounties message.
    /// </summary>
    private static List<Bounty> mBounties = new List<Bounty>(5);

    public struct Bounty
    {
        /// <summary>
        /// Arrives as the integer in the fourth '^' field of a bounty, so NotReady is 0,
        /// Purchasable 1, Available 2 and so on. CountRemainingPaidBounties relies on this order:
        /// every value after Purchasable counts as already bought.
        /// </summary>
        public enum tStatus
        {
            NotReady,
            Purchasable,
            Available,
            Started,
            Completed,
            HandedIn,
            Dropped
        }

        public String Name;
        public int QuestID;
        public int Cost;
        public tStatus Status;
    }

    enum BountyBoardMessageType
    {
        /// <summary>
        /// Written as the first variable-length integer of the drop request.
        /// </summary>
        DropBounty = 1,
    }

    static BountyBoard()
    {
        mBounties.Clear();
    }

    /// <summary>
    /// These getters take a list index, not a quest ID; an index outside the list throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public static String GetBountyName(int bounty)
    {
        return mBounties[bounty].Name;
    }

    public static int GetBountyQuestID(int bounty)
    {
        return mBounties[bounty].QuestID;
    }

    public static int GetBountyCost(int bounty)
    {
        return mBounties[bounty].Cost;
    }

    public static Bounty.tStatus GetBountyStatus(int bounty)
    {
        return mBounties[bounty].Status;
    }

    public static void Init(CController controller)
    {
        mController = controller;
    }

    /// <summary>
    /// Returns the live list itself, so callers see and share later changes.
    /// </summary>
    public static List<Bounty> GetBounties()
    {
        return mBounties;
    }
    
    /// <summary>
    /// Returns the quest ID of the requested-th paid bounty (zero-based), skipping free ones. For
    /// costs [0, 50, 0, 20] and requested 1, index 1 lowers requested to 0 and index 3 returns its
    /// quest ID. The result is -1 when there are too few paid bounties.
    /// </summary>
    public static int GetPaidQuest(int requested)
    {
        for (int i = 0; i < mBounties.Count; i++)
        {
            if (mBounties[i].Cost != 0)
            {
                if (requested == 0)
                {
                    return mBounties[i].QuestID;
                }

                requested--;
            }
        }

        return -1;
    }

    /// <summary>
    /// Adds the cost of each paid bounty whose quest IsBountyDone does not report as done. Each
    /// paid entry triggers a quest holder lookup, so the game must be loaded.
    /// </summary>
    public static int GetPaidQuestsTotalCost()
    {
        int totalCost = 0;
        for (int i = 0; i < mBounties.Count; i++)
        {
            if (mBounties[i].Cost != 0)
            {
                if (false == IsBountyDone(mBounties[i].QuestID))
                {
                    totalCost += mBounties[i].Cost;
                }
            }
        }
        return totalCost;
    }

    public static int GetAvailablePaidQuestsCount()
    {
        // Counts paid bounties that are Available; Purchasable ones are not counted.
        return mBounties.Aggregate(0, (total, next) => 
            next.Cost != 0 && next.Status == Bounty.tStatus.Available ? total + 1 : total);
    }

    public static int GetFirstPurchasableBounty()
    {
        // Returns a list index rather than a quest ID, or -1 if no paid bounty is Purchasable.
        return mBounties.FindIndex(next =>   next.Cost != 0 && next.Status == Bounty.tStatus.Purchasable);
    }

    public static void GetPaidQuestInfo(int index, out int questid, out int cost)
    {
        Bounty bounty = mBounties[index];
        questid = bounty.QuestID;
        cost = bounty.Cost;
    }

    /// <summary>
    /// Does nothing unless the game is ready and the open conversation is a
    /// BountyBoardConversation. Otherwise it clears the old content and variables, builds new
    /// content and then sets the variables again.
    /// </summary>
    public static void RebuildConversation()
    {
        if (CGame.Ready == false)
        {
            return;
        }

        BountyBoardConversation conv = CGame.ConversationHUD.m_conversation as BountyBoardConversation;
        if (null == conv)
        {
            return;
        }

        conv.ClearConversation();
        CGame.ConversationHUD.ClearOldConvoVariables();

        if (mController.m_game.GetPlayer().GetLevel() >= MinimumLevelRequirement)
        {
            conv.MakeConversation( BountyBoardConversation.ConvWriterType.BB_Start_Conversation , default(BountyBoardConversation.MakeConvParam));

            int activeCount = 0;
            int handedInCount = 0;
            bool bBountyHandIn = false;
            BountyBoardConversation.MakeConvParam curStartedBountyParam = new BountyBoardConversation.MakeConvParam();
            // First pass. HandedIn and Dropped are counted together as finished. Each Started
            // bounty counts as active and gets a hand-in entry if its quest is done.
            // curStartedBountyParam ends up holding the last Started bounty in list order.
            foreach (Bounty bounty in mBounties)
            {
                switch (bounty.Status)
                {
                    case Bounty.tStatus.HandedIn:
                    case Bounty.tStatus.Dropped:
                        handedInCount++;
                        break;
                    case Bounty.tStatus.Started:
                        if (IsBountyDone(bounty.QuestID))
                        {
                            bBountyHandIn = true;
                            conv.AddBountyMenuEntry(bounty.Name, bounty.QuestID, bounty.Cost, mController);
                        }
                        activeCount++;
                        curStartedBountyParam.QuestID = bounty.QuestID;
                        curStartedBountyParam.QuestName = bounty.Name;
                        break;
                }
            }

            // A pending hand-in takes priority. Otherwise a started bounty gets a drop entry,
            // provided its quest ID is positive. Otherwise the "no more bounties" message is shown
            // when the finished count equals either daily limit. For example, with
            // MaxBountiesToday 3 and three finished bounties, the message is shown.
            if (bBountyHandIn)
            {
                conv.MakeConversation( BountyBoardConversation.ConvWriterType.BB_Bounty_Hand_In  , default(BountyBoardConversation.MakeConvParam));

            }
            else if (activeCount > 0)
            {
                if (curStartedBountyParam.QuestID > 0)
                {
                    conv.AddDropBountyMenuEntry(curStartedBountyParam);
                }
            }
            else if ((handedInCount == MaxBountiesToday) || (handedInCount == NumFreeBountiesAvailableToday + NumPaidBountiesAvailableToday))
            {
                conv.MakeConversation( BountyBoardConversation.ConvWriterType.BB_No_More_Bounties_Complete  , default(BountyBoardConversation.MakeConvParam));
            }

            // Second pass. It lists Available bounties only while active plus listed stays below
            // MaxConcurrent. With MaxConcurrent 2 and one Started bounty, at most one Available
            // entry is added. Purchasable bounties are not listed here.
            for (int i = 0; i < mBounties.Count && activeCount < MaxConcurrent; ++i)
            {
                Bounty bounty = mBounties.ElementAt(i);
                switch (bounty.Status)
                {
                    case Bounty.tStatus.Available:
                        conv.AddBountyMenuEntry(bounty.Name, bounty.QuestID, bounty.Cost, mController);
                        ++activeCount;
                        break;
                    case Bounty.tStatus.Purchasable:
                    default:
                        break;
                }
            }

            // Purchase entries are added only when a concurrent slot is still free after both
            // passes.
            if (activeCount < MaxConcurrent)
            {
                conv.BuildPurchaseBountiesMenuEntries();
            }
        }
        else
        {
            conv.MakeConversation( BountyBoardConversation.ConvWriterType.BB_Start_Conversation_Under_level  , default(BountyBoardConversation.MakeConvParam));
        }

        CGame.ConversationHUD.SetConvoVariables();
    }

    /// <summary>
    /// Counts bounties in the Started state; the result matches CountActiveBounties.
    /// </summary>
    public static int CountActive()
    {
        int count = 0;
        foreach (Bounty bounty in mBounties)
        {
            switch (bounty.Status)
            {
                case Bounty.tStatus.Started:
                    count++;
                    break;
                default:
                    break;
            }
        }
        return count;
    }

    /// <summary>
    /// Empty fields are removed before indexing, so an empty field shifts every later index. Field
    /// 0 is not read here. For "X~5~3~2~1~2~10~Hunt^101^0^2", Token is 5, MaxBountiesToday 3,
    /// MaxConcurrent 2, free 1, paid 2, minimum level 10, and one bounty follows.
    /// </summary>
    public static void RecBounties(string text)
    {
        String[] data = text.Split(new char[] { '~' }, StringSplitOptions.RemoveEmptyEntries);

        // With fewer than seven fields the old data is kept, but the NPC update and rebuild still
        // run. The header is parsed before the list is cleared, so a FormatException there leaves
        // the old list intact.
        if (data.Length >= 7)
        {
            Token = Int32.Parse(data[1]);
            MaxBountiesToday = Int32.Parse(data[2]);
            MaxConcurrent = Int32.Parse(data[3]);
            NumFreeBountiesAvailableToday = Int32.Parse(data[4]);
            NumPaidBountiesAvailableToday = Int32.Parse(data[5]);
            MinimumLevelRequirement = Int32.Parse(data[6]);
            mBounties.Clear();
            for (int i = 7; i < data.Count(); ++i)
            {
                RecBounty(data[i]);
            }
        }
        if (mController.m_game != null) {
            mController.m_game.UpdateBasicNPCForBountyBoard(440);
        }
        // Rebuilds at once so an open board shows the new data.
        RebuildConversation();
    }

    /// <summary>
    /// An entry with fewer than four '^' fields is skipped and any extra fields are ignored. For
    /// "Hunt^101^0^2" the bounty has name Hunt, quest 101, cost 0 (free) and status Available.
    /// </summary>
    private static void RecBounty(string text)
    {
        String[] data = text.Split(new char[] { '^' }, StringSplitOptions.RemoveEmptyEntries);

        if (data.Length < 4)
        {
            return;           
        }

        Bounty bounty = new Bounty()
                            {
                                Name = data[0],
                                QuestID = Int32.Parse(data[1]),
                                Cost = Int32.Parse(data[2]),
                                Status = (Bounty.tStatus)Int32.Parse(data[3])

                            };
        
        mBounties.Add(bounty);
    }

    /// <summary>
    /// Checks stages 0 through m_num_stages - 2, so the last stage is never required. A three-stage
    /// quest counts as done once stages 0 and 1 are complete, and a one-stage quest always counts
    /// as done.
    /// </summary>
    public static bool IsBountyDone(int questID)
    {
        QuestHolder QH = mController.m_game.GetQuestHolder();
        QuestTemplate Q = QH.GetQuestTemplate(questID);

        for (int index = 0; index < Q.m_num_stages - 1; ++index)
        {
            if (QH.IsStageComplete(questID, index) == false)
            {
                return false;
            }
        }

        return true;
    }

    public static void NotifiedQuestStarted(int questID)
    {
    }

    public static void NotifiedQuestCompleted(int questID)
    {
    }

    /// <summary>
    /// Returns true if the provided quest is available to be undertaken as a bounty.
    /// </summary>
    /// <remarks>
    /// This will return false if the maximum number of concurrent bounties has
    /// been reached.
    /// </remarks>
    public static bool IsAvailable(int questId)
    {
        // The concurrency limit is checked before the quest is looked up.
        if (CountActiveBounties() >= MaxConcurrent)
        {
            return false;
        }

        for (int index = 0; index < mBounties.Count; ++index)
        {
            if (mBounties[index].QuestID == questId)
            {
                // Purchasable counts here as well, so an unbought paid bounty also returns true
                // from IsNotYetAvailable.
                if ((mBounties[index].Status == Bounty.tStatus.Available) ||
                     (mBounties[index].Status == Bounty.tStatus.Purchasable))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns true if the provided quest is not yet unlocked or is a paid one not yet purchased.
    /// </summary>
    public static bool IsNotYetAvailable(int questId)
    {
        // Any matching entry in a listed state is enough; a quest ID that is not in the list
        // returns false.
        for (int index = 0; index < mBounties.Count; ++index)
        {
            if (mBounties[index].QuestID == questId)
            {
                if ((mBounties[index].Status == Bounty.tStatus.NotReady) ||
                    (mBounties[index].Status == Bounty.tStatus.Purchasable))
                {
                    return true;
                }
            }
        }

        return false;
    }

    private static int CountActiveBounties()
    {
        int count = 0;
        for (int index = 0; index < mBounties.Count; ++index)
        {
            if (mBounties[index].Status == Bounty.tStatus.Started)
            {
                ++count;
            }
        }

        return count;
    }

    /// <summary>
    /// Starts from the server's paid count and subtracts each paid bounty whose status is past
    /// Purchasable. With 3 paid bounties and paid statuses Available, Purchasable and HandedIn, the
    /// result is 3 - 2 = 1. Entries with a cost of zero or less are skipped.
    /// </summary>
    public static int CountRemainingPaidBounties()
    {
        int countRemainingPaidBounties;
        countRemainingPaidBounties = NumPaidBountiesAvailableToday;

        for (int i = 0; i < mBounties.Count; ++i)
        {
            if (mBounties[i].Cost <= 0)
            {
                continue;
            }

            if (mBounties[i].Status > Bounty.tStatus.Purchasable)
            {
                --countRemainingPaidBounties;
            }
        }

        return countRemainingPaidBounties;
    }

    /// <summary>
    /// Returns true if the provided quest Id corresponds to one of the bounties we've got.
    /// </summary>
    public static bool IsQuestABounty(int questId)
    {
        for (int index = 0; index < mBounties.Count; ++index)
        {
            if (mBounties[index].QuestID == questId)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Drops the provided quest, if it's a bounty.   Currently this doesn't do any locally related checking to ensure
    /// that the quest is a bounty, it just sends the request to the server to deal with.
    /// </summary>
    public static void SendDropBountyRequest(int questId)
    {
        // Writes the message type and then the quest ID as variable-length integers, and sends
        // them reliable and ordered. The local list is not changed here.
        Lidgren.Network.NetOutgoingMessage message = mController.m_networkManager.createMessage(NetworkCommandType.BountyBoard);
        message.WriteVariableInt32((int)BountyBoardMessageType.DropBounty);
        message.WriteVariableInt32(questId);
        mController.m_networkManager.m_client.SendMessage(message, Lidgren.Network.NetDeliveryMethod.ReliableOrdered);
    }
}
