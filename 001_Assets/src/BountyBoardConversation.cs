using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// This is the conversation for the bounty board.
/// It's all done essentially in code.
/// </summary>
class BountyBoardConversation : IConversation
{
    /// <summary>
    /// Used to construct the conversation.
    /// </summary>
    public enum ConvWriterType : int
    {
        /// <summary>
        /// Values start at 1. MakeConversation switches on these, and any value it does not list
        /// falls to its default case, which does nothing.
        /// </summary>
        BB_Start_Conversation = 1,
        BB_Start_Conversation_Under_level,
        BB_Q_Start,
        BB_Q_HandIn,
        BB_PaidQ_None,
        BB_PaidQ_Purchase,
        BB_Bounty_Limit_Hit,
        BB_No_More_Bounties_Complete,
        BB_Bounty_Hand_In,
        BB_Bounty_Drop
    };

    /// <summary>
    /// Each value is the numeric ID used to look up text in the "bounty_board_conversation" string
    /// table, so the numbering must match that table's IDs.
    /// </summary>
    private enum StringForBountyBoardConversation
    {
        Welcome = 1,
        QuestStart,
        QuestComplete,
        NoMorePaidBounties,
        PurchaseBountyTokenSingle,
        PurchaseBountyTokenPlural,
        PurchaseBountySingle,
        PurchaseBountyPlural,
        NoMoreBountiesAndCompleted,
        BountyLimitHit,
        NoMoreBountiesButNotYetComplete,
        WelcomeUnderLvlCap,
        BountyHandIn,
        BountyDrop
    }
    /// <summary>
    /// Struct used to transfer conversation data in a neat packet.
    /// </summary>
    public struct MakeConvParam
    {
        public string QuestName { get; set; }
        public int QuestID { get; set; }
    }

    /// <summary>
    /// Maps string IDs to text. The constructor replaces it with the table read from the string
    /// manager.
    /// </summary>
    private readonly IDictionary<int, string> m_bountyBoardConversationText = new Dictionary<int, string>();

    private readonly IStringManager stringManager;
	
	/// <summary>
	/// Constructor
	/// </summary>
    public BountyBoardConversation(NetworkManager networkManager, IStringManager stringManager)
	{
        NetworkManager = networkManager;
        // Build lists to provide a convo interface
        StartPoints = new List<ConvoStart>();  // We don't need many start points for this.     
        ConvoLines = new List<ConvoLine>();
        
        // Used to build conversation
        this.stringManager = stringManager;

        // This must run before MakeConversation below, because building the start line reads the
        // welcome text from this table.
        m_bountyBoardConversationText = stringManager.ReadStringIDsIntoVector("bounty_board_conversation");

        // Clear the conversation for any existing data (should be empty)
        ClearConversation();
        // Build start conversation
        MakeConversation(ConvWriterType.BB_Start_Conversation, new MakeConvParam());
        // There is not a start point for this conversation.
        Line = null;
        // We don't need a parser
        ConvoParser = null;
	}
	
	// Start Points
	public List<ConvoStart> StartPoints { get; set; }
	
	// Conversation lines
	public List<ConvoLine> ConvoLines { get; set; }
	
	// Current Line
	public ConvoLine Line { get; set; }
	
	// The parser for this conversation
	public LoadXML ConvoParser { get; set; }

    public NetworkManager NetworkManager { get; set; }

    // Whether the conversation has been loaded fully from the XML
    public bool IsParsed()
    {
        // This throws if ConvoParser is null, which the constructor leaves it as. The conversation
        // is built in code, not parsed.
        return ConvoParser.bParsingFinished;
    }

    /// <summary>
    /// Clear conversation - empty all lines and all start points.
    /// </summary>
    public void ClearConversation()
    {
        StartPoints.Clear();
        ConvoLines.Clear();
    }

