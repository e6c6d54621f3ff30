/*
 * Drives one character's MD5 model by picking animation clips and fallback clips by animation ID
 * and set, hiding and showing the hand parts in slots 0 and 5 as animations change, timing how
 * long the model stands idle, and placing the model and reading key bone positions. Construction
 * runs init, which first builds the key bone list from the rig and then creates particle emitters
 * for the model's particle templates, so bone lookups and attachments depend on that step. Callers
 * switch animations through setAnimation or setAttackAnimation and call update each frame to move
 * the model and advance the idle counter.
 */
using System;

using UnityEngine;

using System.Collections.Generic;




/// <summary>
/// Links a rig key bone ID and name to the bone's Transform found in the model, so positions and
/// rotations can be read straight from it.
/// </summary>
class CKeyBoneInfo {

	internal int m_bone_id;

	internal string m_bone_name;

	internal Transform m_keyBoneTransform;

	private Quaternion m_orient;



	internal CKeyBoneInfo(int bone_id, string bone_name, Transform boneTransform) {

		m_bone_id = bone_id;

		m_bone_name = bone_name;

		m_keyBoneTransform = boneTransform;

		// Quaternion's indexer maps 0 to 3 onto x, y, z and w, so this sets all four components to
		// zero.
		for (int i = 0; i < 4; i++) {

			m_orient[i]=0.0f;

		}

	}

}







/// <summary>
/// One particle template's emitter on this model; dummy1 and dummy2 are empty GameObjects parented
/// to key bones when the template is not orientated to bones.
/// </summary>
class CParticleAttachment {

	internal CEmitter m_Emitter;

	internal CModelIDParticleComponent m_ParticleTemplate;

	internal GameObject dummy1;

	internal GameObject dummy2;

}



public class CMD5_ModelController : C3DEntity {

	private CCharacter m_character;							// Cross referenced to parent character if available.

	/// <summary>
	/// When true, the offhand in slot 5 is kept hidden except during the animations
	/// HideOffhandIfRequired lets through.
	/// </summary>
	private bool m_hideOffhandOutOfCombat;

	/// <summary>
	/// This flag and the next record the hidden state this class last applied to slots 5 and 0, so
	/// unhide calls run only when needed and SetHidden can pass them on.
	/// </summary>
	private bool m_offhandHidden;

	private bool m_mainHandHidden;

	private CController m_Controller;

	private List<CKeyBoneInfo>  m_keyBones = new List<CKeyBoneInfo>();



	internal Vector3 m_pos;

	internal Vector3 m_destinationpos;

	private float m_pace;

	internal float m_yAngle;

	internal float m_scale;

	private float m_baseHeight;

	internal bool m_loopAnimation;

	internal bool m_alwaysDraw;

	public bool m_frozen;

	internal bool m_playingDead;

	/// <summary>
	/// -1 means no stand is being timed; setAnimation stores the controller's current time here
	/// when a stand run begins.
	/// </summary>
	private double m_idleStandStart = -1;



	private BASIC_ANIMATIONS m_animationNo;



	private int m_lastAnimationSet;



	internal CAnim_Info m_animInfo;

	internal CMD5_Model m_currentModel;

	internal bool m_bInStandAnimation;

	/// <summary>
	/// Grows in update while m_bInStandAnimation is true and is cleared to 0 when a non-stand
	/// animation is set.
	/// </summary>
	private float m_idleStandCounter;



	internal CMD5_ModelController(CController controller, CMD5_Model currentModel, float scale) {

		m_Controller = controller;

		m_currentModel = currentModel;

		m_animationNo = BASIC_ANIMATIONS.BASIC_ANIMATIONS_STAND;

		m_yAngle = 0.0f;

		m_pos = new Vector3(0.0f, 0.0f, 0.0f);

		m_lastAnimationSet = 0;

		m_selected = false;

		m_alwaysDraw = false;

		// m_scale is assigned before init so emitters created in loadParticleAttachments are
		// scaled by the template scale times this value.
		m_scale = scale;

		m_baseHeight = 1.8f;  // Set default to 6 foot in units of metres. Is adjusted based on char size using scale variable above.

		m_hideOffhandOutOfCombat = false;

		m_offhandHidden = false;

		m_mainHandHidden = false;

		// Goes through the TintColour setter, which forwards to the model only when it is not
		// null.
		TintColour = Color.white;

		m_frozen = false;

		m_playingDead = false;

		// init runs loadParticleAttachments, which reads m_currentModel's rig and particle
		// templates.
		init();

		if (m_currentModel != null) {

			m_currentModel.setScale(scale);

		}

	}



