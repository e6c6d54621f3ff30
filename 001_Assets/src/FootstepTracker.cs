using UnityEngine;

/// <summary>
/// Plays walk and run footstep sounds by comparing the animation progress between frames. At most
/// two steps are played per cycle.
/// </summary>
class FootStepTracker
{
    CMD5_ModelController m_modelController;
    BASIC_ANIMATIONS m_lastFrameAnimation = BASIC_ANIMATIONS.BASIC_ANIMATIONS_NONE;
    float m_lastFrameAnimationProcess = 0.0f;
    CController m_Controller;
    CMD5_Model m_modelBase;
    CCharacterData m_characterData;
    bool m_footstep1Played = false;
    bool m_footstep2Played = false;

    public FootStepTracker(CController controller, CMD5_ModelController modelController, CMD5_Model model, CCharacterData charData)
    {
        m_modelController = modelController;
        m_Controller = controller;
        m_modelBase = model;
        m_characterData = charData;
    }

    public void UpdateFootsteps(bool isOnFlyingMount)
    {
        // record this frame and get the animation/proportion through the animation
        BASIC_ANIMATIONS thisFrameAnimation = BASIC_ANIMATIONS.BASIC_ANIMATIONS_NONE;
        float thisFrameAnimationProcess = 0.0f;

        if (m_modelController != null)
        {
            thisFrameAnimation = (BASIC_ANIMATIONS)m_modelController.GetCurrentAnimationID();
            thisFrameAnimationProcess = (float)m_modelController.GetCurrentAnimationProgress();
        }
        
        // This compares last frame's animation and progress with this frame's. The stored values
        // are updated only afterwards.
        bool footstepNeedsToBePlayed = TimeToPlayFootsteps(m_lastFrameAnimation, m_lastFrameAnimationProcess, thisFrameAnimation, thisFrameAnimationProcess, isOnFlyingMount);

        // The flags have already been set inside TimeToPlayFootsteps. A step skipped here because
        // sound is off or the game isn't ready is never replayed.
        if (footstepNeedsToBePlayed && CGame.Ready && m_Controller.m_settings != null && m_Controller.m_settings.GetPlayFootsteps())
        {
            // which footstep? Depends on animation type
            HW_SOUND_EFFECT_ID soundType = thisFrameAnimation == BASIC_ANIMATIONS.BASIC_ANIMATIONS_RUN ? HW_SOUND_EFFECT_ID.HW_SOUND_EFFECT_ID_FOOTSTEP_RUN : HW_SOUND_EFFECT_ID.HW_SOUND_EFFECT_ID_FOOTSTEP_WALK;

            SoundInfo si = m_Controller.GetSoundInfo(m_modelBase.getSoundObject(), soundType, m_characterData.m_mobRace,
                m_characterData.GetAppearance().GetGender(), 0);
            EventManager.Instance.QueueEvent(m_Controller.GetCHEvent(CelticHeroesEvent.PlaySound, si));
        }

        // Must run after TimeToPlayFootsteps so the next call compares against this frame.
        m_lastFrameAnimationProcess = thisFrameAnimationProcess;
        m_lastFrameAnimation = thisFrameAnimation;
    }

    bool TimeToPlayFootsteps(BASIC_ANIMATIONS initAnimation, float initProgress, BASIC_ANIMATIONS endAnimation, float endProgress, bool isOnFlyingMount)
    {
        bool footstepNeedsToBePlayed = false;
        bool checkFootstepsInLoopingAnimation = false;
        if (initAnimation == endAnimation)
        {
            // if the animation stays the same from the beginnging of this frame to the beginning of the next, it's
            // most likely a looping animation.
            bool endOfRun = (endAnimation == BASIC_ANIMATIONS.BASIC_ANIMATIONS_RUN && initProgress > 0.95f);
            // These thresholds are the start of each animation's second step window.
            bool endOfWalk = (endAnimation == BASIC_ANIMATIONS.BASIC_ANIMATIONS_WALK && initProgress > 0.585f);
            // Progress falling while the animation stays the same means the cycle wrapped.
            if (initProgress > endProgress)
            {
                // If the second step already played, or the last frame was past its window start,
                // a wrap just clears both flags.
                if (!m_footstep2Played && !(endOfRun || endOfWalk))
                {
                    // the animation has looped
                    endProgress = 1.0f + endProgress;
                    checkFootstepsInLoopingAnimation = true;
                }
                else
                {
                    // reset footstep checks for next frame
                    m_footstep1Played = false;
                    m_footstep2Played = false;

                }
            }

        }
        else
        {
            // also if the animation is different (eg idle->walk) reset these
            m_footstep1Played = false;
            m_footstep2Played = false;
        }

        // now, just look out for occurances of playing the sounds
        if (endAnimation == BASIC_ANIMATIONS.BASIC_ANIMATIONS_RUN)
        {
            // if a part of the animation is known to align with a footstep, check how close to that we are
            if (!m_footstep1Played && endProgress > 0.45f && endProgress < 0.65f)
            {
                footstepNeedsToBePlayed = true;
                m_footstep1Played = true;
            }
            else if (!m_footstep2Played && endProgress > 0.95f && endProgress < 1.15f)
            {
                footstepNeedsToBePlayed = true;
                m_footstep2Played = true;
            }
        }
        else if (endAnimation == BASIC_ANIMATIONS.BASIC_ANIMATIONS_WALK)
        {
            if (!m_footstep1Played && endProgress > 0.085f && endProgress < 0.285f)
            {
                footstepNeedsToBePlayed = true;
                m_footstep1Played = true;
            }
            else if (!m_footstep2Played && endProgress > 0.585f && endProgress < 0.785f)
            {
                footstepNeedsToBePlayed = true;
                m_footstep2Played = true;
            }
        }

        // The sound is suppressed only after the flags are set, so steps passed while on a flying
        // mount count as played.
        if (isOnFlyingMount)
        {
            footstepNeedsToBePlayed = false;
        }

        // reset flags for next time
        if (checkFootstepsInLoopingAnimation)
        {
            // After a wrap has been handled, both flags clear so the next cycle's steps can play.
            m_footstep1Played = false;
            m_footstep2Played = false;
        }

        return footstepNeedsToBePlayed;
    }
}
