/*
 * Loads all skill templates and the table of icon filenames from text assets once, when the object
 * is built, and afterwards answers lookups by ID. Each skill is stored as a '^'-separated header
 * line followed by a given number of comma-separated level lines, and those lines are grouped into
 * levels by their first value. Localised text tables for skill templates and avoidance types are
 * read through the string manager passed in, and strings are looked up in them by ID.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

internal class CSkillTemplateManager
{
    internal enum STRING_IDS
    {
        SID_AVOIDANCE_TYPE = 1,
        SID_AVOIDANCE_TYPE_ABILITY_HEADER = 2,
        STRING_ID_AVOIDABLE_BY = 3
    }

    internal const string SkillsListFile = "skills_list";
    private readonly IDictionary<int, string> m_strings;
    private readonly IDictionary<int, string> m_avoidanceStrings;

    private readonly Dictionary<int, string> m_skillIconNames = new Dictionary<int, string>();
    private readonly Dictionary<int, CSkillTemplate> m_skillTemplates = new Dictionary<int, CSkillTemplate>();

    private IStringManager stringManager;

    /// <summary>
    /// Icons and templates load before the string tables. A malformed line throws from int.Parse,
    /// float.Parse or an array index and stops construction.
    /// </summary>
    internal CSkillTemplateManager(IStringManager stringManager)
    {
        this.stringManager = stringManager;

        loadSkillIcons();
        loadSkillTemplates();

        m_strings = stringManager.ReadStringIDsIntoVector("skill_templates_text");
        m_avoidanceStrings = stringManager.ReadStringIDsIntoVector("avoidance_types");
    }

    private void loadSkillTemplates()
    {
        var ta = ResourceLocator.LoadTextAssetImmediately(SkillsListFile + ".txt");
        using (var sr = new StringReader(ta.text))
        {
            while (true)
            {
                var readLine = sr.ReadLine();
                if (readLine == null)
                {
                    break;
                }
                // The header needs at least 20 fields. values[1] is the number of level lines that
                // follow, which can be more than the number of distinct levels.
                var values = readLine.Split('^');
                var skillID = int.Parse(values[0]);
                var levels = int.Parse(values[1]);
                var name = values[2];
                var aoe = int.Parse(values[3]);
                var castingRange = int.Parse(values[4]);
                var icon = int.Parse(values[5]);
                var description = values[6];
                var castTarget = int.Parse(values[7]);
                int skillEffectConfigID = int.Parse(values[8]);
                var skillWeaponRequirements = values[9];
                int abilityID = int.Parse(values[10]);
                int red_comp = int.Parse(values[11]);
                int green_comp = int.Parse(values[12]);
                int blue_comp = int.Parse(values[13]);
                int alpha_comp = int.Parse(values[14]);
                int status_id = int.Parse(values[15]);
                int primary_stat_mod = int.Parse(values[16]);
                // Parsed with the invariant culture, so a '.' decimal point reads the same
                // whatever the device locale.
                float primary_stat_div = float.Parse(values[17], CultureInfo.InvariantCulture);
                // Only the exact text "True" turns weapon damage on; "true" or "1" count as false.
                bool use_weapon_damage = (values[18] == "True");
                int avoidanceType = int.Parse(values[19]);

                // Colour channels are 0-255 in the file and scaled to 0-1; for example, 255
                // becomes 1.0 and 128 becomes about 0.502.
                var ct = new CSkillTemplate(skillID, name, aoe, castingRange, icon, description, castTarget,
                    abilityID, skillEffectConfigID, new Color(red_comp/255.0f, green_comp/255.0f, blue_comp/255.0f, alpha_comp/255.0f), status_id,
                    primary_stat_mod, primary_stat_div, use_weapon_damage, avoidanceType);
                // An empty field means no weapon requirement; otherwise it holds a comma-separated
                // list of subtype ints.
                if (skillWeaponRequirements.Length > 0)
                {
                    var skillReqsSplit = skillWeaponRequirements.Split(',');

                    for (var i = 0; i < skillReqsSplit.Length; i++)
                    {
                        ct.m_skillWeaponRequirements.Add(int.Parse(skillReqsSplit[i]));
                    }
                }

                CSkillTemplateLevel stl = null;

                // Lines in a row with the same level number add components to one level. For
                // example, lines starting 1, 1, 2 make level 1 with two components and level 2
                // with one. A level number that comes back later is found again through
                // getSkillTemplateLevel instead of being created twice.
                for (var i = 0; i < levels; i++)
                {
                    // If there are fewer lines than announced, ReadLine returns null and the Split
                    // call throws.
                    var levelData = sr.ReadLine();
                    var levelValues = levelData.Split(',');
                    var skillLevel = int.Parse(levelValues[0]);

                    if (stl == null || stl.m_templateLevel != skillLevel)
                    {
                        stl = ct.getSkillTemplateLevel(skillLevel);
                        if (stl == null)
                        {
                            // The new level receives the whole line, and addComponent below then
                            // adds that same line as a component, so the first line of each level
                            // is used in both places.
                            stl = new CSkillTemplateLevel(levelValues);
                            ct.addTemplateLevel(stl);
                        }
                    }

                    stl.addComponent(levelValues);
                }
                // Dictionary.Add throws if a skill ID appears twice in the file.
                m_skillTemplates.Add(skillID, ct);
            }
        }
    }

    private void loadSkillIcons()
    {
        var ta = ResourceLocator.LoadTextAssetImmediately("skill_icon_list.txt");
        using (var sr = new StringReader(ta.text))
        {
            while (true)
            {
                var readLine = sr.ReadLine();
                if (readLine == null)
                {
                    break;
                }
                var values = readLine.Split(',');
                var icon_id = int.Parse(values[0]);
                var file = values[1];

                // Each line has the form "id,filename"; a repeated icon ID throws from
                // Dictionary.Add.
                m_skillIconNames.Add(icon_id, file);
            }
        }
    }

    internal CSkillTemplate GetSkillTemplateForID(int skillID)
    {
        // -1 returns null without a lookup; any other unknown ID also gives null.
        if (skillID == -1)
        {
            return null;
        }

        if (m_skillTemplates.ContainsKey(skillID))
        {
            return m_skillTemplates[skillID];
        }
        return null;
    }

    internal string getSkillIconFilenameForIconID(int icon_id)
    {
        if (m_skillIconNames.ContainsKey(icon_id))
        {
            return m_skillIconNames[icon_id];
        }
        return null;
    }

    internal string getSkillIconFilenameForSkillID(int skill_id)
    {
        var template = GetSkillTemplateForID(skill_id);
        if (template == null)
        {
            return null;
        }
        // Two steps: the skill ID gives the template's icon ID, and that gives the filename; the
        // result is null if either step finds nothing.
        return getSkillIconFilenameForIconID(template.m_iconID);
    }

    internal string GetStringForID(int stringID)
    {
        return stringManager.GetStringForID(m_strings, stringID);
    }

    internal string GetAvoidanceTypeText(int avoidanceID)
    {
        return stringManager.GetStringForID(m_avoidanceStrings, avoidanceID);
    }
}
