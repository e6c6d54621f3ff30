/*
 * Parses a conversation XML file in one forward pass, with parseXMLFile passing each element
 * start, text node and element end to a matching handler. The handlers share the reader, the name
 * of the last opened element and the start, line, choice and string substitution being built. Each
 * of these is added to XMLStarts, XMLLines or m_StringSubs when its closing tag arrives. A
 * lineText or stringSubLine counts only when it has no className or its className contains the
 * given class string, ignoring case. A lineText carrying pageNext splits its line into pages
 * linked by generated choices.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

class LoadXML{
	
	internal List<ConvoStart> XMLStarts = new List<ConvoStart>();
	internal List<ConvoLine> XMLLines = new List<ConvoLine>();
	internal List<CStringSub> m_StringSubs = new List<CStringSub>();
	
	private string m_lastString;
	private int m_pageNo;
	internal bool bParsingFinished = false;
	private string m_pageNext = String.Empty;
	
	private bool m_lineCorrectClass = false;
	
	private string m_classString;
	
	private XmlTextReader m_reader;
	
	
	private ConvoLine currentConvoLine;
	private ConvoOption currentConvoChoice;
	private ConvoStart currentConvoStart;
	
	private CStringSub m_currentStringSub;
	private string currentElement;
	
	
	/// <summary>
	/// Loads the whole file at once; bParsingFinished becomes true only after the last node is
	/// read, and a parse error throws before that.
	/// </summary>
	internal void parseXMLFile(string filename, string classString){
		
		m_classString = classString;
		
		TextAsset xmlLines = ResourceLocator.LoadTextAssetImmediately(filename + ".xml");
		m_reader = new XmlTextReader( new StringReader(xmlLines.text));
		// With a null resolver, external entities and DTDs named in the file are not fetched.
		m_reader.XmlResolver = null;
		while (m_reader.Read())
		{	
		    switch (m_reader.NodeType) 
		    {		
		        case XmlNodeType.Element:
		   			didStartElement();
		            break;
		        case XmlNodeType.Text:
		            foundCharacters();
		            break;
		        case XmlNodeType.EndElement:
		            didEndElement();
		            break;
		    }
		}
		bParsingFinished = true;

	}
	
	private void didStartElement()
	{
		 string localname = m_reader.Name;
		
		currentElement = localname;
		
		switch(localname)
		{
			case "start":
			currentConvoStart = new ConvoStart();
			break;
			
			case "line":
			currentConvoLine = new ConvoLine();
			m_lineCorrectClass = false;
			m_pageNo = 0;
			break;
			
			case "choice":
			currentConvoChoice = new ConvoOption();
			break;
			
			case "stringSub":
			string originalString = m_reader.GetAttribute("originalString");
			if (originalString != null)
			{
				m_currentStringSub = new CStringSub(originalString);
			}
			break;
			
			case "stringSubLine":
			String className = m_reader.GetAttribute("className");
			string replacementString = m_reader.GetAttribute("replacementString");
			if (replacementString != null && m_currentStringSub != null)
			{
				// For example, with the class string "mage", a className of "Warrior,Mage" matches
				// and "Rogue" does not; only the first matching replacement is kept.
				if (className == null || className.ToUpper().Contains(m_classString.ToUpper()))
				{
					m_currentStringSub.setReplacementString(replacementString);
				}
			}
			
			break;
			
			case "lineText":
            String page = m_reader.GetAttribute("pageNext");
            String classes = m_reader.GetAttribute("className");
            if (classes == null || classes.ToUpper().Contains(m_classString.ToUpper()))
            {
                m_lineCorrectClass = true;
                if (page != null)
                {
                    m_pageNext = page;
                }
            }

			break;
		}
	}
	

	
	private void didEndElement()
	{
		string localname = m_reader.Name;
		
		switch(localname)
		{
			
			case "start":
			XMLStarts.Add(currentConvoStart);
			currentConvoStart = null;
			break;
			
			case "line":
			XMLLines.Add(currentConvoLine);
			currentConvoLine = null;
			m_pageNo = 0;
			break;
			
			case "choice":
			currentConvoLine.options.Add(currentConvoChoice);
			currentConvoChoice = null;
			break;
			
			case "stringSub":
			// A substitution that got no accepted replacement is dropped here.
			if (m_currentStringSub != null && m_currentStringSub.m_originalString != null && m_currentStringSub.m_replacementString != null)
			{
				m_StringSubs.Add(m_currentStringSub);
				m_currentStringSub = null;
			}
			else{
				m_currentStringSub = null;
			}
			break;
			
			case "lineText":
			
			m_lineCorrectClass = false;
			// For example, in line "intro", a lineText with pageNext="More" adds a choice "More"
			// that goes to "intro_auto_0", stores the line, and opens a follow-on line tagged
			// "intro_auto_0". The next lineText fills that line, and the closing line tag stores
			// it. The lineTag element must come before lineText, or the generated tag has nothing
			// before "_auto_".
			if (currentConvoLine != null && m_pageNext.Length > 0)
            {
                ConvoOption nextPage = new ConvoOption();
                nextPage.choiceText = m_pageNext;
                string tag = currentConvoLine.lineTag + "_auto_" + m_pageNo;
                nextPage.gotoTag = tag;
                currentConvoLine.options.Add(nextPage);
                XMLLines.Add(currentConvoLine);
                currentConvoLine = new ConvoLine();
                currentConvoLine.lineTag = tag;
            }
            m_pageNext = String.Empty;

			break;
			
			case "choiceGoto":
			// An empty choiceGoto produces no text node, so its goto is set to "-1".
			if (currentConvoChoice.gotoTag == null){
				currentConvoChoice.gotoTag = "-1";
			}
			break;
				
		}
	}
	
	private void foundCharacters()
	{							
		String characters = m_reader.Value;
		
		// Text starting with a newline, such as indentation between tags, is ignored.
		// currentElement is not cleared at end tags, so any other text is credited to the last
		// opened element.
		if (characters.StartsWith("\n"))
		{
			return;
		}
		
		switch(currentElement)
		{
						
			case "startCondition":
			currentConvoStart.startConditions.Add(characters);
			break;
							
			case "startGoto":
			if (currentConvoStart.startGoto == null){
				currentConvoStart.startGoto = characters;
			}else{
				CUtilities.logDebug("found already set startGoto, current value = " + currentConvoStart.startGoto + ", value to discard = " + characters);
			}
			break;
			
			case "lineText":
			if (m_lineCorrectClass)
			{
				
				// The first accepted text wins; later text for the same field is logged and
				// dropped, as in the cases below.
				if (currentConvoLine.lineText == null){
					// Turns the two characters backslash and n written in the file into a real
					// line break.
					string subbedText = characters.Replace("\\n","\n");
					
					currentConvoLine.lineText = subbedText;
				}else{
					CUtilities.logDebug("found already set lineText, current value = " + currentConvoLine.lineText + ", value to discard = " + characters);
				}
			}
			break;
			
			case "lineTag":
			if(currentConvoLine.lineTag == null){
				currentConvoLine.lineTag = characters;
				m_lastString = characters;
			}else{
				CUtilities.logDebug("found already set lineTag, current value = " + currentConvoLine.lineTag + ", value to discard = " + characters);
			}
			break;
			
			case "choiceText":
			if (currentConvoChoice.choiceText == null){
				currentConvoChoice.choiceText = characters;
			}else{
				CUtilities.logDebug("found already set choiceText, current value = " + currentConvoChoice.choiceText + ", value to discard = " + characters);
			}
			break;
			
			case "choiceGoto":
			if (currentConvoChoice == null){
				CUtilities.logDebug("Panic currentConvoChoice null for text line" + characters);
			}
			else if (currentConvoChoice.gotoTag == null){
				currentConvoChoice.gotoTag = characters;
			}else{
				CUtilities.logDebug("found already set choiceGoto, current value = " + currentConvoChoice.gotoTag + ", value to discard = " + characters);
			}
			break;
			
			case "choiceAction":
			// Conditions and actions accumulate, one list entry per element.
			currentConvoChoice.choiceActions.Add(characters);
			break;
			
			case "choiceCondition":
			currentConvoChoice.choiceConditions.Add(characters);
			break;
		}
	}
}
