/*
 * Turns a spot's AudioSource on and off to follow the MeshRenderer on the same object, but only
 * while the game's sound setting is on. Start finds the source and the controller; Update rereads
 * the setting when it changes and mirrors the renderer's enabled state onto the source.
 */
using UnityEngine;
public class spotAudioController : MonoBehaviour {
	private string audioFilename;
	private AudioSource m_thisSource;
	private MeshRenderer m_childMeshRenderer;
	private CController m_theController;
	private bool m_shouldPlaySound;
	// Use this for initialization
	void Start () {
		if (gameObject.GetComponent<AudioSource>() != null)
		{
			m_thisSource = gameObject.GetComponent<AudioSource>();
		}
		else
		{
			//valid for AOE spells
			m_thisSource = gameObject.GetComponentInChildren<AudioSource>();
		}
		audioFilename = m_thisSource.clip.name;
		m_childMeshRenderer = gameObject.GetComponent<MeshRenderer>();
		// Any failure while finding the controller or its settings, such as no object of that name
		// existing, leaves sound off.
		try {
			m_theController = GameObject.Find("ControllerObject").GetComponent<CController>();
			m_shouldPlaySound = m_theController.GetSettings().GetSoundOn();
		} catch {
			m_shouldPlaySound = false;
		}
	}
	
	// Update is called once per frame
	void Update () {
	
		if (m_theController != null && m_theController.m_settings != null && m_theController.m_settings.m_bSoundChanged)
		{
			m_shouldPlaySound = m_theController.GetSettings().GetSoundOn();
		}
		if (m_shouldPlaySound)
		{
			// Acts only when the two states differ, so loading or unloading the clip happens once
			// per toggle.
			if (m_thisSource.enabled != m_childMeshRenderer.enabled)
			{
				m_thisSource.enabled = m_childMeshRenderer.enabled;
				if (m_thisSource.enabled)
				{
					Resources.Load("audio/new/" + audioFilename);
				}
				else
				{
					if (m_thisSource.clip != null)
					{
						Resources.UnloadAsset(m_thisSource.clip);
					}
				}
			}
		}
		else
		{
			if (m_thisSource.enabled)
			{
				m_thisSource.enabled = false;
			}
		}
	
	}
}
