/*
 * Moves a spell projectile from a caster toward a destination character, carrying an optional
 * instantiated model and a particle emitter with it. Either constructor builds the model under a
 * fresh root object, copies the bone attachment settings, calls setup to store colour, scale,
 * leave delay, target and speed, then places the projectile and appends an emitter. After that,
 * update is called repeatedly. Until the leave delay passes, the projectile stays pinned to the
 * caster's bones through updatePos. Afterwards it travels a speed-times-frame-time step toward the
 * target's moving mid-height point. update returns false once the target is reached or passed, or
 * when removeReferences has cleared a character, and Destroy releases the scene objects.
 */
using System;
using UnityEngine;
using Assets.Engine.Enums;

internal class CProjectileSpellEffect : CBasicSpellEffect
{

    /// <summary>
    /// Tint handed to the particle emitter; assigned in setup from the colour each constructor
    /// chooses.
    /// </summary>
    private Color m_col1;

    private Vector3 m_destinationPos;
    private Vector3 m_direction;
    /// <summary>
    /// Travel speed in world units per second of controller time; each update step moves speed
    /// times the seconds since the previous step.
    /// </summary>
    private float m_speed;
    private float m_scale;
    /// <summary>
    /// Seconds after the start time before the projectile leaves the caster; zero makes the
    /// constructor place and aim it immediately.
    /// </summary>
    private double m_leaveDelay;
    /// <summary>
    /// Set when the projectile is within 1 unit of its target while waiting, or within 0.1 units
    /// once flying.
    /// </summary>
    private bool m_tooClose;
    /// <summary>
    /// Elapsed time seen at the previous update, so subtracting it from the current elapsed time
    /// gives the frame step.
    /// </summary>
    private double m_lastElapsedTime;

    /// <summary>
    /// Factor applied to renderer widths when computing m_objectLength.
    /// </summary>
    private float m_pc_length;
    
    //used for attachment locations for the spell, rather than using the idea of the scale of the spell object. 
    private BONE_POSITION m_targetBone1;
    private Vector3 m_targetBone1Offset;
    private BONE_POSITION m_targetBone2;
    private Vector3 m_targetBone2Offeset;
    /// <summary>
    /// Largest renderer width times m_pc_length, e.g. widths 2 and 3 with a factor of 0.5 give 1.5;
    /// it stays 0 without renderers. updatePos pushes the model root forward by this amount along
    /// the travel direction.
    /// </summary>
    private float m_objectLength;

    // House the object, as well as the object itself. Inital rotation is saved from the root. 
    private GameObject m_spellObjectRoot;
    private GameObject m_spellObject;


    /// <summary>
    /// Target whose mid-height point is re-read on every update, so the projectile homes on a
    /// moving character; cleared by removeReferences.
    /// </summary>
    private CCharacter m_destinationCharacter;
    private CCharacter m_caster;

    private Texture2D m_projectileSplash;

