/*
 * Drives one tutorial image through a fade-in, an optional repeating move and a fade-out, one
 * frame at a time. Update dispatches on the stage. Opening raises alpha over
 * HelpInfo.TRANSITION_DURATION, and Open runs the movement. Closing lowers alpha, then destroys
 * the texture's GameObject and sets Closed, after which Update does nothing.
 * transitionCompleteTime marks the end of the current transition, so subtracting the duration
 * recovers when it began; Close restarts it from the close time.
 */
using UnityEngine;
using System;

namespace Assets.Main.Tutorial
{
	public class TutorialUIElement
	{
		private UITexture m_imageTexture = null;
		private string m_imagePath = string.Empty;
		private TutorialPositionInfo m_positionInfo = null;
		private GameObject m_parentObject = null;
		// a texture that fades in, displays, and fades out
		
		private HelpInfo.HelpInfoStage m_transitionStage = HelpInfo.HelpInfoStage.Opening;
		
		private double transitionCompleteTime = 0.0f;
		
		internal TutorialUIElement(string imagePath, UITexture imageTexture, TutorialPositionInfo positionInfo, GameObject parentObject, double createdTime, TutorialUIMovement movement)
		{
			m_positionInfo = positionInfo;
			m_parentObject = parentObject;
			transitionCompleteTime = createdTime + HelpInfo.TRANSITION_DURATION;
			m_uiMovementInfo = movement;
			m_imagePath = imagePath;
			m_imageTexture = imageTexture;
			m_startPos = imageTexture.gameObject.transform.localPosition;
		}
		
		internal string ImagePath
		{
			get
			{
				return m_imagePath;
			}
		}
		
		internal UITexture ImageTexture
		{
			get
			{
				return m_imageTexture;
			}
		}
		
		internal TutorialPositionInfo PositionInfo
		{
			get
			{
				return m_positionInfo;
			}
		}
		
		internal GameObject ParentObject
		{
			get
			{
				return m_parentObject;
			}
		}
		
		internal HelpInfo.HelpInfoStage TransitionStage
		{
			get
			{
				return m_transitionStage;
			}
		}
		
		internal void Destroy()
		{
			if(m_imageTexture != null)
			{
				UnityEngine.Object.Destroy(m_imageTexture.gameObject);
				m_imageTexture = null;
			}
		}
		
		internal void Close(double currentTime)
		{
			// Close is ignored once closing has begun, so repeated calls do not restart the
			// fade-out.
			if(m_transitionStage != HelpInfo.HelpInfoStage.Closing && m_transitionStage != HelpInfo.HelpInfoStage.Closed)
			{
				transitionCompleteTime = currentTime + HelpInfo.TRANSITION_DURATION;
				m_transitionStage = HelpInfo.HelpInfoStage.Closing;
			}
		}
		
		private TutorialUIMovement m_uiMovementInfo = null;
		private double m_movementTransition = 0.0f;
		private double m_timeAtLastMovementUpdate = 0.0f;
		private Vector3 m_startPos = new Vector3(0.0f, 0.0f, 0.0f);
		
		private double m_transitionStatus = 0.0;
		
		internal void UpdateOpening(double currentTime, CController controller)
		{
			// This is the time elapsed since creation divided by the duration. For example, a
			// duration of 0.5 with 0.2 s elapsed gives 0.4; anything at or past 0.5 s clamps to 1
			// and switches the stage to Open.
			double timeSinceCreated = currentTime - (transitionCompleteTime - HelpInfo.TRANSITION_DURATION);
			m_transitionStatus = (timeSinceCreated / ((double)HelpInfo.TRANSITION_DURATION));
			
			
			if(m_transitionStatus >= 1.0)
			{
				m_transitionStatus = 1.0;
				m_transitionStage = HelpInfo.HelpInfoStage.Open;
			}
			
			if(m_imageTexture != null)
			{
				// With a fading movement this leaves alpha at its current value (0 when the holder
				// creates the texture), and UpdateMovement takes over the fade once the element is
				// Open.
				if(m_uiMovementInfo == null || m_uiMovementInfo.FadeSections <= 0.0f)
				{
					// set the colour etc
					m_imageTexture.alpha = ((float)m_transitionStatus);
				}
			}
			
		}
		
		private void UpdateOpen(double currentTime, CController controller)
		{
			UpdateMovement(currentTime, controller);
		}
		