	/// <summary>
	/// setAnimation reads this to choose the attack-mode stand as the fallback clip while the
	/// character is in combat.
	/// </summary>
	internal CCharacter Character {

		get {

			return m_character;

		}

		set {

			m_character = value;

		}

	}



	/// <summary>
	/// Slot 5 is the part slot every offhand method here uses; the stored flag lets the next
	/// animation switch restore it.
	/// </summary>
	internal void HideOffhandForDurationOfCurrentAnimation(bool hidden)

	{

		setHiddenPartsOfType(5, hidden);

		m_offhandHidden = hidden;

	}



	/// <summary>
	/// Slot 0 is the main hand; UnhideMainHandIfRequired shows it again on the next animation
	/// switch.
	/// </summary>
	internal void HideMainhandForDurationOfCurrentAnimation(bool hidden)

	{

		setHiddenPartsOfType(0, hidden);

		m_mainHandHidden = hidden;

	}



	/// <summary>
	/// Particles attached to the slot are hidden before the model's mesh parts of that slot.
	/// </summary>
	internal void setHiddenPartsOfType(int slot, bool hidden) {

		SetHiddenParticlesAttachedToSlot(slot, hidden);

		m_currentModel.SetHiddenOnPartsOfType(hidden, slot);

	}



	private void SetHiddenParticlesAttachedToSlot(int slot, bool hidden) {

		m_currentModel.SetHiddenParticlesAttachedToSlot(slot, hidden);

	}



	/// <summary>
	/// Three cases apply. If hiding out of combat is off, a previously hidden offhand is shown
	/// again. If it is on, ATTACK1 or EMOTE_WEAPON shows the offhand, but only when no CGame exists
	/// or its active screen is Game, and any other animation hides it. Example: flag on, offhand
	/// hidden, new animation ATTACK1 on the Game screen, so slot 5 is shown and m_offhandHidden
	/// becomes false.
	/// </summary>
	private void HideOffhandIfRequired(BASIC_ANIMATIONS newAnimation)

	{

		if (m_currentModel == null)

			return;



		// Only check for unhiding a previously hidden offhand if it's no longer required to be hidden in the first place

		if (m_offhandHidden && !m_hideOffhandOutOfCombat)

		{

			setHiddenPartsOfType(5, false);

			m_offhandHidden = false;

		}

		else if (m_hideOffhandOutOfCombat)

		{

			// Should we hide or unhide the offhand?

			bool shouldUnhideOffhand = (newAnimation == BASIC_ANIMATIONS.BASIC_ANIMATIONS_ATTACK1 ||

				newAnimation == BASIC_ANIMATIONS.BASIC_ANIMATIONS_EMOTE_WEAPON);



			// Don't want to unhide everyone's offhand when we're on a the select character screen, only on the ingame UI

			if (shouldUnhideOffhand && 

				m_offhandHidden && 

				(CGame.Instance == null || 

				 (CGame.Instance != null && CGame.Instance.m_activeScreen == CGame.GameScreen.Game))) 

			{

				setHiddenPartsOfType(5, false);

				m_offhandHidden = false;

			}

			else if (!shouldUnhideOffhand && !m_offhandHidden)

			{

				setHiddenPartsOfType(5, true);

				m_offhandHidden = true;

			}

		}

	}



	/// <summary>
	/// Passes the requested state to the model together with the two tracked hand flags.
	/// </summary>
	internal void SetHidden(bool makeHidden)

	{

		m_currentModel.SetHiddenOnAllParts(makeHidden, m_mainHandHidden, m_offhandHidden);

	}



	/// <summary>
	/// Returns early when the main hand is not hidden, so repeated animation switches do not touch
	/// the model.
	/// </summary>
	private void UnhideMainHandIfRequired()

	{

		if (m_currentModel == null || !m_mainHandHidden)

			return;



		m_mainHandHidden = false;

		setHiddenPartsOfType(0, false);

	}