    /// <summary>
    /// Used on first load to set up the opening conversation for the board.
    /// </summary>
    private void BuildStartBBConversation(bool realStart)
    {
        // Add line	-
        ConvoLine convLine = new ConvoLine();
        if (realStart)
        {
            // Only the first build shows the welcome text. A reload starts with empty text, and
            // the server response is then expected to fill it in through MakeConversation.
            ChangeStartBBConversationText(convLine, StringForBountyBoardConversation.Welcome);
        }
        else
        {
            convLine.lineText = string.Empty;
        }

        // Every "[N]No" and "Back" option returns to this tag, so the start line must keep it.
        convLine.lineTag = "START";

        // Add line - MSG:
        ConvoLines.Add(convLine);

        ConvoOption convOption = new ConvoOption();
        convOption.choiceText = "[X]Goodbye.";
        convOption.gotoTag = "-1";
        // ConvoLines[0] is the start line because ClearConversation ran just before it was added.
        // Goodbye is added first, and quest options are later inserted above it, so it stays the
        // last option.
        ConvoLines[0].options.Add(convOption);

        // Set the current line to the start line
        Line = convLine;
    }


    private void ChangeStartBBConversationText(ConvoLine line, StringForBountyBoardConversation BountyBoardOpening)
    {
        if (line != null)
        {
            StringBuilder tempSB = new StringBuilder();
            // Only the bounty-limit text takes an argument: the maximum number of concurrent
            // bounties is formatted into it.
            if (BountyBoardOpening == StringForBountyBoardConversation.BountyLimitHit)
            {
                tempSB.Append(CUtilities.CreateFormattedString(stringManager.GetStringForID(m_bountyBoardConversationText, (int)StringForBountyBoardConversation.BountyLimitHit), BountyBoard.MaxConcurrent));
            }
            else
            {
                tempSB.Append(stringManager.GetStringForID(m_bountyBoardConversationText, (int)BountyBoardOpening));
            }
            line.lineText = tempSB.ToString();
        }
    }

    private void StartBBConversationTextUnderLevel()
    {
        // Add line	- MSG:                
        ConvoLine convLine = new ConvoLine();
        // The minimum level requirement is formatted into the text, so the player sees the level
        // they need.
        convLine.lineText = CUtilities.CreateFormattedString(stringManager.GetStringForID(m_bountyBoardConversationText, (int)StringForBountyBoardConversation.WelcomeUnderLvlCap), BountyBoard.MinimumLevelRequirement);
        convLine.lineTag = "START";

        // Add line - MSG:
        ConvoLines.Add(convLine);

        ConvoOption convOption = new ConvoOption();
        convOption.choiceText = "[X]Goodbye.";
        convOption.gotoTag = "-1";
        ConvoLines[0].options.Add(convOption);

        // Set the current line to the start line
        Line = convLine;
    }

    /// <summary>
    /// Used to build the bounty board conversation ("bb") and request its data from the server.
    /// </summary>
    public bool LoadFromFile(string convName, string playerClassName)
    {
        ClearConversation();
        // The comparison ignores case, so "BB" also matches. Any other name leaves the
        // conversation empty but still returns true.
        switch (convName.ToLower())
        {
            case "bb":
                // Build start conversation
                BuildStartBBConversation(false);
                // The request goes out after the skeleton is built, because the reply adds entries
                // to ConvoLines[0] and changes the start text of Line.
                NetworkManager.ReqServerDynamicDataMessage("BB-DATA");
                break;
        }

        return true;
    }

    /// <summary>
    /// Removes all elements of a bounty's info based on the tag ID.
    /// </summary>
    public void RemoveBountyInfo(int tagID)
    {
        // Options are removed from every line before the lines themselves are removed, so no
        // option is left pointing at a removed line. An ID of -1 clears all the purchase-menu
        // entries.
        foreach (ConvoLine l in ConvoLines)
        {
            l.options.RemoveAll(o => o.infoTag == tagID);
        }
        ConvoLines.RemoveAll(l => l.infoTag == tagID);
    }

