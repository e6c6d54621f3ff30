/*
 * Holds one conversation line: its text, tag, info number and the choices offered after it.
 */
using System.Collections.Generic;


internal class ConvoLine{
	
	public int infoTag;
	public string lineText;
	public string lineTag;
	public List<ConvoOption> options = new List<ConvoOption>();
			
	public ConvoLine(){
		lineText = null;
		lineTag = null;
		infoTag = 0;
    }
}
