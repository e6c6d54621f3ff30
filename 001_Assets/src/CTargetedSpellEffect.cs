/*
 * Shows a spell effect attached to a target character: an optional animated model and a particle
 * emitter that follow the target's bones. The constructor turns the component's start delay into
 * an absolute start time and hides the model. Once that time arrives, update and updatePos create
 * the emitter and start the model animation, then move both to the target on each call. A dead
 * target stops the emitter's particle system, and the keep-or-remove result is left to the base
 * class update.
 */
using System;
using UnityEngine;

using Assets.Engine.Enums;

internal class CTargetedSpellEffect : CBasicSpellEffect
{
    private Color m_col1;
    private CCharacter m_activeTarget;
    /// <summary>
    /// Source of the attach bones, start delay, scale and particle effect, read again on every
    /// update.
    /// </summary>
    private CSkillEffectComponent m_component;
    /// <summary>
    /// Guards the model animation so it is rewound and played only once.
    /// </summary>
    private bool m_animationStarted = false;

    private GameObject m_spellObject;
    private GameObject m_spellObjectRoot;

    internal CTargetedSpellEffect(CGame game, CSkillEffectComponent component, Color skillColour, ATTACK_TYPE actionType, int actionID, CCharacter caster, CCharacter target, CCharacter activeTarget)
    {
        m_game = game;
        m_EffectType = SpellEffectType.EFFECT_TYPE_TARGETED;

        if (component.m_3ds_uses_skill_colour) {
            m_col1 = skillColour;
        } else {
            m_col1 = Color.white;
        }
 
        m_activeTarget = activeTarget;

        m_component = component;

        // Absolute start time: controller time now plus the component's delay, e.g. now 50 and a
        // delay of 0.5 give 50.5.
        m_startTime = m_game.m_controller.SystemcurrentTimeSeconds() + component.m_startTime;

        m_particleEmitter = null;

        // Runs before the model exists, so this first call only sets the position, and only if the
        // start time has already come.
        updatePos();

        m_duration = component.m_duration;

        if (component.m_3dsFile != null) {
            m_spellObject = (GameObject)UnityEngine.Object.Instantiate(component.m_3dsFile);
            m_spellObjectRoot = new GameObject(component.m_3dsFile.name + " root");
            m_spellObject.transform.parent = m_spellObjectRoot.transform;
            // Autoplay is turned off and the model is hidden, so the animation can start from the
            // beginning once the start time is reached.
            m_spellObject.GetComponent<Animation>().playAutomatically = false;
            m_spellObject.GetComponent<Animation>().Stop();
            m_spellObject.SetActive(false);
        } else {
            m_spellObject = null;
        }
        // With no delay, the emitter and the animation start now rather than on the first update.
        if(component.m_startTime == 0 && component.m_particleEffect != null) {
            m_particleEmitter = game.m_controller.m_Emitters.Append(null, m_component.m_particleEffect, 
                                    m_game.m_controller.SystemcurrentTimeSeconds(), 
                                    m_currentPos.x, m_currentPos.y, m_currentPos.z, 
                                    component.m_scale, 5, 30, m_component.m_orientateToBones);
            m_particleEmitter.setTintColor(m_col1);

            if (m_spellObject != null) {
                if (!m_animationStarted) {
                    m_spellObject.SetActive(true);
                    m_spellObject.GetComponent<Animation>().Rewind();
                    m_spellObject.GetComponent<Animation>().Play();
                    m_animationStarted = true;
                }
                m_spellObjectRoot.transform.localPosition = m_currentPos;
            }
        }
        SetActionVariables(actionType, actionID, caster, target);
    }
    
    public override bool update()
    {
        //this allows for a mixture of start times
        double newTime = m_game.m_controller.SystemcurrentTimeSeconds();
        // The emitter is created once, on the first call at or after the start time; the null
        // check stops it from being appended again.
        if (newTime >= m_startTime) {
            if (m_component.m_particleEffect != null && m_particleEmitter == null) {
                m_particleEmitter = m_game.m_controller.m_Emitters.Append(null, m_component.m_particleEffect, m_game.m_controller.SystemcurrentTimeSeconds(), 
                                        m_currentPos.x, m_currentPos.y, m_currentPos.z, m_component.m_scale, 5, 30, m_component.m_orientateToBones);
                m_particleEmitter.setTintColor(m_col1);                
            }
        }
        updatePos();
        
        if (m_particleEmitter != null) {
            m_particleEmitter.m_pos = m_currentPos;
        }

        if (m_activeTarget != null)
        {
            // When the target is dead, the emitter's particle system is stopped; the return value
            // still comes from the base update.
            if (m_activeTarget.GetBehaviourState() == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD)
            {
                if (m_particleEmitter != null)
                {
                    m_particleEmitter.EmitterObject.particleSystem.Stop();
                }
            }
        }

        return base.update();
    }
    