    /// <summary>
    /// Inserts the option at the top of the start line's options.
    /// </summary>
    private void AddQuestConvoOption(ConvoOption option)
    {
        // Each new option is inserted at index 0, so the most recent entry is listed first and
        // Goodbye stays at the bottom.
        ConvoLines[0].options.Insert(0, option);
    }

    /// <summary>
    /// Converts a quest into a convo option.
    /// </summary>
    private void AddQuestStart(string questName, int questID)
    {
        // Add opinion 0 convo options
        ConvoOption opOption0 = new ConvoOption
        {
            choiceText = "[BB]" + questName,
            gotoTag = "OPEN_QUEST_" + questID, infoTag = questID
        };

        // The option is added before the quest text is appended below, so the choice shows only
        // the quest name while the detail line shows the name plus the quest text.
        AddQuestConvoOption(opOption0);

        // Append the quest's text when the game is ready.
        if (NetworkManager != null && NetworkManager.m_controller != null && CGame.Ready)
        {
            QuestHolder m_questHolder = CGame.Instance.GetQuestHolder();
            if (m_questHolder != null)
            {
                QuestTemplate m_quest = m_questHolder.GetQuestTemplate(questID);
                if (m_quest != null)
                {
                    questName += "\n\n" + m_quest.questText;
                }
            }
        }

        // Add line - MSG:
        ConvoLine opLine2 = new ConvoLine()
        {
            lineTag = opOption0.gotoTag,
            lineText = CUtilities.CreateFormattedString(stringManager.GetStringForID(m_bountyBoardConversationText, (int)StringForBountyBoardConversation.QuestStart), (questName)),
            infoTag = questID
        };

        // Add opinion 0 convo options
        ConvoOption oppOption20 = new ConvoOption()
        {
            choiceText = "[Y]Yes!",
            gotoTag = "-1",
            infoTag = questID
        };

        // Add convo options
        oppOption20.choiceActions.Add("QUEST_ADD " + (questID));
        // Choosing No goes back to START without running an action. Only Yes sends "QUEST_ADD".
        ConvoOption oppOption21 = new ConvoOption()
        {
            choiceText = "[N]No",
            gotoTag = "START",
            infoTag = questID
        };

        // Add convo options and lines in proper order
        opLine2.options.Add(oppOption20);
        opLine2.options.Add(oppOption21);
        ConvoLines.Add(opLine2);
    }

    /// <summary>
    /// Converts a quest into a complete convo
    /// </summary>
    private void AddQuestHandIn(string questName, int questID)
    {
        // Add opinion 0 convo options
        ConvoOption opOption0 = new ConvoOption
        {
            choiceText = "[C]" + questName,
            gotoTag = "COMPLETE_QUEST_" + questID,
            infoTag = questID
        };

        AddQuestConvoOption(opOption0);

        // Add line - MSG:
        ConvoLine opLine2 = new ConvoLine()
        {
            lineTag = opOption0.gotoTag,
            lineText = CUtilities.CreateFormattedString(stringManager.GetStringForID(m_bountyBoardConversationText, (int)StringForBountyBoardConversation.QuestComplete), (questName)),
            infoTag = questID
        };
        // Add opinion 0 convo options
        ConvoOption oppOption20 = new ConvoOption()
        {
            choiceText = "[Y]Yes!",
            gotoTag = "-1",
            infoTag = questID
        };

        // Add convo options
        oppOption20.choiceActions.Add("STAGE_COMPLETE " + (questID) + " 1");
        // The hand-in action marks stage 1 as complete for this quest ID.
        ConvoOption oppOption21 = new ConvoOption()
        {
            choiceText = "[N]No",
            gotoTag = "START",
            infoTag = questID
        };

        // Add convo options and lines in proper order
        opLine2.options.Add(oppOption20);
        opLine2.options.Add(oppOption21);
        ConvoLines.Add(opLine2);
    }

