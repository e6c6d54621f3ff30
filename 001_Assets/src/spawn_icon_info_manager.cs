/*
 * Reads spawn_icon_info.txt at construction, one line per spawn point and mob template pair, into
 * collections of typed icon entries with up to three number parameters. getSpawnIconInfoCollection
 * returns the first collection for a given pair, and TakesPreferenceOver ranks one entry against
 * another that is currently held.
 */
using System.Collections.Generic;
using UnityEngine;

public class CSpawnIconInfo
{
    public SII_TYPE m_type;
    public int m_param1;
    public int m_param2;
    public int m_param3;

    public CSpawnIconInfo(SII_TYPE type, int param1, int param2, int param3)
    {
        m_type = type;
        m_param1 = param1;
        m_param2 = param2;
        m_param3 = param3;
    }

    /// <summary>
    /// Rules in order: a null current always loses; a new NONE never wins; a current NONE always
    /// loses; equal types keep the current. Then by the new type: SHOP never wins, TRAINER wins
    /// only over SHOP, QUEST_ADVANCER always wins, and any type outside the quest-giver and
    /// bounty-board group loses. So a new TRAINER against a current SHOP gives true, and a new SHOP
    /// against a current TRAINER gives false.
    /// </summary>
    public bool TakesPreferenceOver(CSpawnIconInfo currentInfo)
    {
        bool newInfoThatIsHigherImportance = true;

        // First check if the current is null, then we take preference whatever we are
        if(currentInfo == null)
        {
            return newInfoThatIsHigherImportance;
        }

        // Get the current type
        SII_TYPE currentInfoType = currentInfo.m_type;
        if(m_type == SII_TYPE.SII_NONE)
            return false;
        if (currentInfoType == SII_TYPE.SII_NONE)
            return true;
        
        if (currentInfoType == m_type)
            return false;
        
        // Now there is a type that is higher than the current
        // Quest givers are the only thing with preference
        switch (m_type)
        {
            case SII_TYPE.SII_SHOP:
                newInfoThatIsHigherImportance = false;
                break;
            case SII_TYPE.SII_TRAINER:
                newInfoThatIsHigherImportance = currentInfoType == SII_TYPE.SII_SHOP;
                break;
            case SII_TYPE.SII_QUEST_GIVER:
            case SII_TYPE.SII_QUEST_GIVER_NOT_YET:
            case SII_TYPE.SII_BOUNTYBOARD:
            case SII_TYPE.SII_BOUNTYBOARD_NOT_YET:
                // Quest givers and bounty boards, ready or not yet, win over anything except a
                // quest advancer, and a not-yet entry does not win over the ready entry of its own
                // kind; a new QUEST_GIVER_NOT_YET against a current QUEST_GIVER gives false,
                // against a current SHOP true.
                if (currentInfoType == SII_TYPE.SII_QUEST_ADVANCER)
                {
                    newInfoThatIsHigherImportance = false;
                }
                else if (currentInfoType == SII_TYPE.SII_QUEST_GIVER && m_type == SII_TYPE.SII_QUEST_GIVER_NOT_YET)
                {
                    newInfoThatIsHigherImportance = false;
                }
                else if (currentInfoType == SII_TYPE.SII_BOUNTYBOARD && m_type == SII_TYPE.SII_BOUNTYBOARD_NOT_YET)
                {
                    newInfoThatIsHigherImportance = false;
                }
                break;
            case SII_TYPE.SII_QUEST_ADVANCER:
                newInfoThatIsHigherImportance = true;
                break;
            default:
                newInfoThatIsHigherImportance = false;
                break;
        }
        return newInfoThatIsHigherImportance;
    }
}

public class CSpawnIconInfoCollection
{
    public int m_spawn_point_id;
    public int m_mobTemplate_id;
    public List<CSpawnIconInfo> m_SpawnIconInfos = new List<CSpawnIconInfo>();
    
    public CSpawnIconInfoCollection(string infoString)
    {
        // First parse the string
        // Format is "spawn_point_id,mobTemplate_id;SII_TYPE,param1,param2,param3;SII_TYPE,param1,param2,param3"
        string[] commandsArray = infoString.Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);
        // With "12,345;3,7;5,1,2,9" the ids are spawn point 12 and template 345, followed by two
        // entries: type 3 with param1 7 and the rest 0, and type 5 with 1, 2 and 9. Empty segments
        // from doubled separators are dropped.
        string[] ids = commandsArray[0].Split(',');
        m_spawn_point_id = int.Parse(ids[0]);
        m_mobTemplate_id = int.Parse(ids[1]);
        for(int i = 1; i < commandsArray.Length; i++)
        {
            string[] splitInfo = commandsArray[i].Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);

            SII_TYPE type = (SII_TYPE)int.Parse(splitInfo[0]);
            int param1 = int.Parse(splitInfo[1]);
            int param2 = 0;
            // param2 and param3 may be left off and default to 0; param1 is required, and without
            // it the index throws.
            if(splitInfo.Length > 2)
                param2 = int.Parse(splitInfo[2]);
            int param3 = 0;
            if(splitInfo.Length > 3)
                param3 = int.Parse(splitInfo[3]);

            CSpawnIconInfo info = new CSpawnIconInfo(type,param1,param2,param3);
            m_SpawnIconInfos.Add(info);
        }


    }
}

public class CSpawnIconInfoManager
{
    public List<CSpawnIconInfoCollection> m_SpawnIconInfoCollections = new List<CSpawnIconInfoCollection>();

    public CSpawnIconInfoManager()
    {
        TextAsset txt = ResourceLocator.LoadTextAssetImmediately("spawn_icon_info.txt");

        using (System.IO.StringReader sr = new System.IO.StringReader(txt.text))
        {
            while (true)
            {
                string line = sr.ReadLine();
                if (line == null)
                    break;

                // Each line becomes one collection, kept in file order.
                CSpawnIconInfoCollection newCollection = new CSpawnIconInfoCollection(line);
                m_SpawnIconInfoCollections.Add(newCollection);
            }
        }
    }

    public CSpawnIconInfoCollection getSpawnIconInfoCollection(int spawn_point_id, int mobTemplateID)
    {
        // Linear scan in file order; the first collection matching both ids wins, and null means
        // no entry.
        for(int i = 0; i < m_SpawnIconInfoCollections.Count; i++)
        {
            if(m_SpawnIconInfoCollections[i].m_spawn_point_id == spawn_point_id && 
                m_SpawnIconInfoCollections[i].m_mobTemplate_id == mobTemplateID)
            {
                return m_SpawnIconInfoCollections[i];
            }
        }
        return null;
    }

}
