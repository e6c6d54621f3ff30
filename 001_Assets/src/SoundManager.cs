/*
 * Sound tables come from three text assets, read once when sound is on: one maps sound ids to file
 * names, one builds an action, race, gender and subtype tree of sound ids, and one maps hit ids to
 * sound ids. A request by action, race, gender and subtype walks that tree, looks up the file name
 * and plays it through an AudioSource on the target object, reusing one already there for the same
 * id. Tracked sources carry an expiry that Update enforces by destroying them. Music plays on the
 * controller's own AudioSource, and the PlayMusic, StopMusic and PlaySound events reach these
 * methods through HandleEvent.
 */
using System;
using System.Collections.Generic;
using Lidgren.Network;
using UnityEngine;
 
// Sound effect lookup tables(music sold separately. ha ha)
class CSoundEffectRace
{
    /// <summary>
    /// Race id this node answers for; CSoundEffectAction compares it with the requested race.
    /// </summary>
    internal int m_race;
    List<CSoundEffectGender> m_SoundEffectGenders = new List<CSoundEffectGender>();

    internal CSoundEffectRace(int race)
    {
        this.m_race = race;
    }

    internal void addGender(CSoundEffectGender newGender)
    {
        this.m_SoundEffectGenders.Add(newGender);
    }

    /// <summary>
    /// Picks the first gender node that matches and asks it for the subtype's sound; when none
    /// matches the first node added is used, and with no genders at all the index 0 access throws.
    /// </summary>
    internal int getSoundID(GENDER gender, int subtype)
    {
        for (int i = 0; i < this.m_SoundEffectGenders.Count; i++)
        {
            if (this.m_SoundEffectGenders[i].m_gender == gender)
            {
                return m_SoundEffectGenders[i].getSoundID(subtype);
            }
        }
        // else return the first one as default
        return m_SoundEffectGenders[0].getSoundID(subtype);
    }

}

class CSoundEffectAction
{
    internal HW_SOUND_EFFECT_ID m_action;
    List<CSoundEffectRace> m_SoundEffectRaces = new List<CSoundEffectRace>();

    internal CSoundEffectAction(HW_SOUND_EFFECT_ID action)
    {
        this.m_action = action;
    }

    internal void addRace(CSoundEffectRace newRace)
    {
        this.m_SoundEffectRaces.Add(newRace);
    }

    /// <summary>
    /// Same fallback as for genders: an unknown race uses the first race added, so each action
    /// needs at least one race.
    /// </summary>
    internal int getSoundID(int race_id, GENDER gender, int subtype)
    {
        for (int i = 0; i < this.m_SoundEffectRaces.Count; i++)
        {
            if (this.m_SoundEffectRaces[i].m_race == race_id)
            {
                return m_SoundEffectRaces[i].getSoundID(gender, subtype);
            }
        }
        // else return the first one as default
        return m_SoundEffectRaces[0].getSoundID(gender, subtype);
    }
}

public class SoundObject
{
    internal AudioSource m_AudioSource;
    internal GameObject m_GameObject;
    /// <summary>
    /// NetTime time after which Update destroys this source; each play sets it to clip length plus
    /// 30 seconds ahead.
    /// </summary>
    internal double m_expires;
    internal int sound_id;

}

public class SoundInfo
{
    public GameObject GameObject { get; private set; }

    public HW_SOUND_EFFECT_ID Action { get; private set; }

    public int Race { get; private set; }

    public GENDER Gender { get; private set; }

    public int SubType { get; set; }

    /// <summary>
    /// Sets every field at once, so one SoundInfo can be refilled and sent with each PlaySound
    /// event.
    /// </summary>
    public void UpdateSoundInfo(GameObject gameObject, HW_SOUND_EFFECT_ID action, int race, GENDER gender, int subType)
    {
        GameObject = gameObject;
        Action = action;
        Race = race;
        Gender = gender;
        SubType = subType;
    }
}

public class MusicInfo
{
    public MusicInfo(MusicSituation situation, bool loop = true)
    {
        MusicSituation = situation;
        Looping = loop;
    }

