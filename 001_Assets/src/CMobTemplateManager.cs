/*
 * Loads mob templates from a comma-separated text asset into an in-memory list when constructed,
 * then answers lookups by ID or by name. The constructor first fetches the death-text table
 * through the injected string manager and then parses "mob_data". ReadItemsFromFile only appends,
 * so a second call adds its rows after the existing ones. Every lookup is a linear scan that
 * returns the first match in file order, so for a duplicate ID or name the earlier row wins.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public class CMobTemplateManager
{
    /// <summary>
    /// Keyed death-text table, read once in the constructor; GetDeathStringForID hands it back to
    /// the string manager instead of indexing it here.
    /// </summary>
    private readonly IDictionary<int, string> m_deathStrings;
    private IStringManager stringManager;
    internal List<CMobTemplate> m_theMobTemplates = new List<CMobTemplate>();

    public CMobTemplateManager(IStringManager stringManager)
    {
        this.stringManager = stringManager;
        // The string manager must be assigned before this call, because the table is read through
        // it.
        this.m_deathStrings = stringManager.ReadStringIDsIntoVector("monster_death_text");

        ReadItemsFromFile("mob_data");
    }

    public void ReadItemsFromFile(string filename)
    {
        //Open our mob text file, get each line and parse it
        TextAsset mob_data;
        // ".txt" is appended here, so callers pass the bare resource name.
        mob_data = ResourceLocator.LoadTextAssetImmediately(filename + ".txt");
        using (StringReader theReader = new StringReader(mob_data.text))
        {
            //read data from our text file and create mob templates
            while (true)
            {
                string newLine = theReader.ReadLine();
                if (newLine == null)
                    break;
                // Blank lines are skipped. Any other line needs at least twelve comma-separated
                // fields: fewer makes the indexing below throw, and so does an unparsable number,
                // which stops the rest of the file from loading.
                if (newLine.Length == 0)
                    continue;
                string[] items;
                items = newLine.Split(',');
                int mob_id;
                int mob_template_id;
                float mob_range;
                string mob_name;
                int attack_speed;
                int weapon_subtype;
                float attack_range;
                int missile_id;
                int race_id;
                double missile_speed;
                float selectRadius;
                float selectHeight;

                // Integer fields use the current culture. The float and double fields use the
                // invariant culture, so '.' is always read as the decimal separator.
                mob_id = int.Parse(items[0]);
                mob_template_id = int.Parse(items[1]);
                mob_range = float.Parse(items[2], CultureInfo.InvariantCulture);
                // The name is kept exactly as written, surrounding spaces included. It cannot
                // contain a comma because the line is split on commas.
                mob_name = items[3];
                attack_speed = int.Parse(items[4]);
                weapon_subtype = int.Parse(items[5]);
                attack_range = float.Parse(items[6], CultureInfo.InvariantCulture);
                missile_id = int.Parse(items[7]);
                race_id = int.Parse(items[8]);
                missile_speed = double.Parse(items[9], CultureInfo.InvariantCulture);

                selectRadius = float.Parse(items[10], CultureInfo.InvariantCulture);
                selectHeight = float.Parse(items[11], CultureInfo.InvariantCulture);

                float offset = 0f;
                CCharacterData.DISPLAY_NAME_TYPE nameType = CCharacterData.DISPLAY_NAME_TYPE.DNT_ALWAYS_ON;

                // Fields 12 and 13 are optional. A 12-field row gets offset 0 and DNT_ALWAYS_ON; a
                // 13-field row sets only the offset.
                if (items.Length > 12)
                {
                    offset = float.Parse(items[12], CultureInfo.InvariantCulture);
                }

                if (items.Length > 13)
                {
                    // The integer is cast straight to the enum, so any number is accepted without
                    // a range check.
                    nameType = (CCharacterData.DISPLAY_NAME_TYPE)int.Parse(items[13]);
                }

                CMobTemplate newTemplate = new CMobTemplate(mob_id);
                newTemplate.SetName(mob_name);
                newTemplate.SetTemplateID(mob_template_id);
                newTemplate.SetRange(mob_range);
                newTemplate.SetAttackSpeed(attack_speed);
                newTemplate.SetWeaponSubtype(weapon_subtype);
                newTemplate.SetAttackRange(attack_range);
                newTemplate.SetMissileID(missile_id);
                newTemplate.SetMobRace(race_id);
                newTemplate.m_missile_speed = missile_speed;
                newTemplate.m_selectRadius = selectRadius;
                newTemplate.m_selectHeight = selectHeight;
                newTemplate.OffsetY = offset;
                newTemplate.NameType = nameType;

                m_theMobTemplates.Add(newTemplate);
            }
        }
    }

    /// <summary>
    /// Returns the first template whose ID matches, or null when none does.
    /// </summary>
    public CMobTemplate GetTemplateForID(int mob_id)
    {
        for (int i = 0; i < m_theMobTemplates.Count; i++)
        {
            if (m_theMobTemplates[i].GetID() == mob_id)
            {
                return m_theMobTemplates[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Matching is exact and case-sensitive; returns null when nothing matches.
    /// </summary>
    public CMobTemplate GetTemplateForName(string theName)
    {
        for (int i = 0; i < m_theMobTemplates.Count; i++)
        {
            if (m_theMobTemplates[i].Name.Equals(theName))
            {
                return m_theMobTemplates[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Same scan as GetTemplateForID, but an unknown ID gives string.Empty instead of null.
    /// </summary>
    public string GetMobName(int mob_id)
    {

        for (int i = 0; i < m_theMobTemplates.Count; i++)
        {
            if (m_theMobTemplates[i].GetID() == mob_id)
            {
                return m_theMobTemplates[i].Name;
            }

        }

        return string.Empty;
    }

    /// <summary>
    /// Hands the stored table and the ID to the string manager, which does the lookup.
    /// </summary>
    public string GetDeathStringForID(int mobID)
    {
        return stringManager.GetStringForID(m_deathStrings, mobID);
    }
}
