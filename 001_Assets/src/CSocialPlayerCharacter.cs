/*
 * Represents one player in the social lists, with flag bits recording which lists they belong to
 * and an optional UI row object bound to them. The same player can arrive from several lists:
 * Merge adds that list's flag and copies newer data, and DeMerge clears a flag and reports when
 * none are left. The two setupGameObject overloads either take an existing row or clone a template
 * under a scroll panel, then fill its labels, sync the online toggle and attach a click handler
 * for the social or mail compose screen.
 */
using UnityEngine;

public class CSocialPlayerCharacter
{
    /// <summary>
    /// Single-bit values combined in m_flags; for example, Friend together with Blocked is 6.
    /// </summary>
    public enum Flags
    {
        ClanMember = 1,
        Friend = 2,
        Blocked = 4,
        Regional = 8,
        Grouped = 16
    }

    public bool m_selected;

    public GameObject m_GameObject;

    public int m_serverID;
    public string m_name;
    public int m_zoneID;
    internal CBasicPC m_basicPCLink;
    public int m_level;
    public CLASS_TYPE m_classType;
    public int m_raceID;
    internal bool m_online;
    private CController m_controller;
    /// <summary>
    /// Bitmask of Flags values; 0 means the player is in no list.
    /// </summary>
    internal int m_flags;
    public string m_clanName;
    /// <summary>
    /// -1 means no clan rank is known; setLabels then shows the clan name instead.
    /// </summary>
    public int m_clanRank = -1;

    public CSocialPlayerCharacter()
    {
        m_name = string.Empty;
        m_clanName = string.Empty;
    }

    /// <summary>
    /// Flags start at 0, the player starts offline and m_clanRank stays at -1 whatever the
    /// character data holds.
    /// </summary>
    internal CSocialPlayerCharacter(CCharacterData baseData)
    {
        m_serverID = (int) baseData.m_ServerCharacter_id;
        m_name = baseData.GetName();
        m_zoneID = (int) baseData.m_zone_id;
        m_level = (int) baseData.m_level;
        m_classType = baseData.GetClassType();
        m_raceID = (int) baseData.GetRaceType();
        m_online = false;
        m_clanName = baseData.ClanName;
    }

    public bool Selected
    {
        get { return m_selected; }
        // Keeps the row's own toggle in step with the value; without a bound row only the field
        // changes.
        set
        {
            m_selected = value;
            if (m_GameObject != null)
            {
                m_GameObject.GetComponent<UIToggle>().value = value;
            }
        }
    }

    public GameObject gameObject
    {
        get { return m_GameObject; }
    }

    public bool Online
    {
        get { return m_online; }
        // Mirrors the value onto the row's "chkOnline" child toggle when a row is bound.
        set
        {
            m_online = value;
            if (m_GameObject != null)
            {
                m_GameObject.transform.FindChild("chkOnline").gameObject.GetComponent<UIToggle>().value = m_online;
            }
        }
    }

    public bool Friend
    {
        // Each flag property reads, sets or clears only its own bit and leaves the rest alone; for
        // example, clearing Friend from 6 leaves 4.
        get { return ((m_flags & (int) Flags.Friend) != 0); }
        set
        {
            if (value)
            {
                m_flags |= (int) Flags.Friend;
            }
            else
            {
                m_flags &= ~(int) Flags.Friend;
            }
        }
    }

    public bool Regional
    {
        get { return ((m_flags & (int) Flags.Regional) != 0); }
        set
        {
            if (value)
            {
                m_flags |= (int) Flags.Regional;
            }
            else
            {
                m_flags &= ~(int) Flags.Regional;
            }
        }
    }

    public bool ClanMember
    {
        get { return ((m_flags & (int) Flags.ClanMember) != 0); }
        set
        {
            if (value)
            {
                m_flags |= (int) Flags.ClanMember;
            }
            else
            {
                m_flags &= ~(int) Flags.ClanMember;
            }
        }
    }

    public bool Blocked
    {
        get { return ((m_flags & (int) Flags.Blocked) != 0); }
        set
        {
            if (value)
            {
                m_flags |= (int) Flags.Blocked;
            }
            else
            {
                m_flags &= ~(int) Flags.Blocked;
            }
        }
    }

    public bool Grouped
    {
        get { return ((m_flags & (int) Flags.Grouped) != 0); }
        set
        {
            if (value)
            {
                m_flags |= (int) Flags.Grouped;
            }
            else
            {
                m_flags &= ~(int) Flags.Grouped;
            }
        }
    }