	/// <summary>

	/// Frozen status of this model.

	/// </summary>

	public bool Frozen {

		set { 
			
			// Acts only on a change. Freezing sets every animation state's speed to 0, and
			// unfreezing sets them all to 1, which replaces any speed set through
			// SetAnimationSpeed. m_frozen updates even when there is no model.
			if (m_frozen != value) 
			{

				if (m_currentModel != null) 
				{
					if (value)
					{
						SetAllAnimationSpeed(0.0f);
					}
					else
					{
						SetAllAnimationSpeed(1.0f);
					}
				}

				m_frozen = value; 
			}
		}
	}



	internal void SetAllAnimationSpeed(float speed) {



		// Enumerating a Unity Animation component yields one AnimationState per clip.
		foreach (AnimationState state in m_currentModel.m_primaryObject.animation) {

			state.speed = speed;

		}

	}



	internal void SetAnimationSpeed(string animationName, float speed) {



		m_currentModel.m_primaryObject.animation [animationName].speed = speed;



	}



	internal Color TintColour {

		set {

			if (m_currentModel != null) {

				m_currentModel.TintColour = value;

			}

		}

	}



	internal float IdleStandCounter {

		get {

			return m_idleStandCounter;

		}

		set{

			m_idleStandCounter = value;

		}



	}



	private void init() {

		m_animInfo = new CAnim_Info();

		loadParticleAttachments();

	}



	/// <summary>
	/// Returns false when there is no model; AttackIsAvailable asks the model by subtype instead of
	/// by exact animation.
	/// </summary>
	internal bool getAnimationIsAvailable(BASIC_ANIMATIONS animation, int animationSetID) {

		bool animAvailable = false;

		if (m_currentModel != null) {

			animAvailable = m_currentModel.GetAnimAvailable(animation, animationSetID);

		}

		return animAvailable;

	}



	internal bool AttackIsAvailable(int animationSetID) {

		bool animAvailable = false;

		if (m_currentModel != null) {

			animAvailable = m_currentModel.GetAnimAvailableForSubtype(BASIC_ANIMATIONS.BASIC_ANIMATIONS_ATTACK1, animationSetID);

		}

		return animAvailable;

	}



