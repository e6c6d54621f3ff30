/*
 * Moves the menu camera between the main menu, character select and character create pages by
 * choosing a spline from the page the camera is leaving and the page it is going to. Animated
 * moves run through the SplineController found in Start, whose completion callback clears the
 * animating flag, while instant moves jump straight to the spline's last point. The file also
 * keeps two movable zoom anchors, one for select and one for create, that can be shifted while on
 * their page and reset to where they started. Start must run before MoveToPosition, because it
 * fetches the controller.
 */
using UnityEngine;
using Assets.Engine.Enums.MainMenu;

public class MenuBackgroundControl : MonoBehaviour
{
	public Spline mainToSelectSpline;
	public Spline selectToMainSpline;
	public Spline selectToCreateSpline;
	public Spline createToSelectSpline;

	public Spline menuToCreateSpline;
	public Spline createToMenuSpline;

	public Transform createPosition;
	private Vector3 originalCreatePosition;
	public Transform selectPosition;
	private Vector3 originalSelectPosition;

	private SplineController m_cameraControl;
	/// <summary>
	/// Holds the page last requested; the Move helpers switch on it as the starting page before
	/// MoveToPosition overwrites it.
	/// </summary>
	private SIGNIN_PAGES m_currentLocation;
	private bool m_cameraAnimating;

	internal bool CameraAnimating { get { return m_cameraAnimating; } }

	const float LONG_MOVE_DURATION = 4f;
	const float SHORT_MOVE_DURATION = 0.7f;

	private void Start()
	{
		m_cameraControl = GameObject.Find("Camera_Movement").GetComponent<SplineController>();
		// Registering the callback lets CameraMovementComplete clear m_cameraAnimating when an
		// animated spline move ends.
		m_cameraControl.CallbackFunc = CameraMovementComplete;

		// Starting anchor positions are kept so ResetPositions can undo moves made by the zoom
		// update methods.
		originalCreatePosition = createPosition.position;
		originalSelectPosition = selectPosition.position;
	}

	/// <summary>
	/// No camera move happens when the page is already current, but the location is stored either
	/// way; the helper runs before the assignment because it reads the old page to pick a spline.
	/// </summary>
	internal void MoveToPosition(SIGNIN_PAGES page, bool instant)
	{
		switch (page)
		{
			case SIGNIN_PAGES.MainMenu:
				if (m_currentLocation != SIGNIN_PAGES.MainMenu)
				{
					MoveCameraToMenu(instant);
				}
				m_currentLocation = page;
				break;

			case SIGNIN_PAGES.CharacterSelect:
				if (m_currentLocation != SIGNIN_PAGES.CharacterSelect)
				{
					MoveCameraToCharSelect(instant);
				}
				m_currentLocation = page;
				break;

			case SIGNIN_PAGES.CharacterCreate:
				if (m_currentLocation != SIGNIN_PAGES.CharacterCreate)
				{
					MoveCameraToCharCreate(instant);
				}
				m_currentLocation = page;
				break;
		}
	}

	private void MoveCameraToMenu(bool instant)
	{
		Spline moveSpline = null;
		float duration = LONG_MOVE_DURATION;
		// Example: going from CharacterSelect to the menu picks selectToMainSpline with the 4
		// second duration; if the camera is already at MainMenu, no spline is picked and nothing
		// moves.
		switch (m_currentLocation)
		{
			case SIGNIN_PAGES.CharacterSelect:
				moveSpline = selectToMainSpline;
				break;

			case SIGNIN_PAGES.CharacterCreate:
				moveSpline = createToMenuSpline;
				break;
			default:
				break;
		}

		// The duration is written to the controller even when no spline is picked.
		m_cameraControl.Duration = duration;

		if (moveSpline != null)
		{
			MoveCamWithSpline(moveSpline, instant);
		}
	}

	private void MoveCameraToCharSelect(bool instant)
	{
		Spline moveSpline = null;
		float duration = LONG_MOVE_DURATION;
		switch (m_currentLocation)
		{
			case SIGNIN_PAGES.MainMenu:
				moveSpline = mainToSelectSpline;
				break;

			case SIGNIN_PAGES.CharacterCreate:
				// Select and create are linked by the 0.7 second move; every move to or from the
				// main menu takes 4 seconds.
				duration = SHORT_MOVE_DURATION;
				moveSpline = createToSelectSpline;
				break;
			default:
				break;
		}

		m_cameraControl.Duration = duration;

		if (moveSpline != null)
		{
			MoveCamWithSpline(moveSpline, instant);
		}
	}

	private void MoveCameraToCharCreate(bool instant)
	{
		Spline moveSpline = null;
		float duration = LONG_MOVE_DURATION;
		switch (m_currentLocation)
		{
			case SIGNIN_PAGES.MainMenu:
				// From the main menu, create uses the menu-to-create spline.
				moveSpline = menuToCreateSpline;
				break;

			case SIGNIN_PAGES.CharacterSelect:
				duration = SHORT_MOVE_DURATION;
				moveSpline = selectToCreateSpline;
				break;
			default:
				break;
		}

		m_cameraControl.Duration = duration;

		if (moveSpline != null)
		{
			MoveCamWithSpline(moveSpline, instant);
		}
	}

	private void MoveCamWithSpline(Spline spline, bool instant)
	{
		// Only the animated path sets m_cameraAnimating; an instant move leaves the flag as it
		// was.
		if(!instant)
		{
			m_cameraControl.FollowNewSpline(spline);
			m_cameraAnimating = true;
		}
		else
		{
			if (spline != null)
			{
				//It is so much easier to just find the final point.
				Transform finalPoint = spline.splinePositions[spline.splinePositions.Count-1];
				if (finalPoint != null)
				{
					// Local position and rotation are copied, so the snap is relative to the
					// camera object's parent.
					m_cameraControl.gameObject.transform.localPosition = finalPoint.localPosition;
					m_cameraControl.gameObject.transform.localRotation = finalPoint.localRotation;
				}
			}
		}

	}

	private void CameraMovementComplete()
	{
		m_cameraAnimating = false;
	}

	internal void UpdateSelectCameraZoom(Vector3 position)
	{
		// Zoom changes are ignored unless the camera is on the matching page.
		if (m_currentLocation == SIGNIN_PAGES.CharacterSelect)
		{
			selectPosition.position = position;
		}
	}

	internal void UpdateCreateCameraZoom(Vector3 position)
	{
		if (m_currentLocation == SIGNIN_PAGES.CharacterCreate)
		{
			createPosition.position = position;
		}
	}

	internal void ResetPositions()
	{
		// Both anchors are restored whatever page is current.
		selectPosition.position = originalSelectPosition;
		createPosition.position = originalCreatePosition;
	}
}
