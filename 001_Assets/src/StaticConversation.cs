using System.Collections.Generic;

/// <summary>
/// Dialogue loaded from a conversation XML file. Line holds the current line and must be set before
/// Respond is called.
/// </summary>
internal class StaticConversation : IConversation
    {
        public List<ConvoStart> StartPoints { get; set; }
        public List<ConvoLine> ConvoLines { get; set; }
        public ConvoLine Line { get; set; }
        public LoadXML ConvoParser { get; set; }
        public NetworkManager NetworkManager { get; set; }

        public StaticConversation(NetworkManager networkManager)
        {
            StartPoints = new List<ConvoStart>();    // A list of tags to start a conversation with an NPC
            ConvoLines = new List<ConvoLine>();      // A list of all the dialogue lines in a conversation file
            StartPoints.Clear();
            ConvoLines.Clear();
            Line = null;
            ConvoParser = null;

            this.NetworkManager = networkManager;
        }

        /// <summary>
        /// Throws if called before LoadFromFile, because ConvoParser is null until then.
        /// </summary>
        public bool IsParsed()
        {
            return ConvoParser.bParsingFinished;
        }

        public bool LoadFromFile(string in_convo, string playerClassName)
        {
            ConvoParser = new LoadXML();
            // The parser is created before this check, so IsParsed stays callable and returns the
            // fresh parser's flag after an empty tag.
            if (in_convo.Equals(string.Empty))
            {
                CUtilities.logDebug("NPC Conversation tag set to 'none' - aborting conversation load.");
                return false;
            }

            // Calls a function that parses XML, loadXML.cs contains parsing methods
            ConvoParser.bParsingFinished = false;
            // Parsing is expected to finish during this call, because the flag is checked right
            // after it.
            ConvoParser.parseXMLFile("conversation_xml/" + in_convo, playerClassName);

            // If XML parsing is finished, fills in the StartPoints and ConvoLines lists with what's been returned from the XML parser.
            if (IsParsed())
            {
                StartPoints = ConvoParser.XMLStarts;
                ConvoLines = ConvoParser.XMLLines;
            }
            else
            {
                CUtilities.logDebug("Conversation did not parse, see log for error code.");
                return false;
            }

            return true;
        }

        public ConvoLine ReturnLineFromTag(string in_tag)
        {
            // A "-1" tag ends the conversation and returns null without logging an error.
            if (in_tag.Equals("-1"))
            {
                return null;
            }

            for (int i = 0; i < ConvoLines.Count; i++)
            {
                if (ConvoLines[i].lineTag.Equals(in_tag))
                {
                    return CopyOf(ConvoLines[i]);
                }
            }

            CUtilities.logDebug("CV: ERROR, no such line tag.");
            return null;
        }

        /// <summary>
        /// Moves Line to the chosen option's target. in_response must be a valid option index, and
        /// Line becomes null at a conversation end or an unknown tag.
        /// </summary>
        public ConvoLine Respond(int in_response)
        {
            Line = ReturnLineFromTag(Line.options[in_response].gotoTag);
            return Line;
        }

        public ConvoLine GetLineFromTag(string in_tag)
        {
            for (int i = 0; i < ConvoLines.Count; i++)
            {
                if (ConvoLines[i].lineTag.Equals(in_tag))
                {
                    return CopyOf(ConvoLines[i]);
                }
            }

            CUtilities.logDebug("ERROR: No such lineTag as " + in_tag);
            return null;
        }

        /// <summary>
        /// A line is handed out with its own option list, so options the HUD filters out stay in
        /// the file's line for the next visit.
        /// </summary>
        private static ConvoLine CopyOf(ConvoLine line)
        {
            return new ConvoLine { infoTag = line.infoTag, lineText = line.lineText, lineTag = line.lineTag, options = new List<ConvoOption>(line.options) };
        }

    }