    public MusicSituation MusicSituation { get; private set; }

    public bool Looping { get; private set; }
}

public class CSoundManager : IEventListener
{
    readonly CController m_controller;
    /// <summary>
    /// Roots of the lookup tree, keyed by action id as read from sound_effect_config.txt.
    /// </summary>
    readonly IDictionary<int, CSoundEffectAction> m_SoundEffectActions;
    readonly IDictionary<int, CSoundEffectFilename> m_soundEffectFilenames;
    /// <summary>
    /// Hit id to sound id, filled only from skillTosound_Hits.txt.
    /// </summary>
    public readonly IDictionary<int, int> m_skillTosoundHitIDs;
    /// <summary>
    /// Audio sources this manager created and still tracks; its count is what the maxSoundEffects
    /// cap is checked against.
    /// </summary>
    readonly List<SoundObject> m_soundObjects;

    private float m_volume;

    /// <summary>
    /// Set once the three sound files have been read, so ReadSoundFiles loads them at most once.
    /// </summary>
    private bool m_bFilesSetUp;
    private AudioSource m_musicSource;
    private string m_areaMusicFilename = string.Empty;
    private string m_combatMusicFilename = "music_combat";
    private string m_menuMusicFilename = "music_menu";

    internal CSoundManager(CController in_controller)
    {
        this.m_controller = in_controller;
        // The music source is whatever AudioSource sits on the controller; when there is none it
        // is null and each music method skips its work.
        this.m_musicSource = m_controller.GetComponent<AudioSource>();

        m_volume=1.0f;

        if (m_controller.m_settings != null)
            m_volume=m_controller.m_settings.GetMusicVolume();

        // Clamps the stored music volume to 0..1, so a setting of 1.4 becomes 1.0.
        if (m_volume > 1.0f)
            m_volume = 1.0f;
        if (m_volume < 0.0f)
            m_volume = 0.0f;
        
        m_SoundEffectActions = new Dictionary<int, CSoundEffectAction>();
        m_soundEffectFilenames = new Dictionary<int, CSoundEffectFilename>();
        m_skillTosoundHitIDs = new Dictionary<int, int>();
        m_soundObjects = new List<SoundObject>();

        // With sound off no tables are read; ReadSoundFiles can be called later to load them.
        if(m_controller.GetSettings().GetSoundOn())
            ReadSoundFiles();

        // These three events are the ones HandleEvent answers; it returns false for others.
        EventManager.Instance.AddListener(this, CelticHeroesEvent.PlayMusic);
        EventManager.Instance.AddListener(this, CelticHeroesEvent.StopMusic);
        EventManager.Instance.AddListener(this, CelticHeroesEvent.PlaySound);
    }

    internal void ReadSoundFiles()
    {
        if (!m_bFilesSetUp)
        {
            // The flag is set before reading, so if a read throws, later calls do not try again.
            m_bFilesSetUp = true;

            ReadSoundNamesFromFile();
            ReadSoundConfigs();
            ReadSkillToSoundHitConfigs();
        }
    }

    void ReadSoundNamesFromFile()
    {
        {
            TextAsset txt = ResourceLocator.LoadTextAssetImmediately("sound_effect_filenames.txt");
            
            using (System.IO.StringReader sr = new System.IO.StringReader(txt.text))
            {
                while (true)
                {
                    string line = sr.ReadLine();
                    if (line == null)
                        break;

                    // Each line is "id,filename"; a repeated id makes Dictionary.Add throw.
                    string[] tokens = line.Split(',');

                    int id = int.Parse(tokens[0]);
                    string filename = tokens[1];

                    m_soundEffectFilenames.Add(id, new CSoundEffectFilename(id, filename));
                }
            }
        }
    }

