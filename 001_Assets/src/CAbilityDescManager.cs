using System.Collections.Generic;
using Assets.Engine.Consts;

/// <summary>
/// Names of the abilities, from the string table ability_descriptions.
/// </summary>
internal class CAbilityDescManager
{
	private const string DESCRIPTIONS_TABLE = "ability_descriptions";

	private readonly StringManager m_stringManager;
	private readonly IDictionary<int, string> m_descriptions;

	internal CAbilityDescManager()
	{
		m_stringManager = new StringManager(new TextFileManager(new UnityTextFileReader()), string.Empty, Constants.STRINGS_ID_DIRECTORY);
		m_descriptions = m_stringManager.ReadStringIDsIntoVector(DESCRIPTIONS_TABLE);
	}

	/// <summary>
	/// Empty for an ability the table does not have.
	/// </summary>
	internal string getDescription(int abilityID)
	{
		return m_stringManager.GetStringForID(m_descriptions, abilityID) ?? string.Empty;
	}
}
