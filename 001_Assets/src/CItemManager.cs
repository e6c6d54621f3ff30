/*
 * Keeps the catalogue of item templates. At construction it reads an id-to-text table from
 * item_list.txt and an icon table from icon_list.txt, but it builds CItemTemplate objects only on
 * demand. GetItemTemplateForID and LoadSpecificItemTemplate build a single template from its
 * stored text. LoadItemTemplateList builds many and can then fill in names and descriptions from
 * the SQLite text database. Built templates are cached in m_theItems, and ids that could not be
 * built are remembered in m_itemsFailedLoading and not built again. Item-related UI strings are
 * looked up through the controller's string manager.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Community.CsharpSqlite;
using UnityEngine;

public class CItemManager //! handles the loading of itme templates from a databse
{
    const bool HighMemFlag = true;
    const int DEFAULT_NULL_TEMPLATE_ID = 1;
    /// <summary>
    /// Kinds of number box; UI_NumBox.Open takes the kind as its start number, so a single number
    /// box starts at 1 and a gold box at 0.
    /// </summary>
    internal static class NUM_BOX_TYPE
    {
        internal const int NUM_BOX_TYPE_NUMBER_AND_GOLD = 0;
        internal const int NUM_BOX_TYPE_SINGLE_NUMBER = 1;
    }
    /// <summary>
    /// Ids into the item_templates_text string table; GetStringForID casts the value to int for the
    /// lookup, so each number must match a key in that table.
    /// </summary>
    public enum STRING_IDS
    {
        STRING_ID_NONE = 0,
        STRING_ID_WILL_BIND = 1,
        STRING_ID_ALREADY_BOUND = 2,
        STRING_ID_BIND_CONFIRM = 3,
        STRING_ID_REMAINING_CHARGES = 4,
        STRING_ID_MAX_CHARGES = 5,
        STRING_ID_DESTROYED_WHEN_EMPTY = 6,
        STRING_ID_NOT_DESTROYED_WHEN_EMPTY = 7,
        STRING_ID_BLOCKED_SLOTS = 8,
        STRING_ID_TWO_HANDED = 9,
        STRING_ID_MALE_ONLY = 10,
        STRING_ID_FEMALE_ONLY = 11,
        STRING_ID_INFINITE_TEMPLATE = 12,
        STRING_ID_INFINITE_INV = 13,
        STRING_ID_SKILL_LVL_POS = 14,
        STRING_ID_SKILL_LVL_NEG = 15,
        STRING_ID_STR_MOD = 16,
        STRING_ID_DEX_MOD = 17,
        STRING_ID_FOC_MOD = 18,
        STRING_ID_VIT_MOD = 19,
        STRING_ID_ABILITY_MOD_POS = 20,
        STRING_ID_ABILITY_MOD_NEG = 21,
        STRING_ID_ONE_HANDED_DESC = 22,
        STRING_TWO_HANDED_DESC = 23,
        STRING_NO_SALE = 24,
        STRING_NO_TRADE = 25,
        STRING_ID_SALE_IMPORTANT_ITEM_HEADER = 26,
        STRING_ID_SALE_IMPORTANT_ITEM_BODY = 27,
        STRING_ID_DROP_IMPORTANT_ITEM_HEADER = 28,
        STRING_ID_DROP_IMPORTANT_ITEM_BODY = 29,
        STRING_ID_NO_SALE_POPUP = 30,
        STRING_ID_PROC_SKILL_NAME = 31,
        STRING_ID_PROC_SKILL_CHANCE = 32,
        STRING_ID_GAIN_SKILL_NAME = 33,
        STRING_ID_NOT_INTERESTED_SHOP = 34,
        STRING_ID_TRADE_IMPORTANT_ITEM_HEADER = 35,
        STRING_ID_TRADE_IMPORTANT_ITEM_BODY = 36,
        STRING_ID_AVOID_MOD_POS = 37,
        STRING_ID_AVOID_MOD_NEG = 38,
        STRING_ID_PROC_ENERGY_COST = 39,
        STRING_ID_ATTACH_IMPORTANT_ITEM_HEADER = 40,
        STRING_ID_ATTACH_IMPORTANT_ITEM_BODY = 41,
    }
    private IDictionary<int, string> m_itemTemplateStrings;
    private IDictionary<int, string> m_bonusTypeStrings;
    /// <summary>
    /// Maps template id to the text after the first '|' on its item_list line; templates are built
    /// from this text later.
    /// </summary>
    private IDictionary<int, string> m_itemTemplates = new Dictionary<int, string>(); // this stores the strings
    /// <summary>
    /// Cache of built templates, filled only by the two loaders and emptied by clearItemTemplates.
    /// </summary>
    private IDictionary<int, CItemTemplate> m_theItems = new Dictionary<int, CItemTemplate>();
    private IDictionary<int, CIconTemplate> m_iconTemplates = new Dictionary<int, CIconTemplate>(); //strores filenames for icons
    private readonly IStringManager stringManager;
    private CItemTemplate m_defaultTemplate;
    /// <summary>
    /// Set when a loader adds a template, and reset after each list load that adds anything,
    /// whether or not text was loaded.
    /// </summary>
    private bool m_TextDataRequired;
    private CController m_controller;

    /// <summary>
    /// Ids GetItemTemplateForID could not load; nothing in this class clears it, so both loaders
    /// skip these ids for the manager's lifetime.
    /// </summary>
    private List<int> m_itemsFailedLoading = new List<int>();

    internal CItemManager(CController controller)
    {
        this.m_controller = controller;
        this.stringManager = this.m_controller.StringManager;
        SetUpItemManager();

    }

    private void SetUpItemManager()
    {
        // items coming from the new way...
        m_itemTemplateStrings = stringManager.ReadStringIDsIntoVector("item_templates_text");
        m_bonusTypeStrings = stringManager.ReadStringIDsIntoVector("item_pop_bonus_types"); // bonus types ... hmm ?
        // Items must be read before icons, because ReadIconsFromFile ends by building template 1
        // as the default, which needs m_itemTemplates filled.
        ReadItemsFromFile("item_list");


        ReadIconsFromFile("icon_list");
    }

    private void ReadItemsFromFile(string filename)
    {
        TextAsset textData;
        textData = ResourceLocator.LoadTextAssetImmediately(filename + ".txt");

        using (var reader = new StringReader(textData.text))
        {
            while(true)
            {
                var theLine = reader.ReadLine();
                if (theLine == null)
                    break;

                // split at first '|'
                int commaIndex = theLine.IndexOf('|', 0);
                // Only the first '|' splits the line; the rest of it, further '|' included, is
                // kept as the template text. A line without '|' makes IndexOf return -1 and
                // Substring throw.
                string valueString = theLine.Substring(0, commaIndex);
                int key = int.Parse(valueString);
                // For a repeated id the first line wins.
                if (!m_itemTemplates.ContainsKey(key))
                {
                    string filenameString = theLine.Substring(commaIndex + 1);
                    m_itemTemplates.Add(key, filenameString);
                }

            }
                
        }
        // The text has been copied into the dictionary, so the TextAsset is released.
        Resources.UnloadAsset(textData);
    }

    private void ReadIconsFromFile(string filename)
    {
        TextAsset textData;
        textData = ResourceLocator.LoadTextAssetImmediately(filename + ".txt");

        using (var reader = new StringReader(textData.text))
        {
            while (true)
            {
                var theLine = reader.ReadLine();
                if (theLine == null)
                    break;

                // split at first comma
                var splits = theLine.Split(',');
                // Each line is "id,filename"; fields after the second are ignored, and a line with
                // fewer than two fields throws on splits[1].
                int iconTemplateId = int.Parse(splits[0]);
                string iconTemplateFilename = splits[1];
                CIconTemplate iconTemp = new CIconTemplate(iconTemplateId, iconTemplateFilename);
                if (!m_iconTemplates.ContainsKey(iconTemplateId))
                    m_iconTemplates.Add(iconTemplateId, iconTemp);
            }
        } 

        // Template 1 becomes the default; if it cannot be built, GetDefaultTemplate returns null
        // and id 1 is marked failed.
        m_defaultTemplate = GetItemTemplateForID(1);
    }

    /// <summary>
    /// Checks only templates already built; an id listed in item_list but not yet loaded gives
    /// false.
    /// </summary>
    internal bool ContainsTemplateID(int template_id)
    {
        if(m_theItems.ContainsKey(template_id))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the cached template, or else tries to build it; on failure the id is recorded in
    /// m_itemsFailedLoading and null is returned, and later calls skip the build.
    /// </summary>
    internal CItemTemplate GetItemTemplateForID(int template_id)
    {
        if (m_theItems.ContainsKey(template_id))
        {
            return m_theItems[template_id];
        }

        LoadSpecificItemTemplate(template_id);

        if (m_theItems.ContainsKey(template_id))
        {
            return m_theItems[template_id];
        }

        m_itemsFailedLoading.Add(template_id);

        return null;
    }

    internal CItemTemplate GetDefaultTemplate()
    {
        return m_defaultTemplate;
    }

    /// <summary>
    /// Does not load anything: a template that has not been built yet yields an empty name.
    /// </summary>
    internal string GetItemName(int template_id)
    {
        if (m_theItems.ContainsKey(template_id))
        {
            return m_theItems[template_id].getName();
        }
        return string.Empty;
    }

    /// <summary>
    /// Returns null for an id absent from icon_list.
    /// </summary>
    public CIconTemplate getIconTemplate(int iconTemplateID)
    {
        if (m_iconTemplates.ContainsKey(iconTemplateID))
        {
            return m_iconTemplates[iconTemplateID];
        }
        return null;
    }

    internal int GetItemTemplateCount()
    {
        return m_theItems.Count;
    }
    internal void LoadItemTemplateList(List<int> listOfRequiredItemTemplateIDs, bool loadTextData)
    {
        LoadItemTemplateListFromDictionary(listOfRequiredItemTemplateIDs, loadTextData);
    }


    /// <summary>
    /// Example: a request of [5, 7, 5, 9] with 7 cached and 9 failed is cut to [5, 5]. The first 5
    /// is built and added; the second builds a template that the ContainsKey check then discards.
    /// </summary>
    internal void LoadItemTemplateListFromDictionary(List<int> listOfRequiredItemTemplateIDs, bool loadTextData)
    {
        List<int> stripDuplicatesList = new List<int>(listOfRequiredItemTemplateIDs);

        // Walking from the end lets RemoveAt run without shifting the entries not yet checked.
        for (int i = stripDuplicatesList.Count - 1; i >= 0; i--)
        {
            if(m_itemsFailedLoading.Contains(stripDuplicatesList[i]))
                stripDuplicatesList.RemoveAt(i);
            else

                if (m_theItems.ContainsKey(stripDuplicatesList[i]))
                stripDuplicatesList.RemoveAt(i);
        }

        if (stripDuplicatesList.Count == 0) 
        {
            return;
        }

        for(int i = 0; i < stripDuplicatesList.Count; i++)
        {
            int requiredItem = stripDuplicatesList[i];

            string itemText = string.Empty;

            if (m_itemTemplates.ContainsKey(requiredItem))
            {
                itemText = m_itemTemplates[requiredItem];
            }

            // Ids missing from item_list are skipped here without being recorded as failed.
            if (itemText == string.Empty)
            {
                continue;
            }

            // Prefixing the id rebuilds the "id|text" line shape from item_list before handing it
            // to the CItemTemplate constructor.
            itemText = requiredItem + "|" + itemText;
            
            CItemTemplate aTemplate = new CItemTemplate(this, this.m_controller, itemText);

            if (!m_theItems.ContainsKey(requiredItem))
                if(aTemplate != null)
            {
                m_theItems.Add(requiredItem, aTemplate);
                m_TextDataRequired = true;
            }
        }

        stripDuplicatesList.Clear();

        // Text is loaded only if this call added a template and the caller asked for it.
        // LoadTextData then covers every cached template whose name is still null, including ones
        // built earlier by LoadSpecificItemTemplate.
        if (m_TextDataRequired && loadTextData)
        {
            m_TextDataRequired = false;
            LoadTextData();
        }
        else
            m_TextDataRequired = false;

    }
    internal void LoadSpecificItemTemplate(int requiredItemTemplateID)
    {
        LoadSpecificItemTemplateFromDictionary(requiredItemTemplateID);
    }


    /// <summary>
    /// Never calls LoadTextData, so a template built here gets its name and description from the
    /// database only if a later LoadTextData finds its name still null.
    /// </summary>
    internal void LoadSpecificItemTemplateFromDictionary(int requiredItemTemplateID)
    {
        if(m_theItems.ContainsKey(requiredItemTemplateID) || m_itemsFailedLoading.Contains(requiredItemTemplateID))
            return;

        string itemText = string.Empty;

        if (m_itemTemplates.ContainsKey(requiredItemTemplateID))
        {
            itemText = m_itemTemplates[requiredItemTemplateID];
        }

        if (itemText == string.Empty)
        {
            return;
        }

        itemText = requiredItemTemplateID + "|" + itemText;

        CItemTemplate aTemplate = new CItemTemplate(this, this.m_controller, itemText);

        if (!m_theItems.ContainsKey(requiredItemTemplateID))
            if (aTemplate != null)
            {
                m_theItems.Add(requiredItemTemplateID, aTemplate);
                m_TextDataRequired = true;
            }
    }

    /// <summary>
    /// Opens the text database and, for each cached template whose name is null, selects item_name
    /// and item_description by item_id; templates with no matching row are left unchanged. Any
    /// exception is logged and swallowed, so a missing database leaves names unset without failing
    /// the caller.
    /// </summary>
    private void LoadTextData()
    {
        try
        {

            SQLiteDB db;
            db = new SQLiteDB();
            string db_path = ResourceLocator.GetTextDBPath();
            db.Open(db_path);
            for (int i = 0; i < m_theItems.Count; i++)
			{
				int key = m_theItems.Keys.ElementAt(i);
                if (m_theItems[key].isNameNull())//this wont allow for proper updating
                {
                    SQLiteQuery query;
                    query = new SQLiteQuery(db, "select item_name,item_description from item_templates where item_id=" + key);
                    if (query.Step())
                    {
						m_theItems[key].setName(query.GetString("item_name"));
						m_theItems[key].setDescription(query.GetString("item_description"));
                    }
                    query.Release();
                }
            }
            db.Close();
        }
        catch (System.Exception e)
        {
            CUtilities.logDebug("failed to connect to database " + e);
        }


    }

    /// <summary>
    /// Empties only the built-template cache. The item_list text, icon table, failed ids and
    /// m_defaultTemplate reference are kept, so templates are rebuilt on their next request.
    /// </summary>
    internal void clearItemTemplates()
    {
        for (int i = m_theItems.Count - 1; i > -1; i--) // backwards through list
        {
            int key = m_theItems.Keys.ElementAt(i);
            m_theItems.Remove(key);
        }
    }
    internal string GetStringForID(STRING_IDS theID)
    {
        // Reads from the table loaded from item_templates_text at construction.
        return stringManager.GetStringForID(m_itemTemplateStrings, (int)theID);
    }

    internal string GetStringForBonusTypeID(int theID)
    {
        // Reads from the table loaded from item_pop_bonus_types at construction.
        return stringManager.GetStringForID(m_bonusTypeStrings, (int)theID);
    }

    internal List<int> GetItemList()
    {
        // Returns a new list of every id listed in item_list, built or not, so callers can change
        // it without touching the table.
        return new List<int>(m_itemTemplates.Keys.ToArray());
    }
}
