/*
 * Shows a filtered list of buttons in a window until one is clicked. SelectList fills the list and
 * opens the window; a click stores the entry's id in Selection and clears Selecting, which hides
 * the window, and callers read those properties to get the result.
 */
using UnityEngine;
using System.Collections.Generic;

public class SelectTemplate : MonoBehaviour {	
	List <string> collection;
	string windowTitle;	
	Vector2 directoryScroll;	
	bool selecting=true;
	string selection= string.Empty;
	string filter = string.Empty;

	internal string Selection {
		get { return selection; }
	}
	
	internal string SelectionFilter {
		get { return filter; }
	}
	
	internal bool Selecting{
		get { return selecting; }
	}
	
	string FileBrowser(List<string> collection) {
		string ret= string.Empty;
		
		GUILayout.BeginArea (new Rect(20, 20,Screen.width - 290, Screen.height - 80));
		filter = GUILayout.TextField(filter); 
		directoryScroll = GUILayout.BeginScrollView(directoryScroll);			
		GUIStyle customButton = new GUIStyle(GUI.skin.button);
		customButton.alignment= TextAnchor.MiddleLeft;			
		customButton.fixedWidth= Screen.width-150;
		customButton.padding= new RectOffset(5,5,5,5);
		customButton.margin= new RectOffset(0,0,0,0);
		customButton.normal.background = null;
		
		// At most 1000 matching entries are drawn before the list is cut off with a hint to
		// filter.
		int count=1000;
		foreach (string s in collection) {
			string title=s;
			string id=s;
			// An entry "title^id" shows the title and returns the id, split at the first ^; an
			// entry without ^ uses the whole string for both.
			if (s.IndexOf("^")>-1) {
				title=s.Substring(0, s.IndexOf("^"));
				id=s.Substring(s.IndexOf("^")+1);
			}
			// Matching is a case-insensitive substring test on the title only, and an empty filter
			// shows everything.
			if (filter.Length == 0 || title.ToLower().Contains(filter.ToLower())) {
				count--;
				if (GUILayout.Button(title, customButton)) {			
					ret=id;
				}
			}
			if (count<=0) {
				GUILayout.Label("Too many, use the filter");
				break;
			}
				
		}	
		
		GUILayout.EndScrollView ();
		GUILayout.EndArea ();	
		
		return ret;
	}
	
	void FileBrowserWindow(int idx) {
		string ret= FileBrowser(collection);
		// An empty result means no button was clicked this frame, so the window stays open.
		if (ret != string.Empty) {
			selecting=false;
			selection= ret;
		}

	}
		
	void OnGUI() {
		
		if (selecting && collection!=null) {
			GUI.Window (0, new Rect (230, 20, Screen.width - 250, Screen.height-40), FileBrowserWindow, "Browse: " + windowTitle);
		}							
	}
	
	public void SelectList(List<string> list, string selected, string title) {		
		collection = list;
		// The current selection seeds the filter, so the list opens narrowed to entries containing
		// it.
		filter=selected;
		windowTitle=title;				
		selecting=true;
	}
}
