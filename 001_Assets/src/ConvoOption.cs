/*
 * Holds parsed conversation data: a start entry with its goto tag and condition strings, and a
 * choice with text, goto tag, conditions, actions and an optional label.
 */
using UnityEngine;
using System.Collections.Generic;

public class ConvoStart{
	
	public string startGoto;
	public List<string> startConditions = new List<string>();
	public ConvoStart(){
		startGoto = null;		
	}
	
	
}

public class ConvoOption{

	public int infoTag;
	public string choiceText;
	public string gotoTag;
	public string dynTag;
	public UILabel mLabel;
	public List<string> choiceConditions = new List<string>();
	public List<string> choiceActions = new List<string>();
	
	
	public ConvoOption(){
		choiceText = null;
		gotoTag = null;
		dynTag = null;
		mLabel = null;
		infoTag = 0;
    }	
}