	internal void setAnimation(BASIC_ANIMATIONS animation, int animationSetID) {

		// Nothing changes, including the stored animation IDs, when the model has no mesh.
		if (!m_currentModel.m_bMeshExists) return;

		int HW_modelOutput = (int)animation;



		int animToUse = animationSetID;



		// In low memory mode we do not bother having a separate standing idle - just a bouncing one.

		if (!m_Controller.m_settings.GetLowMemory()) {

			// Counts as standing for STAND, or for UI_SCREEN_IDLE when the model has no clip of
			// that subtype in this set. The start time is taken only at the first call of a stand
			// run, so repeated stand calls keep the original start.
			if (animation == BASIC_ANIMATIONS.BASIC_ANIMATIONS_STAND || (animation == BASIC_ANIMATIONS.BASIC_ANIMATIONS_UI_SCREEN_IDLE && !(m_currentModel.GetAnimAvailableForSubtype(animation, animToUse)))) {

				m_bInStandAnimation = true;

				if (m_idleStandStart == -1) {

					m_idleStandStart = m_Controller.SystemcurrentTimeSeconds();

				}

			}

			else {

				// Any other animation ends the stand run, setting the counter back to 0 and the
				// start back to -1.
				m_idleStandCounter = 0.0f;

				m_idleStandStart = -1;

				m_bInStandAnimation = false;

			}

		}



		// Yeh old dodgey hack for playing the anim on the other body part:

		// If the animation is different from the one that's set, or the animation is meant to loop, or the animation that's set has stopped looping (ie dead people)

		if (m_animInfo.m_animation != animation || (m_animInfo.m_anim != null && m_animInfo.m_anim.wrapMode != WrapMode.Loop) || m_animInfo.m_animationSet != animationSetID 

		|| m_currentModel.cur_animation == null)

		{

			// A clip is loaded only inside this branch; with the same animation and set and a
			// looping clip still on the model, the call only updates the stored IDs at the end.
			AnimationClip anim = m_currentModel.GetAnim(HW_modelOutput, animToUse);

			// Hand visibility for the new animation is settled first so the hide-weapon flag below
			// can override it for this animation.
			HideOffhandIfRequired(animation);

			UnhideMainHandIfRequired();



			// Reset clears the previous clip info; the new clip is stored at the end of this
			// branch and the IDs after it.
			m_animInfo.Reset();

			CAnimationObject AnimationObject = null;

			List<CAnimationObject> uiAnimList = m_Controller.m_resourceManager.m_AnimArray;



			string meshName = anim != null ? anim.name : null;

			// Finds the animation resource whose file name equals the clip name and reads its
			// hide-weapon setting; a null clip gives a null name, which matches only a resource
			// whose file name is null.
			for (int i = 0; i < uiAnimList.Count; i++) {

				if (meshName == uiAnimList [i].m_ResourceFilename) {

					AnimationObject = uiAnimList [i];

					break;

				}

			}

			bool shouldHideWeapons = false;

			if (AnimationObject != null) {

				shouldHideWeapons = AnimationObject.m_fileStorage.m_hideWeapon;

			}



			if (shouldHideWeapons) {

				HideOffhandForDurationOfCurrentAnimation(true);

				HideMainhandForDurationOfCurrentAnimation(true);

			}



			if (anim != null) 

			{

				// Set the 'aggressive' animation

				int fallbackState = 0;

				// The fallback is animation 0, or ATTACK_MODE_STAND while the character is in
				// combat, always taken from the same animation set.
				if (m_character != null && m_character.GetInCombat())

				{

					fallbackState = (int)BASIC_ANIMATIONS.BASIC_ANIMATIONS_ATTACK_MODE_STAND;

				}



				AnimationClip fallbackAnim = m_currentModel.GetAnim(fallbackState, animToUse); 

				if (fallbackAnim == null) {

					Debug.LogError("Couldn't find an fallback " + (BASIC_ANIMATIONS)fallbackState + " animation for " + m_Actor.getName() );

				}



				// The fallback is passed only when it exists, differs by name from the main clip
				// and the animation is not DEATH_1 or DEATH_2; otherwise the clip is played alone.
				if (fallbackAnim != null && anim.name != fallbackAnim.name 

				    && animation != BASIC_ANIMATIONS.BASIC_ANIMATIONS_DEATH_1 

				    && animation != BASIC_ANIMATIONS.BASIC_ANIMATIONS_DEATH_2)

				{

					m_currentModel.setAnimation(anim, fallbackAnim);

				}

				else 

				{

					m_currentModel.setAnimation(anim);

				}

			} 

			else if (m_Actor != null)

			{ // m_Actor == null when building paper doll.

				CUtilities.logDebug("Couldn't find the set animation for " + m_Actor.getName());

			}



			m_animInfo.m_anim = anim;



		}



		// These are recorded on every call that passes the mesh check, even when no new clip was
		// set.
		m_animationNo = animation;

		m_lastAnimationSet = animationSetID;

		m_animInfo.m_animation = animation;

		m_animInfo.m_animationSet = animationSetID;

	}



	/// <summary>
	/// Plays the first-attack or regular attack clip from the rig, with clip 3 of the same set as
	/// the follow-up. Unlike setAnimation it always replays and leaves the idle-stand tracking as
	/// it was.
	/// </summary>
	internal void setAttackAnimation(int animationSetID, bool first) {

		m_animationNo = BASIC_ANIMATIONS.BASIC_ANIMATIONS_ATTACK1;

		HideOffhandIfRequired(BASIC_ANIMATIONS.BASIC_ANIMATIONS_ATTACK1);

		UnhideMainHandIfRequired();

		AnimationClip anim;

		if (first) {

			anim = m_currentModel.GetRig().GetAttackFirstAnimation(animationSetID);

		} else

			anim = m_currentModel.GetRig().GetAttackAnimation(animationSetID);



		m_animInfo.m_anim = anim;

		m_animInfo.m_animation = BASIC_ANIMATIONS.BASIC_ANIMATIONS_ATTACK1;

		m_animInfo.m_animationSet = animationSetID;



		if (anim != null) {

			AnimationClip idleAnim = m_currentModel.GetAnim (3, animationSetID);

			// The follow-up is left out when it has the same name as the attack clip.
			if (anim.name != idleAnim.name) {

				m_currentModel.setAnimation (anim, idleAnim);

			} else {

				m_currentModel.setAnimation (anim);

			}

		}

	}