    private void AddQuestDrop(string questName, int questID)
    {
        // Add opinion 0 convo options
        ConvoOption opOption0 = new ConvoOption
        {
            choiceText = "Abandon Bounty",
            gotoTag = "DROP_QUEST" + questID,
            infoTag = questID
        };

        AddQuestConvoOption(opOption0);

        // Add line - MSG:
        ConvoLine opLine2 = new ConvoLine()
        {
            lineTag = opOption0.gotoTag,
            lineText = CUtilities.CreateFormattedString(stringManager.GetStringForID(m_bountyBoardConversationText, (int)StringForBountyBoardConversation.BountyDrop), (questName)),
            infoTag = questID
        };
        // Add opinion 0 convo options
        ConvoOption oppOption20 = new ConvoOption()
        {
            choiceText = "[Y]Yes",
            gotoTag = "-1",
            infoTag = questID
        };

        // Add convo options
        oppOption20.choiceActions.Add("STAGE_DROPPED " + questID);
        ConvoOption oppOption21 = new ConvoOption()
        {
            choiceText = "[N]No",
            gotoTag = "START",
            infoTag = questID
        };

        // Add convo options and lines in proper order
        opLine2.options.Add(oppOption20);
        opLine2.options.Add(oppOption21);
        ConvoLines.Add(opLine2);
    }

    /// <summary>
    /// Used by network manager
    /// </summary>
    public void AddBountyMenuEntry(string questName, int questID, int cost, CController controller)
    {
        // Removing first makes this call idempotent. If the server sends the same quest twice, it
        // still gets exactly one option and one detail line.
        RemoveBountyInfo(questID); //since this is looped, we should protect against dupes by removing before adding
        MakeConvParam param = new MakeConvParam();
        param.QuestID = questID;
        param.QuestName = questName;
        // A finished bounty gets a hand-in entry instead of a start entry, never both.
        if (BountyBoard.IsBountyDone(questID))
        {
            MakeConversation(BountyBoardConversation.ConvWriterType.BB_Q_HandIn, param);
        }
        else
        {
            MakeConversation(BountyBoardConversation.ConvWriterType.BB_Q_Start, param);
        }
    }