    void ReadSoundConfigs()
    {
        TextAsset txt = ResourceLocator.LoadTextAssetImmediately("sound_effect_config.txt");

        using (System.IO.StringReader sr = new System.IO.StringReader(txt.text))
        {

            while (true)
            {
                string line = sr.ReadLine();
                if (line == null)
                    break;

                // Layout is nested counts: a line with N actions, then per action
                // "actionID,raceCount", per race "raceID,genderCount", per gender
                // "gender,subtypeCount", per subtype "subtype,idCount", then that many sound ids
                // one per line. For example the lines "1", "5,1", "0,1", "0,1", "2,2", "10", "11"
                // give action 5, race 0, gender 0, subtype 2 with sound ids 10 and 11.
                int actionNum = int.Parse(line);
                for (int i = 0; i < actionNum; i++)
                {
                    line = sr.ReadLine();
                    // A missing action line ends the block; after each block the outer loop reads
                    // another count line, so the file may hold several blocks in a row.
                    if (line == null)
                        break;

                    string[] tokens = line.Split(',');
                    int actionID = int.Parse(tokens[0]);
                    int raceNum = int.Parse(tokens[1]);
                    CSoundEffectAction activeSoundEffectAction = new CSoundEffectAction((HW_SOUND_EFFECT_ID)actionID);
                    // An action id repeated in any block makes Dictionary.Add throw.
                    this.m_SoundEffectActions.Add(actionID, activeSoundEffectAction);

                    for (int j = 0; j < raceNum; j++)
                    {
                        line = sr.ReadLine();
                        tokens = line.Split(',');

                        int raceID = int.Parse(tokens[0]);
                        int genderNum = int.Parse(tokens[1]);
                        CSoundEffectRace newSoundEffectRace = new CSoundEffectRace(raceID);
                        activeSoundEffectAction.addRace(newSoundEffectRace);
                        for (int k = 0; k < genderNum; k++)
                        {
                            line = sr.ReadLine();

                            tokens = line.Split(',');
                            GENDER newGender = (GENDER)(int.Parse(tokens[0]));
                            int subtypeNum = int.Parse(tokens[1]);
                            CSoundEffectGender newSoundEffectGender = new CSoundEffectGender(newGender);
                            newSoundEffectRace.addGender(newSoundEffectGender);

                            for (int i2 = 0; i2 < subtypeNum; i2++)
                            {
                                line = sr.ReadLine();

                                tokens = line.Split(',');
                                int subtype = int.Parse(tokens[0]);
                                int idNum = int.Parse(tokens[1]);
                                CSoundEffectSubType newSoundEffectSubType = new CSoundEffectSubType(subtype);
                                newSoundEffectGender.addSubType(newSoundEffectSubType);
                                for (int j2 = 0; j2 < idNum; j2++)
                                {
                                    line = sr.ReadLine();
                                    newSoundEffectSubType.addSoundID(int.Parse(line));
                                }
                            }
                        }
                    }
                }

            }
        }
    }

    void ReadSkillToSoundHitConfigs()
    {
        TextAsset txt = ResourceLocator.LoadTextAssetImmediately("skillTosound_Hits.txt");

        using (System.IO.StringReader sr = new System.IO.StringReader(txt.text))
        {
            while (true)
            {
                string line = sr.ReadLine();
                if (line == null)
                    break;

                string[] tokens = line.Split(',');

                int hitID = int.Parse(tokens[0]);
                int soundID = int.Parse(tokens[1]);

                // One sound id per hit id; a repeated hit id makes Add throw.
                m_skillTosoundHitIDs.Add(hitID, soundID);
            }
        }
    }


