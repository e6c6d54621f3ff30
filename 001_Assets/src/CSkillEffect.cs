/*
 * Plays one cast of a skill's visual effect in three stages, in this order: casting at the caster,
 * projectiles toward the target, then a finale on the target. Each stage is built from the
 * config's components for that phase. The constructor starts the first stage, and update must be
 * called every frame: it ticks the current stage's child effects, destroys the finished ones, and
 * moves on when that stage's rule is met. m_stageStart is reset at each stage change, so durations
 * and the report-back time count from the start of the current stage. removeReferences must be
 * called when a character goes away, so that no stage keeps using it.
 */
using System.Collections.Generic;
using UnityEngine;

class CSkillEffect
{
	/// <summary>
	/// The primary stat a skill's damage scales with; same order as PRIMARY_STAT_TYPE.
	/// </summary>
	internal enum STAT_TYPES
	{
		STRENGTH = 0,
		DEXTERITY,
		FOCUS,
		VITALITY
	}

	private readonly CGame m_Game;
	public CSkillEffectConfig m_skillEffectConfig;
	private CCharacter m_caster;
	private CCharacter m_target;
	private Color m_skillColour;
	private ATTACK_TYPE m_actionType;
	private int m_actionID;
	private bool m_reportedBack;
	private EFFECT_STAGE m_currentStage;
	private double m_stageStart;
	private readonly List<CTargetedSpellEffect> m_startingSpellEffects = new List<CTargetedSpellEffect>();
	private readonly List<CProjectileSpellEffect> m_projectileSpellEffects = new List<CProjectileSpellEffect>();
	private readonly List<CTargetedSpellEffect> m_endingSpellEffects = new List<CTargetedSpellEffect>();

	public CSkillEffect(CGame game, CSkillEffectConfig skillEffectConfig, CCharacter caster, CCharacter target,
		ATTACK_TYPE actionType, int actionID, Color skillColour)
	{
		m_Game = game;
		m_skillEffectConfig = skillEffectConfig;
		m_target = target;
		m_caster = caster;
		m_skillColour = skillColour;
		m_actionID = actionID;
		m_actionType = actionType;
		m_currentStage = EFFECT_STAGE.ES_START;
		m_reportedBack = false;
		m_stageStart = m_Game.m_controller.SystemcurrentTimeSeconds();
		if (skillEffectConfig.m_caster_animation_id != BASIC_ANIMATIONS.BA_NONE && m_caster != null)
		{
			// A missing caster skips the caster animation.
			m_caster.startUninteruptableAnimation(skillEffectConfig.m_caster_animation_id);
		}
		// The casting stage is used only when it has a length and there is a caster; otherwise the
		// effect goes straight to projectiles. With no caster that stage gets no children and
		// gives way to the finale on the next update.
		if (skillEffectConfig.m_casting_phase_duration != 0 && m_caster != null)
		{
			for (int i = 0; i < skillEffectConfig.m_Components.Count; i++)
			{
                if (skillEffectConfig.m_Components[i].m_phase == EFFECT_STAGE.ES_START)
				{
					// Splash
					{
						string splash = game.m_SkillEffectConfigManager.getSplash(skillEffectConfig.m_Components[i].m_splash);
						if (splash != null)
						{
							m_caster.addSplash(splash, 2.0f, 0.9f, false);
						}
					}

					// Starting effects are attached to the caster (the last argument); finale
					// effects are later attached to the target.
					CTargetedSpellEffect spellEffect = new CTargetedSpellEffect(m_Game, skillEffectConfig.m_Components[i],
						skillColour, actionType, actionID, caster, target, caster);
					m_startingSpellEffects.Add(spellEffect);
				}
			}
		}
		else
		{
			setupProjectile();
		}
	}

	private void setupProjectile()
	{
		m_stageStart = m_Game.m_controller.SystemcurrentTimeSeconds();
		m_currentStage = EFFECT_STAGE.ES_PROJECTILE;
		// Without both characters no projectiles are made, so the next update finds the list empty
		// and moves on to the finale.
		if (m_caster != null && m_target != null)
		{
			for (int i = 0; i < m_skillEffectConfig.m_Components.Count; i++)
			{
				if (m_skillEffectConfig.m_Components[i].m_phase == EFFECT_STAGE.ES_PROJECTILE)
				{
					CProjectileSpellEffect spellEffect =
						new CProjectileSpellEffect(m_Game, m_skillColour, m_skillEffectConfig.m_Components[i],
							m_target, m_actionType, m_actionID, m_caster, (float)m_skillEffectConfig.m_projectile_speed);
					m_projectileSpellEffects.Add(spellEffect);
				}
			}
		}
	}