    // No bounties can be purchased because there's no commodity necessary or the bounty limit has been hit.
    private void NoPaidBounties()
    {
        // This line uses the tag "CONFIRM-BUY", which is the same tag as the buy-confirmation
        // line. ReturnLineFromTag returns the first match, so only one of the two should exist at
        // a time.
        ConvoLine opLine1 = new ConvoLine()
        {
            lineText = stringManager.GetStringForID(m_bountyBoardConversationText, (int)StringForBountyBoardConversation.NoMorePaidBounties),
            lineTag = "CONFIRM-BUY",
            infoTag = -1
        };

        ConvoOption oppOption10 = new ConvoOption()
        {
            choiceText = "[X]Ok.",
            gotoTag = "START",
            infoTag = -1
        };

        opLine1.options.Add(oppOption10);

        ConvoLines.Add(opLine1);
    }
    private void PurchaseBountiesStart()
    {
        
        // This reads m_controller before the null check below. The later check guards only the
        // inventory count.
        CItemTemplate template = NetworkManager.m_controller.m_masterItemsManager.GetItemTemplateForID(BountyBoard.Token);
        string itemName = (template == null) ? "UNKNOWN" : template.getName();
        int playerHas = 0;
        if (NetworkManager.m_controller != null && CGame.Ready)
        {
            playerHas = CGame.Instance.m_playersInvent.getInventoryCount(BountyBoard.Token);
        }

        // A negative index means nothing can be bought, and then no purchase entries are added at
        // all.
        int buyIndex = BountyBoard.GetFirstPurchasableBounty();
        if (buyIndex >= 0)
        {
            int tokenNum = BountyBoard.GetBountyCost(buyIndex);
            ConvoOption convOption = new ConvoOption
            {
                choiceText = "[GMB]Get More Bounties.",
                gotoTag = "CONFIRM-BUY",
                infoTag = -1
            };
            ConvoLines[0].options.Insert(0, convOption);

            // If the player has too few tokens, the option is redirected to an explanation line.
            // For example, with a cost of 3 and 2 tokens held, the player gets "PURCHASE-MORE" and
            // no buy action.
            if (playerHas < tokenNum)
            {
                convOption.gotoTag = "PURCHASE-MORE";
                int stringID = 0;
                // The plural text is used for more than one token. A cost of exactly 1 uses the
                // single form.
                if (tokenNum > 1)
                {
                    stringID = (int)StringForBountyBoardConversation.PurchaseBountyTokenPlural;
                }
                else
                {
                    stringID = (int)StringForBountyBoardConversation.PurchaseBountyTokenSingle;
                }
                ConvoLine convLine1 = new ConvoLine()
                {
                    lineText = CUtilities.CreateFormattedString(stringManager.GetStringForID(m_bountyBoardConversationText, stringID), ((NumbersToEnglish)tokenNum).ToString(), itemName // We choose NumbersToEnglish since we don't have a convenient indefinite isPlural() function
                ),
                    lineTag = "PURCHASE-MORE",
                    infoTag = -1
                };

                ConvoLines.Add(convLine1);

                ConvoOption convOption1 = new ConvoOption()
                {
                    choiceText = "[X]Back",
                    gotoTag = "START",
                    infoTag = -1
                };

                // Add convo options and lines in proper order
                convLine1.options.Add(convOption1);
            }
            else
            {
                int stringID = 0;
                if (tokenNum > 1)
                {
                    stringID = (int)StringForBountyBoardConversation.PurchaseBountyPlural;
                }
                else
                {
                    stringID = (int)StringForBountyBoardConversation.PurchaseBountySingle;
                }
                ConvoLine convLine2 = new ConvoLine()
                {
                    lineText = CUtilities.CreateFormattedString(stringManager.GetStringForID(m_bountyBoardConversationText, stringID), ((NumbersToEnglish)tokenNum).ToString(), itemName // We choose NumbersToEnglish since we don't have a convenient indefinite isPlural() function
                ),
                    lineTag = "CONFIRM-BUY",
                    infoTag = -1
                };

                ConvoLines.Add(convLine2);

                ConvoOption convOption2 = new ConvoOption()
                {
                    choiceText = "[Y]Yes!",
                    gotoTag = "START",
                    infoTag = -1
                };
                // The tokens are deleted on the client before the server buy message is sent. The
                // order of actions in this list is the order they are listed.
                convOption2.choiceActions.Add("DELETE_ITEM " + BountyBoard.Token + " " + tokenNum);
                convOption2.choiceActions.Add("SERVER_MESSAGE BB-BUY");

                ConvoOption convOption3 = new ConvoOption()
                {
                    choiceText = "[N]No",
                    gotoTag = "START",
                    infoTag = -1
                };

                // Add convo options and lines in proper order
                convLine2.options.Add(convOption2);
                convLine2.options.Add(convOption3);
            }
        }
    }

    public void BuildPurchaseBountiesMenuEntries()
    {
        // The previous purchase entries (infoTag -1) are cleared first, so rebuilding does not
        // stack duplicate "Get More Bounties" options.
        RemoveBountyInfo(-1);          
        MakeConversation(BountyBoardConversation.ConvWriterType.BB_PaidQ_Purchase);
    }