	internal void setLayer(int layer) {

		m_currentModel.setLayer(layer);

	}



	public BASIC_ANIMATIONS GetAnimation() {

		return m_animationNo;

	}



	// Sets position and updates y angle on model - used for combat etc.

	public Vector3 translate(Vector3 pos, float yAngle) {



		// m_pos takes the position the model returns, and callers receive that same value.
		m_pos = m_currentModel.translate(pos);

		// The model is rotated only when the angle moves by more than 0.1: with 90 stored, 90.05
		// leaves it as it is, while 90.2 rotates the model and stores 90.2.
		if (System.Math.Abs(yAngle - m_yAngle) > 0.1f) {

			m_yAngle = yAngle;

			m_currentModel.setYAngle(yAngle);

		}

		// The label angle is refreshed on every call, even when the model was not rotated.
		m_currentModel.setFloatyLabelAngle (CGame.Instance);

		return m_pos;

	}



	// Sets position, but not y angle - used for movement so's we dunnit have to move/rotate all at the same time.

	public Vector3 setPos(Vector3 pos, float yAngle) {

		// Uses the model's setPosition rather than translate; rotation goes through setAngle with
		// the same 0.1 threshold.
		m_pos = m_currentModel.setPosition(pos);

		setAngle (yAngle);

		return m_pos;

	}



	public void setAngle(float angle) {

		if (System.Math.Abs(angle - m_yAngle) > 0.1f) {

			m_yAngle = angle;

			m_currentModel.setYAngle(angle);

		}

		m_currentModel.setFloatyLabelAngle (CGame.Instance);

	}



	internal void EnableFloatyLabel(bool enable){

		m_currentModel.FloatyLabelActive = enable;

	}



	internal void UpdateFloatyLabelAngle(){

		m_currentModel.setFloatyLabelAngle (CGame.Instance);

	}



	public void resetAngle() {

		// Reapplies the stored angle to the model without changing it.
		m_currentModel.setYAngle(m_yAngle);

	}



	internal void update() {

		// Moves the model to m_pos at m_scale on every call.
		m_currentModel.update(m_pos, m_scale);



		if (m_bInStandAnimation) {

			// Adds the whole time elapsed since the stand began on every call, so the counter sums
			// those values: a start at 10 s and calls at 11 s and 12 s give 1 + 2 = 3.
			m_idleStandCounter += (float) (m_Controller.SystemcurrentTimeSeconds() - m_idleStandStart);

		}

	}



	/// <summary>
	/// NONE returns one unit above m_pos plus offset, and GROUND returns m_pos plus offset.
	/// Otherwise the first key bone with a matching ID and a live Transform gives its world
	/// position plus offset. If no bone qualifies, the result is m_pos plus (0,1,0), with offset
	/// ignored.
	/// </summary>
	internal Vector3 getKeyBonePos(BONE_POSITION bone_id, Vector3 offset) {

		if (bone_id == BONE_POSITION.BONE_POSITION_NONE) {

			return m_pos + offset + Vector3.up;

		}



		if (bone_id == BONE_POSITION.BONE_POSITION_GROUND) {

			return m_pos + offset;

		}



		for (int j = 0; j < m_keyBones.Count; j++) {

			if (m_keyBones[j].m_bone_id == (int)bone_id) {

				if (m_keyBones[j].m_keyBoneTransform != null) {

					Vector3 result = (m_keyBones[j].m_keyBoneTransform.position + offset);



					return result;

				}



			}



		}

		return m_pos + new Vector3 (0,1,0);



	}