    /// <summary>
    /// Clearing the target leaves m_currentPos at its last value, so the effect stays where the
    /// target was.
    /// </summary>
    internal void removeReferences(CCharacter character) {
        if (m_activeTarget == character) m_activeTarget = null;
    }
    
    internal void Destroy() {
        if (m_spellObjectRoot != null) {
            UnityEngine.Object.Destroy(m_spellObjectRoot);
            m_spellObjectRoot = null;
            m_spellObject = null;
        }

        if(m_particleEmitter != null) {
            UnityEngine.Object.Destroy(m_particleEmitter.EmitterObject);
        }
    }
    /// <summary>
    /// Before the start time, it only moves an existing emitter to m_currentPos. Afterwards it
    /// reads the target's bones: the mid-body point with no bone, the ground bone position for the
    /// ground setting, otherwise bone 1 alone or averaged with the ground position or with bone 2.
    /// A missing model controller returns early, skipping the animation start and the emitter move
    /// for that call.
    /// </summary>
    private void updatePos() {

        double newTime = m_game.m_controller.SystemcurrentTimeSeconds();
        if (newTime >= m_startTime) {
            if (m_activeTarget != null) {
                CMD5_ModelController curMontroller = m_activeTarget.GetModelController();

                if (curMontroller == null) {
                    return;
                }
                if (m_component.m_attachBone1 == BONE_POSITION.BONE_POSITION_NONE)
                {
                    m_currentPos = m_activeTarget.GetPos() + new Vector3(0, m_activeTarget.CharacterData.GetAppearance().GetScale()
                                * m_activeTarget.CharacterData.m_baseHeight / 2, 0);
                }
                else if (m_component.m_attachBone1 == BONE_POSITION.BONE_POSITION_GROUND)
                {

                    m_currentPos = curMontroller.getKeyBonePos(m_component.m_attachBone1, m_component.m_attachBone1Offset);
                }
                else
                {
                    Vector3 keyBonePos = curMontroller.getKeyBonePos(m_component.m_attachBone1, m_component.m_attachBone1Offset);

                    // With bone orientation on, the emitter turns with bone 1, combining the bone
                    // rotation with the emitter's own stored orientation, and copies the model's y
                    // angle.
                    if (m_component.m_orientateToBones && m_particleEmitter != null && m_particleEmitter.EmitterObject != null)
                    {
                        m_particleEmitter.EmitterObject.transform.rotation = curMontroller.getKeyBoneOrientation(m_component.m_attachBone1) * m_particleEmitter.m_orientation;
                        m_particleEmitter.m_yangle = m_activeTarget.GetModelController().m_yAngle;
                    }


                    if (m_component.m_attachBone2 == BONE_POSITION.BONE_POSITION_NONE)
                    {
                        m_currentPos = keyBonePos;
                    }
                    else if (m_component.m_attachBone2 == BONE_POSITION.BONE_POSITION_GROUND)
                    {
                        m_currentPos = (keyBonePos + m_activeTarget.GetPos()) / 2;
                    }
                    else
                    {
                        m_currentPos = (keyBonePos + curMontroller.getKeyBonePos(m_component.m_attachBone2, m_component.m_attachBone2Offset)) / 2;
                    }
                }
            }
            if (m_spellObject != null) {

                // The first call after the start time shows the model and plays its animation from
                // the beginning.
                if (!m_animationStarted) {
                    m_spellObject.SetActive(true);
                    m_spellObject.GetComponent<Animation>().Rewind();
                    m_spellObject.GetComponent<Animation>().Play();
                    m_animationStarted = true;
                }

                if (m_spellObjectRoot != null) {
                    m_spellObjectRoot.transform.localPosition = m_currentPos;
                } else {
                    CUtilities.logDebug("CTargetedSpellEffect::updatePos m_spellObjectRoot = null");
                }
            }
        }

        if (m_particleEmitter != null && m_particleEmitter.EmitterObject != null) {
            m_particleEmitter.EmitterObject.transform.position = m_currentPos;
        }
    }
}
