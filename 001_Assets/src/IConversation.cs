/*
 * Interface for a conversation held as start points and lines. It is loaded from a named file for
 * a player class and navigated by tag or by response index.
 */
using System.Collections.Generic;

internal interface IConversation
{
	List<ConvoStart> StartPoints
	{
		get;
		set;
	}

	List<ConvoLine> ConvoLines
	{
		get;
		set;
	}

	ConvoLine Line
	{
		get;
		set;
	}

	LoadXML ConvoParser
	{
		get;
		set;
	}

	NetworkManager NetworkManager
	{
		get;
		set;
	}

	bool IsParsed();
	bool LoadFromFile( string in_convo, string playerClassName );
	ConvoLine ReturnLineFromTag( string in_tag );
	ConvoLine Respond( int in_response );
	ConvoLine GetLineFromTag( string in_tag );
}
