/*
 * Loads class and race names from two comma-separated text resources when constructed, and answers
 * lookups by enum type. Each class line is "id,name" with an optional third field of '^'-separated
 * integer equipment IDs, stored in that holder's own list; race lines are "id,name". Lookups scan
 * the lists in file order and return the first entry whose type matches, or null when none does.
 * With duplicate IDs the earlier line wins. The int-to-enum switches at the end are fixed mappings
 * and never consult the loaded data.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pairs a race enum with its display name, and stores a null name as an empty string. The
/// parameterless constructor leaves both fields at their defaults, so GetRaceName returns null for
/// such an instance.
/// </summary>
class CCharacterRaceNameHolder
{
    private RACE_TYPE m_raceType;
    private string m_raceName;

    public CCharacterRaceNameHolder(RACE_TYPE raceType, string raceName)
    {
        m_raceType = raceType;
        if (raceName != null)
            m_raceName = raceName;
        else
            m_raceName = string.Empty;
    }

    public CCharacterRaceNameHolder()
    {
    }

    public RACE_TYPE GetRaceType()
    {
        return m_raceType;
    }

    public string GetRaceName()
    {
        return m_raceName;
    }
}

public class CCharacterClassNameHolder
{
    private CLASS_TYPE m_classType;
    private string m_className;

    /// <summary>
    /// ReadFromFile fills this list in place through GetStartingEquipment. Callers get this same
    /// list object, so any change they make alters the stored equipment.
    /// </summary>
    private List<int> m_startingEquipment = new List<int>();

    public CCharacterClassNameHolder(CLASS_TYPE classType, string className)
    {
        m_classType = classType;
        if (className != null)
            m_className = className;
        else
            m_className = string.Empty;
    }

    public CLASS_TYPE GetClassType()
    {
        return m_classType;
    }

    public string GetClassName()
    {
        return m_className;
    }

    public List<int> GetStartingEquipment()
    {
        return m_startingEquipment;
    }
}

public class CCharacterClassNameManager
{
    /// <summary>
    /// Kept in file order, and the lookup methods return the first match.
    /// </summary>
    private List<CCharacterClassNameHolder> m_classNames = new List<CCharacterClassNameHolder>();
    private List<CCharacterRaceNameHolder> m_raceNames = new List<CCharacterRaceNameHolder>();

    /// <summary>
    /// Both resources load straight away. A non-numeric first field makes int.Parse throw, and so
    /// does a line with no comma when index 1 is read, so construction fails on a malformed file.
    /// </summary>
    public CCharacterClassNameManager()
    {
        ReadFromFile("class_names");
        ReadRaceFromFile("race_names");
    }

    /// <summary>
    /// Appends one holder per line of filename + ".txt". Calling it again adds more entries and
    /// replaces none, and the earlier ones keep winning lookups. A blank line throws from
    /// int.Parse. Example: "3,Mage,12^40" adds CLASS_TYPE value 3 named Mage with equipment [12,
    /// 40].
    /// </summary>
    public void ReadFromFile(string filename)
    {

        // this needs to stay because it holds the relationships on equipment per class for starting offerings
        TextAsset charFile = ResourceLocator.LoadTextAssetImmediately(filename + ".txt");
        string charFileData = charFile.text;
        {
            using (StringReader reader = new StringReader(charFileData))
            {
                while (true)
                {
                    string line = reader.ReadLine();
                    if (line == null)
                    {
                        break;
                    }

                    // Fields after the third are ignored, and a name that contains a comma is cut
                    // at that comma.
                    string[] class_types = line.Split(',');
                    int classTypeInt = int.Parse(class_types[0]);

                    string className = class_types[1];

                    string startingEquipmentString = null;

                    // The holder is added before its equipment is parsed. The equipment goes into
                    // the holder's own list, so filling it afterwards still updates the stored
                    // entry.
                    CCharacterClassNameHolder classNameHolder = new CCharacterClassNameHolder((CLASS_TYPE)classTypeInt, className);

                    m_classNames.Add(classNameHolder);

                    if (class_types.Length > 2)
                    {
                        startingEquipmentString = class_types[2];

                        // A trailing comma gives an empty third field, which splits to one empty
                        // string that int.Parse rejects.
                        string[] SentStartingEquipment = startingEquipmentString.Split('^');

                        List<int> startingEquipment = classNameHolder.GetStartingEquipment();
						for (int i = 0; i < SentStartingEquipment.Length; i++)
						{
							int equipmentNumber = int.Parse(SentStartingEquipment[i]);
							startingEquipment.Add(equipmentNumber);
						}
                    }
                }
            }
        }
    }

    /// <summary>
    /// Uses the same line format as the class file without the equipment field, and ignores any
    /// fields after the name.
    /// </summary>
    public void ReadRaceFromFile(string filename)
    {
        TextAsset charFile = ResourceLocator.LoadTextAssetImmediately(filename + ".txt");
        string charFileData = charFile.text;
        {
            using (StringReader reader = new StringReader(charFileData))
            {
                while (true)
                {
                    string line = reader.ReadLine();
                    if (line == null)
                    {
                        break;
                    }

                    string[] race_types = line.Split(',');
                    int raceTypeInt = int.Parse(race_types[0]);

                    string raceName = race_types[1];

                    CCharacterRaceNameHolder raceNameHolder = new CCharacterRaceNameHolder((RACE_TYPE)raceTypeInt, raceName);

                    m_raceNames.Add(raceNameHolder);
                }
            }
        }
    }

    /// <summary>
    /// Linear search. It returns null, not an empty string, when the type was never loaded.
    /// </summary>
    public string GetClassNameForType(CLASS_TYPE classType)
    {
        int totalNames = m_classNames.Count;
        for (int i = 0; i < totalNames; i++)
        {
            CCharacterClassNameHolder c = m_classNames[i];
            if (c != null)
            {
                CLASS_TYPE type = c.GetClassType();
                if (type == classType)
                {
                    return c.GetClassName();
                }
            }
        }
        return null;
    }

    public string GetRaceNameForType(RACE_TYPE raceType)
    {
        int totalNames = m_raceNames.Count;
        for (int i = 0; i < totalNames; i++)
        {
            CCharacterRaceNameHolder r = m_raceNames[i];
            if (r != null)
            {
                RACE_TYPE type = r.GetRaceType();
                if (type == raceType)
                {
                    return r.GetRaceName();
                }
            }
        }
        return null;
    }

    public int GetTotalClasses()
    {
        return m_classNames.Count;
    }

    public int GetTotalRaces()
    {
        return m_raceNames.Count;
    }

    /// <summary>
    /// Returns the holder's live list, so a caller that edits it changes the data for every later
    /// caller. Returns null when the class was not loaded.
    /// </summary>
    public List<int> GetStartingEqiupmentForClass(CLASS_TYPE classType)
    {
        int totalNames = m_classNames.Count;
        for (int i = 0; i < totalNames; i++)
        {
            CCharacterClassNameHolder c = m_classNames[i];
            if (c != null)
            {
                CLASS_TYPE type = c.GetClassType();
                if (type == classType)
                {
                    return c.GetStartingEquipment();
                }
            }
        }
        return null;
    }

    /// <summary>
    /// A fixed switch that ignores the loaded file. 0 and any value outside 1..5 both give
    /// CLASS_TYPE_UNDEFINED, so for example 7 maps to undefined.
    /// </summary>
    public CLASS_TYPE GetClassFromInt(int in_num)
    {

        switch (in_num)
        {
            case 0:
                return CLASS_TYPE.CLASS_TYPE_UNDEFINED;
            case 1:
                return CLASS_TYPE.CLASS_TYPE_WARRIOR;
            case 2:
                return CLASS_TYPE.CLASS_TYPE_DRUID;
            case 3:
                return CLASS_TYPE.CLASS_TYPE_MAGE;
            case 4:
                return CLASS_TYPE.CLASS_TYPE_RANGER;
            case 5:
                return CLASS_TYPE.CLASS_TYPE_ROGUE;
            default:
                return CLASS_TYPE.CLASS_TYPE_UNDEFINED;
        }

    }

    /// <summary>
    /// Only 1 maps to RACE_TYPE_HIGHLANDER. Every other value, including 0 and negatives, gives
    /// RACE_TYPE_IRRELEVANT.
    /// </summary>
    public RACE_TYPE GetRaceFromInt(int in_num)
    {
        switch (in_num)
        {
            case 0:
                return RACE_TYPE.RACE_TYPE_IRRELEVANT;
            case 1:
                return RACE_TYPE.RACE_TYPE_HIGHLANDER;
            default:
                return RACE_TYPE.RACE_TYPE_IRRELEVANT;
        }
    }
}