    /// <summary>
    /// Creates conversation based on possible TYPE enumeration.
    /// The create of the pseudo menu is done each time a conversation is loaded up since
    /// it depends on the player's current state.
    /// </summary>
    public void MakeConversation(ConvWriterType type, MakeConvParam param = new MakeConvParam())
    {
        // The start cases add a new line, the bounty cases add options and lines, and the last
        // group only rewrites the text of the current Line.
        switch (type)
        {
            // First its login information
            case ConvWriterType.BB_Start_Conversation:
                {
                    // Build start conversation
                    BuildStartBBConversation(true);
                    break;
                }
            case ConvWriterType.BB_Start_Conversation_Under_level:
                {
                    // Build start conversation
                    StartBBConversationTextUnderLevel();
                    break;
                }
            // Then its pseudo-generated bounty menu
            case ConvWriterType.BB_Q_Start:
                {
                    AddQuestStart(param.QuestName, param.QuestID);
                    break;
                }
            case ConvWriterType.BB_Q_HandIn:
                {
                    AddQuestHandIn(param.QuestName, param.QuestID);
                    break;
                }
            // Then the paid bounty menu (if any)
            case ConvWriterType.BB_PaidQ_None:
                {
                    NoPaidBounties();
                    break;
                }
            case ConvWriterType.BB_PaidQ_Purchase:
                {
                    PurchaseBountiesStart();
                    break;
                }
            // Finally, we change the welcome text
            case ConvWriterType.BB_No_More_Bounties_Complete:
                // These cases edit Line in place, so they rely on Line still being the start line.
                // When Line is null, the call does nothing.
                ChangeStartBBConversationText(Line, StringForBountyBoardConversation.NoMoreBountiesAndCompleted);
                break;
            case ConvWriterType.BB_Bounty_Limit_Hit:
                ChangeStartBBConversationText(Line, StringForBountyBoardConversation.BountyLimitHit);
                break;
            case ConvWriterType.BB_Bounty_Hand_In:
                ChangeStartBBConversationText(Line, StringForBountyBoardConversation.BountyHandIn);
                break;
            default:
                break;
        }
    }
    
	/// <summary>
	/// Returns the line designated by the tag. This is common code used.
	/// </summary>
    public ConvoLine ReturnLineFromTag(string in_tag)
	{
		// If our gotoTag is -1, this means we wish to quit talking
		if (in_tag.Equals("-1")){
			return null;
		}
		
		// The first line with a matching tag wins, so tags must stay unique. Quest lines include
		// the quest ID in their tag for this reason.
		for (int i=0;i<ConvoLines.Count;i++){
			if (ConvoLines[i].lineTag.Equals(in_tag)){
				return(ConvoLines[i]);
			}
		}
		// If we reached this point, we have no goto for the option
		// There is an error in the conversation.
		CUtilities.logDebug("CV: ERROR, no such line tag.");
		return null;
	}
	
	/// <summary>
	/// Returns the next line in the conversation.
	/// </summary>	
	public ConvoLine Respond(int in_response)
	{
		// in_response is an index into the current line's options and must be within range. A
		// gotoTag of "-1" sets Line to null, which ends the conversation.
		Line  = ReturnLineFromTag(Line.options[in_response].gotoTag);
		return Line;
	}
	
	/*
	* Returns a line plainly from the tag.  This is for mid-level conversation changes.
	*/
	public ConvoLine GetLineFromTag(string in_tag)
	{
		// Go through lines
		for (int i=0;i<ConvoLines.Count;i++){
			if (ConvoLines[i].lineTag.Equals(in_tag)){
				// this is the right tag, so return this line
				return (ConvoLines[i]);		
			}
		}
		// If we reached this point, we have no goto for the option
		// There is an error in the conversation.
		CUtilities.logDebug("ERROR: No such lineTag as "+in_tag);
		return null;
	}

    public void AddDropBountyMenuEntry(MakeConvParam convoParams)
    {
        // Offering an abandon option also switches the start text to the bounty-limit message.
        ChangeStartBBConversationText(Line, StringForBountyBoardConversation.BountyLimitHit);
        AddQuestDrop(convoParams.QuestName, convoParams.QuestID);
    }
}