    public void DestroyGameObject()
    {
        if (m_GameObject != null)
        {
            UnityEngine.Object.Destroy(m_GameObject);
            UnityEngine.Object.Destroy(m_GameObject);
            m_GameObject = null;
        }
    }

    /// <summary>
    /// Reuses a row that is passed in: it is activated, unchecked, moved to ypos with x and z kept,
    /// and labelled. m_controller is assigned first because setLabels reads it for the class and
    /// zone text.
    /// </summary>
    internal virtual void setupGameObject(CController controller, GameObject gameObject, float ypos, bool clanNameOnly,
        bool clanLabelsSet)
    {
        m_controller = controller;

        m_GameObject = gameObject;
        m_GameObject.SetActive(true);

        var toggle = m_GameObject.GetComponent<UIToggle>();
        toggle.isChecked = false;

        var tmpPos = m_GameObject.transform.localPosition;
        m_GameObject.transform.localPosition = new Vector3(tmpPos.x, ypos, tmpPos.z);

        setLabels(clanNameOnly, clanLabelsSet);

        m_GameObject.transform.FindChild("chkOnline").gameObject.GetComponent<UIToggle>().value = m_online;

        // The click handler is attached only when there is a controller and the social screen
        // exists.
        if (m_controller != null && CGame.Instance.m_UI_Social != null)
        {
            UIEventListener.Get(m_GameObject).onClick += CGame.Instance.m_UI_Social.ButtonPressed;
        }
    }

    /// <summary>
    /// Builds a fresh row from the template under parent; any row bound before is destroyed first,
    /// so this entry never holds two rows.
    /// </summary>
    internal virtual void setupGameObject(CController controller, GameObject template, GameObject parent,
        float xpos, float ypos, bool clanLabelsSet)
    {
        DestroyGameObject();
        m_controller = controller;

        m_GameObject = (GameObject) Object.Instantiate(template);

        // clanNameOnly is passed as false, so a known clan rank is shown instead of the clan name.
        setLabels(false, clanLabelsSet);

        // NGUI clipRange holds the panel's centre and size; z is the clip width, which here
        // becomes the row's length.
        var clipRange = parent.GetComponent<UIPanel>().clipRange;

        m_GameObject.transform.parent = parent.transform;

        m_GameObject.transform.localScale = new Vector3(1, 1, 1);

        CController.resizeObject(m_GameObject);

        m_GameObject.transform.localPosition = new Vector3(xpos, ypos, -2);

        // On the mail compose screen rows are shrunk to 96% and their x position is pushed out by
        // 4%.
        if (controller != null && controller.m_game.m_UI_MailCompose != null)
        {
            var scale = m_GameObject.transform.localScale;
            m_GameObject.transform.localScale = new Vector3(scale.x*0.96f, scale.y*0.96f, scale.z*0.96f);

            var p = m_GameObject.transform.localPosition;
            m_GameObject.transform.localPosition = new Vector3(p.x*1.04f, p.y, p.z);
        }

        var pcSocItem = m_GameObject.GetComponent<tmpSocialItem>();
        var scanLength = clipRange.z;
        pcSocItem.ItemLength = scanLength;
        // The widget width is the clip length divided by the UI scaling; for example, 600 with a
        // scaling of 1.5 gives 400.
        m_GameObject.GetComponent<UIWidget>().width = (int) (scanLength/CController.m_uiScaling);

        m_GameObject.transform.FindChild("chkOnline").gameObject.GetComponent<UIToggle>().value = m_online;

        // Reset toggle value, otherwise the the toggle would stay enabled regardless of call to tmpPlayerClicked
        var toggle = m_GameObject.GetComponent<UIToggle>();
        toggle.isChecked = false;

        // The social screen takes priority. The mail compose screen gets the handler, and the row
        // is moved to layer 10, only when there is no social screen.
        if (controller != null && controller.m_game.m_UI_Social != null)
        {
            UIEventListener.Get(m_GameObject).onClick += controller.m_game.m_UI_Social.ButtonPressed;
        }
        else if (controller != null && controller.m_game.m_UI_MailCompose != null)
        {
            UIEventListener.Get(m_GameObject).onClick += controller.m_game.m_UI_MailCompose.ButtonPressed;
            m_GameObject.layer = 10;
        }

        // Lets dragging on the row scroll the parent's scroll view.
        m_GameObject.GetComponent<UIDragScrollView>().scrollView = parent.GetComponent<UIScrollView>();
    }

