/*
 * Holds inspector-edited character-creation content for five classes: a title, a title image name,
 * and a top and a bottom entry, each made of a sprite name, label and description. It has no
 * methods, so its public fields are its only output.
 */
using UnityEngine;


class CharacterCreateClassDescriptions : MonoBehaviour
{


	/// <summary>
	/// Header groups each class's eight fields under one heading in the Inspector.
	/// </summary>
	[Header("Warrior")]
	public string WarriorTitle;
	/// <summary>
	/// Sprite fields hold a name as text, not an asset reference.
	/// </summary>
	public string WarriorSpriteTitleImage;
	public string WarriorSpriteTop;
	public string WarriorLabelTop;
	/// <summary>
	/// TextArea(3,10) gives a multi-line box, three lines minimum, scrolling beyond ten.
	/// </summary>
	[TextArea(3,10)]
	public string WarriorDescriptionTop;
	public string WarriorSpriteBottom;
	public string WarriorLabelBottom;
	[TextArea(3,10)]
	public string warriorDescriptionBottom;




	[Header("Rogue")]
	public string RogueTitle;
	public string RogueSpriteTitleImage;
	public string RogueSpriteTop;
	public string RogueLabelTop;
	[TextArea(3,10)]
	public string RogueDescriptionTop;
	public string RogueSpriteBottom;
	public string RogueLabelBottom;
	[TextArea(3,10)]
	public string RogueDescriptionBottom;




	[Header("Ranger")]
	public string RangerTitle;
	public string RangerSpriteTitleImage;
	public string RangerSpriteTop;
	public string RangerLabelTop;
	[TextArea(3,10)]
	public string RangerDescriptionTop;
	public string RangerSpriteBottom;
	public string RangerLabelBottom;
	[TextArea(3,10)]
	public string RangerDescriptionBottom;




	[Header("Mage")]
	public string MageTitle;
	public string MageSpriteTitleImage;
	public string MageSpriteTop;
	public string MageLabelTop;
	[TextArea(3,10)]
	public string MageDescriptionTop;
	public string MageSpriteBottom;
	public string MageLabelBottom;
	[TextArea(3,10)]
	public string MageDescriptionBottom;

	[Header("Druid")]
	public string DruidTitle;
	public string DruidSpriteTitleImage;
	public string DruidSpriteTop;
	public string DruidLabelTop;
	[TextArea(3,10)]
	public string DruidDescriptionTop;
	public string DruidSpriteBottom;
	public string DruidLabelBottom;
	[TextArea(3,10)]
	public string DruidDescriptionBottom;
}
