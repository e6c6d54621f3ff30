/// <summary>
/// How a character looks, apart from what it wears: race, gender, rig, face, skin, hair and
/// accessory ids with their colours, scale and whether helmet and fashion items are shown.
/// CModelIDs.SetAppearance turns it into model ids. An id of -1 means none; the rig starts at 0,
/// the model ids' default rig.
/// </summary>
public class CCharacterAppearanceData
{
    /// <summary>
    /// Plain per-field storage that starts as a highlander male. CopyFrom duplicates the whole
    /// appearance and setSlot applies server slot values one at a time. The skin id, creature skin
    /// and creature skin colour have no setter, so they change only through setSlot or CopyFrom.
    /// Scale, the helmet flag and the fashion flag have no slot and change only through their
    /// setters or CopyFrom.
    /// </summary>
    private RACE_TYPE m_raceID = RACE_TYPE.RACE_TYPE_HIGHLANDER;
    private GENDER m_gender = GENDER.GENDER_MALE;
    private int m_rigID = 0;
    private int m_faceID = -1;
    private int m_skinID = -1;
    private int m_skinColourID = -1;
    private int m_hairID = -1;
    private int m_hairColour = -1;
    private int m_faceAccessoryID = -1;
    private int m_faceAccessoryColourID = -1;
    private int m_creatureSkinID = -1;
    private int m_creatureSkinColourID = -1;
    private float m_scale = 1f;
    /// <summary>
    /// Both flags start true, so a new appearance shows helmet and fashion items until a setter or
    /// CopyFrom turns them off.
    /// </summary>
    private bool m_showHeadGear = true;
    private bool m_showFashion = true;

    /// <summary>
    /// Every field is copied one by one; a field added to the class must be added here too, or
    /// copies keep its default. All fields are value types, so the copy shares nothing with the
    /// source.
    /// </summary>
    internal void CopyFrom(CCharacterAppearanceData other)
    {
        m_raceID = other.m_raceID;
        m_gender = other.m_gender;
        m_rigID = other.m_rigID;
        m_faceID = other.m_faceID;
        m_skinID = other.m_skinID;
        m_skinColourID = other.m_skinColourID;
        m_hairID = other.m_hairID;
        m_hairColour = other.m_hairColour;
        m_faceAccessoryID = other.m_faceAccessoryID;
        m_faceAccessoryColourID = other.m_faceAccessoryColourID;
        m_creatureSkinID = other.m_creatureSkinID;
        m_creatureSkinColourID = other.m_creatureSkinColourID;
        m_scale = other.m_scale;
        m_showHeadGear = other.m_showHeadGear;
        m_showFashion = other.m_showFashion;
    }

    /// <summary>
    /// Applies one appearance slot of a server update; equipment and other slots are not kept here.
    /// </summary>
    internal void setSlot(HW_CHARACTER_SLOT_IDS slot, int value)
    {
        // Values are stored as given, with no range check. Slots not listed fall through, leaving
        // the data unchanged.
        switch (slot)
        {
            case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE: m_faceID = value; break;
            case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HAIR: m_hairID = value; break;
            case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HAIR_COLOUR: m_hairColour = value; break;
            case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE_ACCESSORY: m_faceAccessoryID = value; break;
            case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE_ACCESSORY_COLOUR: m_faceAccessoryColourID = value; break;
            case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_SKIN: m_skinID = value; break;
            case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_SKIN_COLOUR: m_skinColourID = value; break;
            case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_CREATURESKIN: m_creatureSkinID = value; break;
            case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_CREATURESKIN_COLOUR: m_creatureSkinColourID = value; break;
            case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_RIG: m_rigID = value; break;
            // A C# enum cast accepts any int, so a gender or race value with no named member is
            // still stored.
            case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_GENDER: m_gender = (GENDER)value; break;
            case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_RACE: m_raceID = (RACE_TYPE)value; break;
        }
    }

    internal RACE_TYPE GetRaceID() { return m_raceID; }
    internal void SetRaceID(RACE_TYPE raceID) { m_raceID = raceID; }

    internal GENDER GetGender() { return m_gender; }
    internal void SetGender(GENDER gender) { m_gender = gender; }

    internal int GetRigID() { return m_rigID; }
    internal void SetRigID(int rigID) { m_rigID = rigID; }

    internal int GetFaceID() { return m_faceID; }
    internal void SetFaceID(int faceID) { m_faceID = faceID; }

    /// <summary>
    /// There is no SetSkinID; only the HW_SLOT_IDS_SKIN slot or CopyFrom change this value.
    /// </summary>
    internal int GetSkinID() { return m_skinID; }

    internal int GetSkinColourID() { return m_skinColourID; }
    internal void SetSkinColourID(int skinColourID) { m_skinColourID = skinColourID; }

    internal int GetHairID() { return m_hairID; }
    internal void SetHairID(int hairID) { m_hairID = hairID; }

    internal int GetHairColour() { return m_hairColour; }
    internal void SetHairColour(int hairColour) { m_hairColour = hairColour; }

    internal int GetFaceAccessoryID() { return m_faceAccessoryID; }
    internal void SetFaceAccessoryID(int faceAccessoryID) { m_faceAccessoryID = faceAccessoryID; }

    internal int GetFaceAccessoryColourID() { return m_faceAccessoryColourID; }
    internal void SetFaceAccessoryColourID(int faceAccessoryColourID) { m_faceAccessoryColourID = faceAccessoryColourID; }

    /// <summary>
    /// The creature skin and its colour likewise change only through setSlot or CopyFrom.
    /// </summary>
    internal int GetCreatureSkinID() { return m_creatureSkinID; }
    internal int GetCreatureSkinColourID() { return m_creatureSkinColourID; }

    internal float GetScale() { return m_scale; }
    internal void SetScale(float scale) { m_scale = scale; }

    internal bool GetShowHeadGear() { return m_showHeadGear; }
    internal void SetShowHeadGear(bool show) { m_showHeadGear = show; }

    internal bool GetShowFashion() { return m_showFashion; }
    internal void SetShowFashion(bool show) { m_showFashion = show; }
}