	internal void loadParticleAttachments() {



		// The model's existing attachments are cleared first; m_keyBones itself is only appended
		// to here.
		clearParticleAttachments();

		if (m_currentModel != null && m_currentModel.GetRig () != null) {

			CRigFileIDStorage rigInfo = m_currentModel.GetRig().m_baseRigInfo;

			if (rigInfo != null) {

				// Only rig key bones that SearchForBone finds in the model enter m_keyBones, so
				// later lookups skip missing bones.
				for (int i = 0; i < rigInfo.m_keyBones.Count; i++) {

					Transform boneTransform = m_currentModel.SearchForBone(rigInfo.m_keyBones [i].m_bone_name);

					if (boneTransform != null) {

						CKeyBoneInfo b = new CKeyBoneInfo (rigInfo.m_keyBones [i].m_bone_id, rigInfo.m_keyBones [i].m_bone_name, boneTransform);

						m_keyBones.Add (b);

					}

				}

			}

		}

		// Each template gets an emitter from the controller, started at the current time with the
		// template scale times m_scale; only attachments whose emitter is not null are handed to
		// the model.
		for (int i = 0; i < m_currentModel.m_particleTemplates.Count; i++) {

			CModelIDParticleComponent template = m_currentModel.m_particleTemplates[i];

			CEmitter em = null;

			CParticleAttachment pa = new CParticleAttachment();

			if (template.m_orientateToBones) {

				//	find bone	

				GameObject attachedObj = null;

				// Orientated templates attach the emitter to the GameObject of the first key bone
				// matching attachBone1, or to the root object when no bone matches or the lookup
				// throws.
				for (int j = 0; j < m_keyBones.Count; j++) {

					if (m_keyBones[j].m_bone_id == (int)(template.m_attachBone1)) {

						try {



							Transform keyBoneTransform = m_currentModel.SearchForBone(m_keyBones[j].m_bone_name);



							// A null result from SearchForBone makes this line throw, and the
							// catch logs it.
							attachedObj = keyBoneTransform.gameObject;

						} catch(Exception e) {

							CUtilities.logDebug("failed to find " + m_keyBones[j].m_bone_name + " in " + m_currentModel.m_rootObject.name + "\n" + e.Message + "\n" + e.StackTrace);

						}

						break;

					}



				}

				if (attachedObj == null) {

					attachedObj = m_currentModel.m_rootObject;



				}

				em = m_Controller.m_Emitters.Append(attachedObj, template, m_Controller.SystemcurrentTimeSeconds(), template.m_scale * m_scale, 5); 

			}

			else {

				// Every key bone is checked, so when both bones are listed each gets a dummy.
				for (int j = 0; j < m_keyBones.Count; j++) {

					if (m_keyBones[j].m_bone_id == (int)(template.m_attachBone1)) {

						try {

							Transform keyBoneTransform = m_currentModel.SearchForBone(m_keyBones[j].m_bone_name);

							pa.dummy1 = new GameObject("dummy1");

							pa.dummy1.transform.parent = keyBoneTransform;

							pa.dummy1.transform.localPosition = template.m_attachBone1Offset;

						} catch(Exception e) {

							CUtilities.logDebug("failed to find " + m_keyBones[j].m_bone_name + " in " + m_currentModel.m_rootObject.name + "\n" + e.Message + "\n" + e.StackTrace);

						}



						// continue skips the attachBone2 test, so one key bone can supply only
						// dummy1.
						continue;



					}

					if (m_keyBones[j].m_bone_id == (int)(template.m_attachBone2)) {

						try {

							Transform keyBoneTransform = m_currentModel.SearchForBone(m_keyBones [j].m_bone_name);

							pa.dummy2 = new GameObject ("dummy2");

							pa.dummy2.transform.parent = keyBoneTransform;

							pa.dummy2.transform.localPosition = template.m_attachBone2Offset;

						} catch(Exception e) {

							CUtilities.logDebug("failed to find " + m_keyBones[j].m_bone_name + " in " + m_currentModel.m_rootObject.name + "\n" + e.Message + "\n" + e.StackTrace);

						}



						continue;



					}



				}

				// Non-orientated emitters sit on the root object, and the dummies carry the bone
				// offsets.
				em = m_Controller.m_Emitters.Append(m_currentModel.m_rootObject, template, m_Controller.SystemcurrentTimeSeconds(), template.m_scale * m_scale, 5); 

			}



			pa.m_Emitter = em;

			if (em != null) {



				pa.m_ParticleTemplate = template;

				pa.m_Emitter.m_orientated = template.m_orientateToBones;

				m_currentModel.addParticle(pa);

			}



		}



	}