    public void setLabels(bool clanNameOnly, bool clanLabelsActive)
    {
        // Level 0 is left out, so level 12 gives "Name, 12" and level 0 gives just "Name".
        var name = m_name + (m_level == 0 ? string.Empty : ", " + m_level);
        var classType = "Unknown";
        // Without a controller the class line stays "Unknown"; with one it shows the class name,
        // then " - ", then the zone name.
        if (m_controller)
        {
            classType = m_controller.GetClassNameManager().GetClassNameForType(m_classType) + " - " +
                        m_controller.getZoneName(m_zoneID);
        }

        var tclan = string.Empty;
        // clanNameOnly always shows the plain clan name. Otherwise a known rank shows its rank
        // string, and with no rank the clan name is shown.
        if (clanNameOnly)
        {
            tclan = m_clanName;
        }
        else if (m_clanRank != -1)
        {
            // This code placed here since player character may lost their
            // rank - means that string change locale
            tclan = CGame.Instance.GetClan().GetStringForRank(m_clanRank);
        }
        else
        {
            tclan = m_clanName;
        }

        GameObject textCnt = m_GameObject.transform.FindChild("nameContainer").gameObject;
        var theName = textCnt.transform.FindChild("lblName").gameObject.GetComponent<UILabel>();
        theName.text = name;

        textCnt = m_GameObject.transform.FindChild("classContainer").gameObject;
        var theClass = textCnt.transform.FindChild("lblClass").gameObject.GetComponent<UILabel>();
        theClass.text = classType;

        textCnt = m_GameObject.transform.FindChild("rankContainer").gameObject;
        var theRank = textCnt.transform.FindChild("lblRank").gameObject.GetComponent<UILabel>();

        // The first character is capitalised only when the text is longer than one character; for
        // example, "officer" becomes "Officer". A text of one character or less leaves the label
        // empty.
        if (tclan.Length > 1)
        {
            var c = tclan.Substring(0, 1);
            var str = tclan.Substring(1);
            c = c.ToUpper();
            tclan = c + str;
            theRank.text = tclan;
        }
        else
        {
            theRank.text = string.Empty;
        }

        // When clan labels are off, the rank label is blanked whatever was chosen above.
        if (!clanLabelsActive)
        {
            theRank.text = string.Empty;
        }
    }

    public string GetNameWithSpace()
    {
        // Adds a space after every ')', so "(A)Bob" becomes "(A) Bob".
        return m_name.Replace(")", ") ");
    }

    /// <summary>
    /// The flag is ORed in. Clan name, rank and link are copied only when the incoming entry
    /// actually has them, so values already here are never blanked.
    /// </summary>
    internal void Merge(CSocialPlayerCharacter newSocialPlayer, Flags flag, bool oldVersion)
    {
        m_flags |= (int) flag;
        if (newSocialPlayer.m_clanName != string.Empty)
        {
            m_clanName = newSocialPlayer.m_clanName;
        }

        if (newSocialPlayer.m_clanRank != -1)
        {
            m_clanRank = newSocialPlayer.m_clanRank;
        }

        if (newSocialPlayer.m_basicPCLink != null)
        {
            m_basicPCLink = newSocialPlayer.m_basicPCLink;
        }

        // A blocked player should be shown as offline
        if (!Blocked)
        {
            // With oldVersion set, the online state, level and zone are left as they were.
            if (!oldVersion)
            {
                m_online = newSocialPlayer.Online;
                m_level = newSocialPlayer.m_level;
                m_zoneID = newSocialPlayer.m_zoneID;
            }
        }
        else
        {
            m_online = false;
        }
    }

    /// <summary>
    /// Returns true once no flags remain; for example, an entry with only Friend (2) set returns
    /// true after Friend is removed. When a group membership is removed, the link is cleared on the
    /// entry passed in, not on this one.
    /// </summary>
    internal bool DeMerge(CSocialPlayerCharacter removePlayer, Flags flag)
    {
        if (flag == Flags.Grouped)
        {
            removePlayer.m_basicPCLink = null;
        }

        // The XOR runs only when the bit is set, so removing a flag that is absent leaves m_flags
        // unchanged.
        if ((m_flags & (int) flag) > 0)
        {
            m_flags = (m_flags ^ (int) flag);
        }

        if (m_flags == 0)
        {
            return true;
        }
        return false;
    }
}