		private void UpdateMovement(double currentTime, CController controller)
		{
			// update the movement
			if(m_uiMovementInfo != null)
			{
				if(m_imageTexture != null)
				{
					// The first call only records the time, so movement starts one frame after
					// opening completes.
					if(m_timeAtLastMovementUpdate > 0.0f)
					{
						double timeDelta = currentTime - m_timeAtLastMovementUpdate;
						// m_movementTransition is the phase in cycle units: 0 to 1 while moving
						// out and 1 to 2 while moving back. Elapsed time is added to it, so a
						// duration of 0.5, a phase of 0.8 and 0.2 s elapsed give 1.2.
						double timeToMove = (m_movementTransition * m_uiMovementInfo.Duration);
						timeToMove += (timeDelta);
						
						double linearMover = timeToMove / m_uiMovementInfo.Duration;
						Vector3 currentPos = new Vector3(0.0f,0.0f,0.0f);
						
						// A OneWay movement jumps back to the start once the phase passes 1;
						// otherwise the phase wraps once it passes 2. In both cases it is wrapped
						// only once per frame.
						if(linearMover > 1 && m_uiMovementInfo.OneWay)
						{
							linearMover -= 1.0;
						}
						else if(linearMover > 2.0)
						{
							linearMover -= 2.0;
						}
						
						float currentAlpha = 1.0f;
						double interp = linearMover;
						// A phase above 1 mirrors the path back, so a phase of 1.2 places the
						// image at 0.8 of FinalDisplacement.
						if(linearMover > 1.0)
						{
							interp = 2.0 - linearMover;
						}
						
						currentPos = m_uiMovementInfo.FinalDisplacement * ((float)(interp));

						if(m_positionInfo != null && m_positionInfo.UseScalingOnPosition)
						{
							// Positions are scaled by integer ratios of the screen width; for
							// example, a width of 1024 gives factors 2 and 3.
							currentPos.x *= (Screen.width/480);
							currentPos.y *= (Screen.width/320);
						}
						
						// FadeSections is the fraction of the path faded at each end. With 0.05,
						// an interp of 0.02 gives alpha 0.4 and an interp of 0.97 gives alpha 0.6.
						if(m_uiMovementInfo.FadeSections > 0.0f)
						{
							if(interp < ((double)m_uiMovementInfo.FadeSections))
							{
								currentAlpha = (float)(interp / ((double)m_uiMovementInfo.FadeSections));
							}
							else if(interp > (1.0f - m_uiMovementInfo.FadeSections))
							{
								float otherInterp = (float)(interp - (1.0f - m_uiMovementInfo.FadeSections));
								otherInterp = m_uiMovementInfo.FadeSections - otherInterp;
								currentAlpha = (otherInterp / m_uiMovementInfo.FadeSections);
							}
						}
						
						m_imageTexture.alpha = currentAlpha;
						m_movementTransition = linearMover;
						m_imageTexture.gameObject.transform.localPosition = m_startPos + currentPos;
					}
					m_timeAtLastMovementUpdate = currentTime;
				}
			}
		}
		
		private void UpdateClosing(double currentTime, CController controller)
		{
			double timeSinceCreated = currentTime - (transitionCompleteTime - HelpInfo.TRANSITION_DURATION);
			// The status counts down from 1 starting at Close. Alpha is only ever lowered, so an
			// image closed partway through its fade-in does not brighten first.
			m_transitionStatus = ((HelpInfo.TRANSITION_DURATION - timeSinceCreated) / ((double)HelpInfo.TRANSITION_DURATION));
			
			if(m_transitionStatus <= 0.0)
			{
				if(m_imageTexture != null && m_imageTexture.gameObject != null)
				{
					UnityEngine.Object.Destroy(m_imageTexture.gameObject);
				}
				m_imageTexture = null;
				m_transitionStage = HelpInfo.HelpInfoStage.Closed;
			}
			
			// set the colour etc
			if(m_imageTexture != null)
			{
				if(m_imageTexture.alpha > m_transitionStatus)
				{
					m_imageTexture.alpha =((float)m_transitionStatus);
				}
			}
		}
		
		
		internal void Update(double currentTime, CController controller)
		{
			switch(m_transitionStage)
			{
			case HelpInfo.HelpInfoStage.Opening:
				UpdateOpening(currentTime, controller);
				break;
			case HelpInfo.HelpInfoStage.Open:
				UpdateOpen(currentTime, controller);
				break;
			case HelpInfo.HelpInfoStage.Closing:
				UpdateClosing(currentTime, controller);
				break;
			}
		}
	}
}