	private void setupTargetSpellEffect()
	{
		m_stageStart = m_Game.m_controller.SystemcurrentTimeSeconds();
		m_currentStage = EFFECT_STAGE.ES_FINALE;

		// Without a target the finale has no children, so it ends once m_target_phase_duration has
		// passed.
		if (m_target != null)
		{
			if (m_skillEffectConfig.m_target_animation_id != 0)
			{
				m_target.startInteruptableAnimation(m_skillEffectConfig.m_target_animation_id);
			}
			for (int i = 0; i < m_skillEffectConfig.m_Components.Count; i++)
			{
				if (m_skillEffectConfig.m_Components[i].m_phase == EFFECT_STAGE.ES_FINALE)
				{
					// Splash
					string splash = m_Game.m_SkillEffectConfigManager.getSplash(m_skillEffectConfig.m_Components[i].m_splash);
					if (splash != null)
					{
						m_target.addSplash(splash, 2.0f, 0.9f, false);
					}
					CTargetedSpellEffect spellEffect =
						new CTargetedSpellEffect(m_Game, m_skillEffectConfig.m_Components[i], 
						m_skillColour, m_actionType, m_actionID, m_caster, m_target, m_target);
					m_endingSpellEffects.Add(spellEffect);
				}
			}
		}
	}
	internal bool update()
	{
		bool carryOn = true;
		if (m_currentStage == EFFECT_STAGE.ES_START)
		{
			if (m_startingSpellEffects.Count > 0)
			{
				// Walking backwards lets RemoveAt drop a finished child without skipping the next
				// one; all three stages use the same pattern.
				for (int i = m_startingSpellEffects.Count - 1; i >= 0; i--)
				{
					bool stillValid = m_startingSpellEffects[i].update();
					if (!stillValid)
					{
						m_startingSpellEffects[i].Destroy();
						m_startingSpellEffects.RemoveAt(i);
					}
				}
			}

			// Both conditions must hold. For example, if the stage started at 10.0 with a 1.5 s
			// casting phase, the switch happens on the first update after 11.5 in which no
			// starting effect is still alive.
			if ((m_Game.m_controller.SystemcurrentTimeSeconds() >
					m_stageStart + m_skillEffectConfig.m_casting_phase_duration) && m_startingSpellEffects.Count == 0)
			{
				setupProjectile();
			}
		}
		else if (m_currentStage == EFFECT_STAGE.ES_PROJECTILE)
		{
			if (m_projectileSpellEffects.Count > 0)
			{
				for (int i = m_projectileSpellEffects.Count - 1; i >= 0; i--)
				{
					bool stillValid = m_projectileSpellEffects[i].update();
					if (!stillValid)
					{
						m_projectileSpellEffects[i].Destroy();
						m_projectileSpellEffects.RemoveAt(i);
					}
				}
			}

			// The projectile stage has no time limit; it ends when the last projectile reports it
			// is done.
			if (m_projectileSpellEffects.Count == 0)
			{
				setupTargetSpellEffect();
			}
		}
		else if (m_currentStage == EFFECT_STAGE.ES_FINALE)
		{
			if (m_endingSpellEffects.Count > 0)
			{
				for (int i = m_endingSpellEffects.Count - 1; i >= 0; i--)
				{
					bool stillValid = m_endingSpellEffects[i].update();
					if (!stillValid)
					{
						m_endingSpellEffects[i].Destroy();
						m_endingSpellEffects.RemoveAt(i);
					}
				}
			}
			// This is the only place carryOn becomes false, which tells the manager to drop this
			// effect.
			if ((m_Game.m_controller.SystemcurrentTimeSeconds() > m_stageStart + m_skillEffectConfig.m_target_phase_duration)
				&& m_endingSpellEffects.Count == 0)
			{
				carryOn = false;
			}
			else
			{
				carryOn = true;
			}
		}
		// Fires once, in the configured stage, when the time since that stage began passes
		// m_report_back_time. If that stage never runs in update, nothing is reported; for
		// example, a START report-back with no casting phase.
		if (!m_reportedBack && m_currentStage == m_skillEffectConfig.m_report_back_stage && (m_Game.m_controller.SystemcurrentTimeSeconds()
			> m_stageStart + m_skillEffectConfig.m_report_back_time))
		{
			if (m_caster != null && m_target != null)
			{
				int targetId = (int)m_target.CharacterData.m_ServerCharacter_id;
				bool targetIsMob = m_target.GetCharacterType() == Assets.Engine.Enums.CHARACTER_TYPE.CHARACTER_TYPE_MOB;

				m_caster.EffectCompletionNotification(m_actionType, m_actionID, targetId, targetIsMob);
			}
			// Set even when the caster or target is gone, so the notification is dropped rather
			// than retried.
			m_reportedBack = true;
		}
		return carryOn;
	}

	internal void removeReferences(CCharacter character)
	{
		// Clears only this effect's own links, then forwards the call to every child in each stage
		// list.
		if (m_target == character)
		{
			m_target = null;
		}
		if (m_caster == character)
		{
			m_caster = null;
		}
		for (int i = 0; i < m_startingSpellEffects.Count; i++)
		{
			m_startingSpellEffects[i].removeReferences(character);
		}
		for (int i = 0; i < m_projectileSpellEffects.Count; i++)
		{
			m_projectileSpellEffects[i].removeReferences(character);
		}
		for (int i = 0; i < m_endingSpellEffects.Count; i++)
		{
			m_endingSpellEffects[i].removeReferences(character);
		}
	}

	/// <summary>
	/// Get the time that the caster is blocked from casting other spells for because he is using this one.
	/// base will be casting_phase_duration. if projectile is used, the longest projectile start time will get added to that.
	/// </summary>
	internal double GetBlockingTime()
	{
		// Example: a 1.0 s casting phase with projectile components starting at 0.2 and 0.5 gives
		// 1.5. Components of other phases and negative start times add nothing, and a null config
		// gives 0.
		double result = 0;
		if (m_skillEffectConfig != null)
		{
			float longestProjectileStartTime = 0;
			for (int i = 0; i < m_skillEffectConfig.m_Components.Count; i++)
			{
				if ((m_skillEffectConfig.m_Components[i].m_phase == EFFECT_STAGE.ES_PROJECTILE)
					&& (m_skillEffectConfig.m_Components[i].m_startTime > longestProjectileStartTime))
				{
					longestProjectileStartTime = (float)m_skillEffectConfig.m_Components[i].m_startTime;
				}
			}
			result = m_skillEffectConfig.m_casting_phase_duration + longestProjectileStartTime;
		}
		return result;
	}
};