	private void clearParticleAttachments()	{

		m_currentModel.clearParticleAttachments();

	}



	internal bool AnimationFinished() {

		// A looping animation never counts as finished; otherwise the model's completion check
		// decides, while isAnimationComplete below uses isPlaying instead.
		if (m_loopAnimation)

		{

			return false;

		}



		if (m_animInfo != null && m_currentModel.isAnimationComplete())

		{

			return true;

		}

		return false;

	}



	public void DestroyModel()

	{

		m_currentModel.DestroyGameObjects(true);

		// After this, members that use m_currentModel without a null check throw
		// NullReferenceException.
		m_currentModel = null;

	}



	internal float GetCurrentAnimationProgress()

	{

		return m_currentModel.GetCurrentAnimationProgress();

	}



	internal bool isAnimationComplete()

	{

		return !m_currentModel.isPlaying();

	}



	internal BASIC_ANIMATIONS GetCurrentAnimationID()

	{

		return m_animationNo;

	}



	internal void SetHeight(float newVal)

	{

		m_baseHeight = newVal;

	}



	private float GetHeight()

	{

		return m_baseHeight;

	}



	internal void SetHideOffhandOutOfCombat(bool newVal)

	{

		m_hideOffhandOutOfCombat = newVal;



		// Hide the offhand instantly if this value is set to true - don't hide it if it's false as it'll by 

		// unhidden on the next animation switch, and we don't want to pop off and on at a random time

		if (m_currentModel != null)

		{

			// Hides the offhand unless the current animation is ATTACK_MODE_STAND or ATTACK1. The
			// else branch also runs when the flag is turned off, so clearing it shows the offhand
			// at once.
			if (m_hideOffhandOutOfCombat && 

				m_animationNo != BASIC_ANIMATIONS.BASIC_ANIMATIONS_ATTACK_MODE_STAND &&

				m_animationNo != BASIC_ANIMATIONS.BASIC_ANIMATIONS_ATTACK1)

			{

				setHiddenPartsOfType(5, true);

				m_offhandHidden = true;

			}

			else

			{

				setHiddenPartsOfType(5, false);

				m_offhandHidden = false;

			}

		}

	}



	internal bool GetHideOffhandOutOfCombat()

	{

		return m_hideOffhandOutOfCombat;

	}



	internal bool GetOffhandHidden()

	{

		return m_offhandHidden;

	}



	internal void SetOffhandHidden(bool newVal)

	{

		// Sets the flag and applies it with no null check on the model.
		m_offhandHidden = newVal;

		setHiddenPartsOfType(5, m_offhandHidden);

	}



	/// <summary>
	/// Same lookup as getKeyBonePos but returns world rotation; NONE, GROUND and unmatched bones
	/// all give identity.
	/// </summary>
	internal Quaternion getKeyBoneOrientation(BONE_POSITION bone_id) {

		if (bone_id == BONE_POSITION.BONE_POSITION_NONE) {

			return Quaternion.identity;

		}



		if (bone_id == BONE_POSITION.BONE_POSITION_GROUND) {

			return Quaternion.identity;

		}



		for (int j = 0; j < m_keyBones.Count; j++) {

			if (m_keyBones[j].m_bone_id == (int)bone_id) {

				if (m_keyBones[j].m_keyBoneTransform != null) {

					Quaternion result = m_keyBones[j].m_keyBoneTransform.rotation;



					return result;

				}



			}



		}

		return Quaternion.identity;

	}

	internal void playAnimation(bool reset, bool looping) {



		// Only records the looping flag here and in m_animInfo; AnimationFinished reads
		// m_loopAnimation, and nothing here starts playback.
		m_animInfo.anim_looping = looping;

		m_loopAnimation = looping;



	}



	internal void resetAnimation(bool looping) {



		m_animInfo.Reset();

		// Rewind sets every animation state back to its start time.
		if (m_currentModel.m_primaryObject != null && m_currentModel.m_primaryObject.animation != null)

			m_currentModel.m_primaryObject.animation.Rewind ();



		// Clearing cur_animation makes the next setAnimation call take its reload branch, even for
		// the same animation and set.
		if (m_currentModel != null)

			m_currentModel.cur_animation = null;



		m_loopAnimation = looping;

	}

}