    /// <summary>
    /// The three listed events return true even when their data is not the expected type and
    /// nothing is played; any other event returns false.
    /// </summary>
    public bool HandleEvent(IEvent evt)
    {
        switch (evt.EventType)
        {
            case CelticHeroesEvent.PlayMusic:
                MusicInfo musicInfo = evt.GetData() as MusicInfo;
                if (musicInfo != null)
                {
                    PlayMusic(musicInfo.MusicSituation, musicInfo.Looping);
                }
                return true;
            case CelticHeroesEvent.StopMusic:
                StopMusic();
                return true;

            case CelticHeroesEvent.PlaySound:
                SoundInfo soundInfo = evt.GetData() as SoundInfo;
                if (soundInfo != null)
                {
                    playSound(soundInfo.GameObject, soundInfo.Action, soundInfo.Race, soundInfo.Gender, soundInfo.SubType);
                }
                return true;
            default:
                return false;
        }
    }

    
    public void Update()
    {
        // Release sound objects as they expire to save memory

        for (int i = m_soundObjects.Count - 1; i >= 0; i--)
        {
            // Walking the list backwards means removing this entry does not shift entries still to
            // be visited.
            SoundObject soundObject = m_soundObjects[i];
            if (soundObject.m_expires < NetTime.Now)
            {
                if (soundObject.m_AudioSource != null)
                {
                    // Only the AudioSource component is destroyed; the game object it sits on is
                    // left alone.
                    GameObject.Destroy(soundObject.m_AudioSource);
                }
                m_soundObjects.Remove(soundObject);
            }
        }
    }

    public void SetVolume(float newVal)
    {
        m_volume = newVal;
        // The volume is applied to the AudioSource on the object named "ControllerObject", and
        // newVal is stored as given, without the 0..1 clamp the constructor applies.
        AudioSource bgMusic = GameObject.Find("ControllerObject").GetComponent<AudioSource>();
        bgMusic.volume = newVal; ;
    }


    /// <summary>
    /// Requests are served in three steps: reuse a tracked source of the same id on the same
    /// object, else give up when maxSoundEffects sources are tracked, else add a new AudioSource,
    /// load "audio/new/" plus the file name and track it if the clip exists.
    /// </summary>
    internal void PlaySound(GameObject obj, int sound_id, string in_fileSound)
    {
        if (!m_controller.GetSettings().GetSoundOn())
            return;
        
        //If the sound is already attached to the caller's gameObject, just play that sound again instead of adding another sound.
        SoundObject soundObject = null;
        for (int i = 0; i < m_soundObjects.Count; i++)
        {
            soundObject = m_soundObjects[i];
            // Negative ids never match, so they always take the new-source path.
            if (soundObject.m_GameObject == obj && soundObject.sound_id == sound_id && sound_id>=0 && soundObject.m_AudioSource != null)
            {
                soundObject.m_AudioSource.Play();
                // Replaying sets the expiry to clip length plus 30 seconds from now; a 2.5-second
                // clip replayed at NetTime 100 expires at 132.5.
                soundObject.m_expires = NetTime.Now + soundObject.m_AudioSource.clip.length + 30.0;
                return;
            }
        }

        // The cap is checked only for new sources; reusing a tracked one is always allowed.
        if (m_soundObjects.Count >= GameQuality.maxSoundEffects)
            return;
            
        soundObject = new SoundObject();
        soundObject.m_GameObject = obj;

        soundObject.sound_id = sound_id;
        soundObject.m_AudioSource = (AudioSource)obj.AddComponent("AudioSource");
        soundObject.m_AudioSource.rolloffMode = AudioRolloffMode.Custom;
        soundObject.m_AudioSource.maxDistance = 18.0f;

        // Clips are loaded from the Resources folder path "audio/new/" followed by the file name,
        // without extension.
        AudioClip myClip = (AudioClip)Resources.Load("audio/new/" + in_fileSound);
        if (myClip != null)
        {
            soundObject.m_AudioSource.clip = myClip;
            soundObject.m_AudioSource.Play();
            soundObject.m_expires=NetTime.Now + soundObject.m_AudioSource.clip.length + 30.0;

            //Add SoundObject to our list for later reference / deletion.
            m_soundObjects.Add(soundObject);
        }
        else
        {
            Debug.Log("Error: attempted to play sound that doesn't exist :- " + in_fileSound);
        }

    }
    internal void playASimpleSound(HW_SOUND_EFFECT_ID soundId)
    {
        string soundFilename = GetFilenameForID((int)soundId);

        if (soundFilename == null)
        {
            Debug.Log("SoundManager.cs attempted to play non-existent sound file id." + (int)soundId + "  check sound_effect_filenames.txt");
            return;
        }

        // Simple sounds play from the game camera's object, so repeats of one id reuse the
        // camera's tracked source.
        PlaySound(CGame.Instance.m_gameCamera.gameObject, (int)soundId, soundFilename);
    }

