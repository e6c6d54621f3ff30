/*
 * Loads every status effect definition from a text asset when constructed and keeps them in a
 * dictionary keyed by effect ID. Each effect is a '^'-separated header line followed by as many
 * comma-separated level lines as the header says; lookups return an effect, or one of its non-pvp
 * levels by template level.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

internal class CStatusEffectManager

{
    private Dictionary<int, CStatusEffectInfo> m_effectInfos = new Dictionary<int, CStatusEffectInfo>();

	public CStatusEffectManager ()
	{
        loadStatusEffectInfo();
	}

    private void loadStatusEffectInfo()
    {
        TextAsset txt = ResourceLocator.LoadTextAssetImmediately("status_effects_list.txt");

        using (System.IO.StringReader sr = new System.IO.StringReader(txt.text))
        {
            while (true)
            {
                string line = sr.ReadLine();
                if (line == null)
                    break;
                // Header fields in order: ID, level count, name, icon ID, description, effect
                // type.
                string[] tokens = line.Split('^');

                int effectID = int.Parse(tokens[0]);
                int levels = int.Parse(tokens[1]);
                string name = tokens[2];
                int iconID = int.Parse(tokens[3]);
                string description = tokens[4];
                int effectType = int.Parse(tokens[5]);

                CStatusEffectInfo newInfo = new CStatusEffectInfo(effectID, iconID, name, description, effectType);

                for (int i = 0; i < levels; i++)
                {
                    line = sr.ReadLine();
                    double amount = 0.0;
                    double durationTime = 0.0;
                    double baseAmount = 0.0;
                    int templateLevel = 0;
                    bool pvp = false;
                    // If the text ends before all levels are read, the remaining levels are still
                    // added with zero values, template level 0 and pvp off.
                    if (line != null)
                    {
                        string[] splitString = line.Split(',');

                        templateLevel = int.Parse(splitString[0]);
                        // Values are parsed with the invariant culture, so the file uses dots as
                        // decimal separators.
                        amount = double.Parse(splitString[1], CultureInfo.InvariantCulture);
                        durationTime = double.Parse(splitString[2], CultureInfo.InvariantCulture);
                        baseAmount = double.Parse(splitString[3], CultureInfo.InvariantCulture);
                        // Only the exact text "1" marks a pvp level; anything else counts as
                        // non-pvp.
                        pvp = splitString[4] == "1" ? true : false;
                    }

                    // The level's position in the block, i, is stored as its class level, separate
                    // from the template level read from the file.
                    CStatusEffectLevel newEffectLevel = new CStatusEffectLevel(templateLevel, effectID, i, amount, durationTime, baseAmount, pvp);
                    newInfo.addLevel(newEffectLevel);
                }
                // Dictionary.Add throws on a repeated effect ID, so each ID may appear only once
                // in the file.
                m_effectInfos.Add(effectID, newInfo);
            }
        }


    }

    public CStatusEffectInfo GetStatusEffectInfoForID(int statusID)
    {
        // -1 is checked first and gives null, as an unknown ID also does.
        if (statusID == -1)
        {
            return null;
        }

        if (m_effectInfos.ContainsKey(statusID))
        {
            return m_effectInfos[statusID];
        }

        return null;
    }

    public CStatusEffectLevel GetStatusEffectLevel(int effectID, int lvl)
    {
        if (m_effectInfos.ContainsKey(effectID))
        {
            // Always asks for the non-pvp level, and lvl is matched against the template level,
            // not the position in the block.
            CStatusEffectLevel level = m_effectInfos[effectID].getLevel(lvl, false);
            return level;
        }
        else
        {
            return null;
        }
    }

}