    // - Used for particle collection interfaced things. So falling petals, floods of particles, etc. 
    public CProjectileSpellEffect(CGame game, Color skillColour, CSkillEffectComponent component,
         CCharacter destinationCharacter, ATTACK_TYPE actionType, int actionID, CCharacter caster, float speed)
    {
        // - The spellObjects
        m_pc_length = component.m_pc_length;
        // The model is reparented under a new root, so the root can be rotated and moved while the
        // model keeps its own local transform.
        if (component.m_3dsFile != null)
        {
            m_spellObject = (GameObject)UnityEngine.Object.Instantiate(component.m_3dsFile);
            if (m_spellObject != null)
            {
                Renderer[] sms = m_spellObject.GetComponentsInChildren<Renderer>();
                if(sms != null) {
                    for (int i=0; i<sms.Length; i++) {
                        // Keeps the largest scaled x extent found among all child renderers.
                        if(sms[i].bounds.size.x*m_pc_length > m_objectLength)
                            m_objectLength = sms[i].bounds.size.x*m_pc_length;
                    }
                }
            }
            m_spellObjectRoot = new GameObject(component.m_3dsFile.name + " root");
            m_spellObject.transform.parent = m_spellObjectRoot.transform;
        }
        m_pc_length = component.m_pc_length;

        // - Setup for bone placement based weirdness.
        m_caster = caster;
        m_targetBone1 = component.m_attachBone1;
        m_targetBone1Offset = component.m_attachBone1Offset;

        m_targetBone2 = component.m_attachBone2;
        m_targetBone2Offeset = component.m_attachBone2Offset;

        // White unless the component asks for the skill colour; this becomes m_col1 through setup.
        Color projectileColour = Color.white;

        if (component.m_3ds_uses_skill_colour) {
            projectileColour = skillColour;
        }


        Texture2D projectileSplash = null;
        // setup must run before the leave-delay check below, because it assigns m_leaveDelay and
        // m_destinationCharacter, which the check reads.
        setup(game, projectileColour, destinationCharacter, component.m_scale, 
              component.m_startTime, speed, projectileSplash);



        SetActionVariables(actionType, actionID, caster, destinationCharacter);
        this.m_particleEmitter = null;

        //if the projectile leaves straight away
        if (m_leaveDelay == 0) {
            // The start point is the caster's position raised by half of scale times base height,
            // roughly mid-body; e.g. scale 1.2 and base height 2 lift it by 1.2.
            m_currentPos = caster.GetPos() + new Vector3(0, caster.CharacterData.GetAppearance().GetScale()*caster.CharacterData.m_baseHeight/2, 0);

            m_destinationPos = m_destinationCharacter.GetPos() + new Vector3(0, m_destinationCharacter.CharacterData.GetAppearance().GetScale()
                        * m_destinationCharacter.CharacterData.m_baseHeight / 2, 0);

            Vector3 dirVector = m_destinationPos - m_currentPos;
            float distance = dirVector.magnitude;
            // Dividing by the distance gives a unit direction, which LookRotation uses to turn the
            // root toward the target.
            Vector3 squaredance = dirVector/distance;
            m_direction = squaredance;

            if (m_spellObjectRoot != null)
                m_spellObjectRoot.transform.rotation = Quaternion.LookRotation(m_direction);

            // Re-anchors the start point to the configured caster bones, replacing the mid-body
            // point computed above.
            updatePos();
        }
        
        if(component.m_particleEffect != null) {
            // The emitter starts at the projectile's current position and uses the component's
            // scale and bone-orientation flag.
            m_particleEmitter = game.m_controller.m_Emitters.Append(null, component.m_particleEffect, game.m_controller.SystemcurrentTimeSeconds(), 
                            m_currentPos.x, m_currentPos.y, m_currentPos.z, component.m_scale, 5, 30, component.m_orientateToBones);
            m_particleEmitter.setTintColor(m_col1);
        }

    }



