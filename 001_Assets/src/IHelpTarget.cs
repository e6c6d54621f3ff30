/*
 * Interface for objects with a help GameObject that gain or lose HelpInfo entries.
 */
using UnityEngine;

internal interface IHelpTarget
{
	GameObject HelpGameObject
	{
		get;
		set;
	}
	void AddNewHelpInfo(HelpInfo newHelp);
	void RemoveHelpInfo(HelpInfo oldHelp);
}