     public string GetFilenameForID(int soundEffectID)
    {
         string soundFilename = null;

        //Find filename...
        if (this.m_soundEffectFilenames.ContainsKey(soundEffectID))
        {
            soundFilename = this.m_soundEffectFilenames[soundEffectID].m_filename;
        }

        return soundFilename;
    }

    /// <summary>
    /// Destroys every AudioSource on the object, tracked or not; matching m_soundObjects entries
    /// stay until Update removes them at expiry.
    /// </summary>
    internal static void RemoveAllAudioSourcesFromObject(GameObject rootObject)
    {
        if (rootObject != null)
        {
            AudioSource[] soundObjects = rootObject.GetComponents<AudioSource>();

            foreach (AudioSource audioSource in soundObjects)
            {
                if (audioSource != null)
                {
                    GameObject.Destroy(audioSource);
                }
            }
        }
    }



    public void playSound(GameObject obj, HW_SOUND_EFFECT_ID action, int race, GENDER gender, int subtype)
    {
        if (!m_controller.GetSettings().GetSoundOn())
            return;

        if (obj == null)
            return;

        // The action must be a root in the tree, otherwise useAction stays -1 and nothing plays.
        int useAction = -1;
        int action_id = (int)action;
        if (m_SoundEffectActions.ContainsKey(action_id))
        {
            useAction = action_id;
        }
        int sound_id = -1;
        if (useAction > -1)
        {
            // Race and gender lookups fall back to the first entries added; the subtype lookup is
            // left to the gender node.
            sound_id = this.m_SoundEffectActions[useAction].getSoundID(race, gender, subtype);
        }
        // Only a non-negative id goes on to the file-name lookup and PlaySound.
        if (sound_id > -1)
        {
            string soundFilename = GetFilenameForID(sound_id);
            

            PlaySound(obj, sound_id, soundFilename);
        }
    }

    internal void SetAreaMusicFilename(string filename)
    {
        m_areaMusicFilename = filename;
    }

    internal void PlayMusic(MusicSituation sound, bool looping)
    {
        // With music off in settings, any request stops and unloads the current music instead.
        if (m_controller.m_settings.GetMusicOn())
        {
            var filename = string.Empty;
            // A situation not listed here leaves filename empty.
            switch(sound)
            {
                case MusicSituation.Menu:
                    filename = m_menuMusicFilename;
                    break;
                case MusicSituation.Area:
                    filename = m_areaMusicFilename;
                    break;
                case MusicSituation.Combat:
                    filename = m_combatMusicFilename;
                    break;
            }

            // If the audiosource doesn't already have this clip
            if(m_musicSource != null && (m_musicSource.clip == null || m_musicSource.clip.name != filename))
            {
                AudioClip newClip = (AudioClip) Resources.Load("audio/new_music/" + filename);
                m_musicSource.clip = newClip;
                m_musicSource.loop = looping;
                m_musicSource.volume = m_volume;
            }
        
            StartMusic();
        }
        else
        {
            StopMusic();
        }
    }

    public void UnloadMusic()
    {
        if (m_musicSource != null && m_musicSource.clip != null)
        {
            // Releases the clip's memory through Resources.UnloadAsset; StopMusic calls this after
            // every stop.
            Resources.UnloadAsset(m_musicSource.clip);
        }
    }

    public void StartMusic()
    {
        if (m_musicSource != null && m_musicSource.clip != null)
        {
            m_musicSource.Play();
        }
    }

    public void StopMusic()
    {
        if (m_musicSource != null && m_musicSource.clip != null)
        {
            m_musicSource.Stop();
        }

        UnloadMusic();
    }

}