    /// <summary>
    /// Follows the same construction sequence as the skill-component constructor, but takes its
    /// tint directly from the missile component, and its emitter is appended with bone orientation
    /// off.
    /// </summary>
    public CProjectileSpellEffect(CGame game, CMissileComponent missileComponent, CCharacter destinationCharacter,
            ATTACK_TYPE actionType, int actionID, CCharacter caster, float speed) 
    {

        // - The spellObjects
        m_pc_length = missileComponent.m_pc_length;
        if (missileComponent.m_3dsFile != null)
        {
            m_spellObject = (GameObject)UnityEngine.Object.Instantiate(missileComponent.m_3dsFile);
            if (m_spellObject != null)
            {
                Renderer[] sms = m_spellObject.GetComponentsInChildren<Renderer>();
                if(sms != null) {
                    for (int i=0; i<sms.Length; i++) {
                        if(sms[i].bounds.size.x*m_pc_length > m_objectLength)
                            m_objectLength = sms[i].bounds.size.x*m_pc_length;
                    }
                }
            }
            m_spellObjectRoot = new GameObject(missileComponent.m_3dsFile.name + " root");
            m_spellObject.transform.parent = m_spellObjectRoot.transform;
        }
        m_pc_length = missileComponent.m_pc_length;

        // - Setup for bone placement based weirdness.
        m_caster = caster;
        m_targetBone1 = missileComponent.m_attachBone1;
        m_targetBone1Offset = missileComponent.m_attachBone1Offset;

        m_targetBone2 = missileComponent.m_attachBone2;
        m_targetBone2Offeset = missileComponent.m_attachBone2Offset;


        Color projectileColour = Color.white;


        Texture2D projectileSplash = null;
        // The missile's own colour becomes m_col1.
        setup(game, missileComponent.m_colour, destinationCharacter, missileComponent.m_scale, 
              missileComponent.m_startTime, speed, projectileSplash);



        SetActionVariables(actionType, actionID, caster, destinationCharacter);
        this.m_particleEmitter = null;

        //if the projectile leaves straight away
        if (m_leaveDelay == 0) {
            m_currentPos = caster.GetPos() + new Vector3(0, caster.CharacterData.GetAppearance().GetScale()*caster.CharacterData.m_baseHeight/2, 0);

            m_destinationPos = m_destinationCharacter.GetPos() + new Vector3(0, m_destinationCharacter.CharacterData.GetAppearance().GetScale()
                        * m_destinationCharacter.CharacterData.m_baseHeight / 2, 0);

            Vector3 dirVector = m_destinationPos - m_currentPos;
            float distance = dirVector.magnitude;
            Vector3 squaredance = dirVector/distance;
            m_direction = squaredance;

            if (m_spellObjectRoot != null)
                m_spellObjectRoot.transform.rotation = Quaternion.LookRotation(m_direction);

            updatePos();
        }
        
        if(missileComponent.m_particleEffect != null) {
            m_particleEmitter = game.m_controller.m_Emitters.Append(null, missileComponent.m_particleEffect, game.m_controller.SystemcurrentTimeSeconds(), 
                            m_currentPos.x, m_currentPos.y, m_currentPos.z, missileComponent.m_scale, 5, 30, false);
            m_particleEmitter.setTintColor(m_col1);
        }

    }






    /// <summary>
    /// Stores the shared projectile state. When the destination or its model controller is missing,
    /// it returns right after storing the splash texture, before the start time, elapsed-time reset
    /// and speed are assigned. Otherwise it aims from the current position at the destination's
    /// mid-height point, taken from the model controller, and flags m_tooClose when that point is
    /// under 1 unit away.
    /// </summary>
    private void setup(CGame game, Color col1, CCharacter destinationCharacter, float scale, double leaveDelay, float speed, Texture2D projectileSplash)
    {
        m_game = game;
        m_EffectType = SpellEffectType.EFFECT_TYPE_PROJECTILE;
        m_col1 = col1;
        m_scale = scale;
        m_leaveDelay = leaveDelay;
        m_destinationCharacter = destinationCharacter;

        m_projectileSplash = projectileSplash;
        if (destinationCharacter == null)
            return;
        if (destinationCharacter.GetModelController() == null) {
            return;
        }
        
        m_destinationPos = destinationCharacter.GetModelController().m_pos + new Vector3(0, destinationCharacter.CharacterData.GetAppearance().GetScale()
            * destinationCharacter.CharacterData.m_baseHeight / 2, 0);
        Vector3 dirVector = m_destinationPos - m_currentPos;
        float distance = dirVector.magnitude;
        if (distance < 1) {
            m_tooClose = true;
        }
        else {
            m_tooClose = false;
        }
        m_direction = (m_destinationPos - m_currentPos).normalized;
        // The start time is taken now, so the leave delay and the travel steps in update are
        // measured from the moment setup runs.
        m_startTime = m_game.m_controller.SystemcurrentTimeSeconds();

        m_lastElapsedTime = 0;
        m_speed = speed;

    }








    /// <summary>
    /// Returns true while the projectile should keep running and false when it should be removed.
    /// Removal happens on a cleared target or caster, on an arrival within this frame's step, or
    /// after passing the target. The destination is recomputed on every call, so moving targets are
    /// followed.
    /// </summary>
    public override bool update()
    {
        if (m_destinationCharacter != null && m_caster != null) {
            double newTime = m_game.m_controller.SystemcurrentTimeSeconds();

            m_destinationPos = m_destinationCharacter.GetPos() + new Vector3(0, m_destinationCharacter.CharacterData.GetAppearance().GetScale()
                * m_destinationCharacter.CharacterData.m_baseHeight / 2, 0);
            Vector3 dirVec = m_destinationPos - m_currentPos;
            float dist = dirVec.magnitude;
            double elapsedTime = newTime - m_startTime;
            // Seconds since the previous update call; with speed 10 and a 0.05 s step, the
            // projectile covers 0.5 units.
            double diffTime = elapsedTime - m_lastElapsedTime;
            
            //this part of the function checks whether the object has reached its destination and removes it if it has
            if (dist < m_speed * diffTime) {
                return false;
            }
            
            Vector3 squaredance = dirVec / dist;
            
            // Recorded before the leave-delay branch, so frames spent waiting are not counted as
            // travel time once the projectile leaves.
            m_lastElapsedTime = elapsedTime;
            //if this projectile is for a projectile that leaves later
            if (elapsedTime > m_leaveDelay) {
                // A negative dot product means the target now lies behind the last stored travel
                // direction, so the projectile has passed it and ends.
                if (Vector3.Dot(dirVec, m_direction) < 0)
                {
                    return false;
                }
                //move the pos 
                m_currentPos = m_currentPos+squaredance * m_speed * (float)diffTime;
                if (m_spellObjectRoot != null){
                    m_spellObjectRoot.transform.position = m_currentPos;
                }
                if (m_particleEmitter != null && m_particleEmitter.EmitterObject != null) {
                    m_particleEmitter.EmitterObject.transform.position = m_currentPos;
                }
                if (dist > 0.1f) {
                    m_tooClose = false;
                } else {
                    m_tooClose = true;
                }
            } else {
                // While waiting, the direction keeps tracking the target and the projectile stays
                // attached to the caster's bones.
                m_direction = squaredance;
                updatePos();
                if (dist > 1) {
                    m_tooClose = false;
                } else {
                    m_tooClose = true;
                }
            }
            // Keeps the emitter's stored position in step with the projectile.
            if(m_particleEmitter != null) m_particleEmitter.m_pos = m_currentPos;
        } else {
            return false;
        }
        return true;
    }
    
    /// <summary>
    /// Called when a character goes away; clearing either reference makes the next update return
    /// false.
    /// </summary>
    internal void removeReferences(CCharacter character) {
        if (m_destinationCharacter == character) m_destinationCharacter = null;
        if (m_caster == character) m_caster = null;
    }



    /// <summary>
    /// Places m_currentPos on the caster. With no bone it uses the mid-body point, and with the
    /// ground setting the caster's position. Otherwise it uses bone 1 with its offset, alone or
    /// averaged with the ground position or with bone 2. Only the bone branch moves the model root,
    /// placing it m_objectLength ahead along m_direction; the root has no parent, so its local
    /// position is a world position.
    /// </summary>
    private void updatePos()
    {
            if(m_targetBone1 == BONE_POSITION.BONE_POSITION_NONE){
                m_currentPos = m_caster.GetPos() + new Vector3(0, m_caster.CharacterData.GetAppearance().GetScale()*m_caster.CharacterData.m_baseHeight/2, 0);
            } else if(m_targetBone1 == BONE_POSITION.BONE_POSITION_GROUND) {
                m_currentPos = m_caster.GetPos();
            } else {
                if (m_caster == null) {
                    return;
                }
                if (m_caster.GetModelController() == null) {
                    return;
                }
                Vector3 calcVector = m_caster.GetModelController().getKeyBonePos(m_targetBone1, m_targetBone1Offset);
                if(m_targetBone2 == BONE_POSITION.BONE_POSITION_NONE){
                    m_currentPos = calcVector;
                } else if(m_targetBone2 == BONE_POSITION.BONE_POSITION_GROUND) {
                    // Midpoint of the bone and the caster's feet; e.g. a bone at height 2 over
                    // feet at height 0 gives height 1.
                    m_currentPos = (calcVector + m_caster.GetPos()) / 2;
                } else {
                    m_currentPos = (calcVector + m_caster.GetModelController().getKeyBonePos(m_targetBone2, m_targetBone2Offeset)) / 2;
                }

                if (m_spellObjectRoot != null)
                    m_spellObjectRoot.transform.localPosition = m_currentPos + m_direction * m_objectLength;
            }
    }

    /// <summary>
    /// Destroying the root also removes the instantiated model, which is its child; the emitter's
    /// scene object is destroyed separately.
    /// </summary>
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

}
