/*
 * Shows a tutorial pointer for one help target. The pointer is either an NGUI hand sprite hung
 * above a mob's floating label, or a 3D arrow parented to the player that lies on the ground and
 * turns by the target's direction. Update runs each frame and dispatches on a stage that moves
 * Opening, Open, Closing, Closed. Open and Close set that stage, objects are created and faded in
 * during Opening, and they are torn down at the end of Closing. Targets are resolved again each
 * frame through the game's NPC and pickup lookups, so the pointer follows whichever matching mob
 * is nearest.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

internal class HelpInfo
{
	internal static float TRANSITION_DURATION = 0.3f;	// Fade in/Fade out time
	internal static Vector3 HELP_OBJECT_OFFSET = new Vector3(0.0f, 1.9f, 0.0f);
	internal static float DIRECTION_ARROW_HEIGHT = 0.3f;
	/// <summary>
	/// Between these two distances the 3D arrow's alpha falls linearly: at 4 or more horizontal
	/// units from the target it is fully opaque, and under 2 it is hidden.
	/// </summary>
	internal static float DIRECTION_ARROW_FADE_START_DISTANCE = 4.0f;
	internal static float DIRECTION_ARROW_FADE_END_DISTANCE = 2.0f;
	
	internal enum ActionType
	{
		None,
		FloatyLabelPointer,
		DirectingArrow,
	}
	
	internal enum TargetType
	{
		None,
		Position,
		SpawnPoint,
		ClosestMobTemplate,
		ClosestPickupItemID,
		SelectedEntity,
		MobTemplate,
		PickupItemID,
	}
	
	internal enum HelpInfoStage
	{
		Opening,
		Open,
		Closing,
		Closed,
	}
	
	/// <summary>
	/// GameObjects made for the floating sprite, destroyed when closing ends or on Destroy; the 3D
	/// arrow is held in m_helpModel instead.
	/// </summary>
	private List<GameObject> m_objectList = new List<GameObject>();
	private GameObject m_ownerObject;	
	private UIWidget m_helpObject;
	private GameObject m_helpModel;	
	/// <summary>
	/// Ground tilt of the 3D arrow, kept across frames so each frame eases toward the new slope
	/// rather than snapping.
	/// </summary>
	private Quaternion m_smoothRotation = Quaternion.identity;
	/// <summary>
	/// Whether m_helpModel is currently shown, so Arrow3DUpdate re-enables it only after it was
	/// hidden.
	/// </summary>
	private bool arrowActive;
	
	/// <summary>
	/// Hover height of the sprite, bouncing between 0 and m_maxOffset at m_speedPerSec, whose sign
	/// flips at each bound.
	/// </summary>
	private float m_currentOffset;
	private float m_maxOffset = 0.3f;
	private float m_speedPerSec = 0.4f;
	
	/// <summary>
	/// Time of the previous Update or Open call; the hover step uses the gap since then.
	/// </summary>
	private double m_timeAtLastUpdate;
	
	private IHelpTarget m_helpTarget;
	public bool m_objectsCreated;
	private int m_targetID = -1;
	
	private TargetType m_helpTargetType;
	
	private ActionType m_helpActionType;
	
	private HelpInfoStage m_transitionStage;
	/// <summary>
	/// Fade progress from 0 (invisible) to 1 (opaque).
	/// </summary>
	private double m_transitionStatus;
	
	private Vector3 m_targetPosition;
	/// <summary>
	/// Time at which the current fade-in or fade-out finishes; both fades measure elapsed time from
	/// this value minus TRANSITION_DURATION.
	/// </summary>
	private double m_transitionCompleteTime;

	/// <summary>
	/// The stage starts as Opening, the enum's first value, so objects are built on the first
	/// Update even before Open is called.
	/// </summary>
	internal HelpInfo(ActionType actionType, TargetType targetType, int targetID)
	{
		m_helpTargetType = targetType;
		m_helpActionType = actionType;
		m_targetID = targetID;
	}
	
	internal TargetType HelpTargetType { get {return m_helpTargetType;} }
	internal ActionType HelpActionType { get {return m_helpActionType;} }
	internal HelpInfoStage TransitionStage { get{return m_transitionStage;} }
	internal int TargetID { get {return m_targetID;} }
	
	internal Vector3 TargetPosition { get{return m_targetPosition;} set{m_targetPosition = value;}}
	
	/// <summary>
	/// Destroys the objects in m_objectList and forgets the owner, without changing the stage.
	/// </summary>
	internal void Destroy()
	{
		for(int index = 0; index < m_objectList.Count; ++index)
		{
			GameObject.Destroy(m_objectList[index]);
			m_objectList[index] = null;
		}
		m_objectList.Clear();
		m_ownerObject = null;
	}
	
	/// <summary>
	/// Builds the sprite once, only while the game exists and nothing has been created yet. Only
	/// nearest-mob-by-template and spawn-point targets get a sprite; for any other target type
	/// nothing is made and the help stays in Opening.
	/// </summary>
	private void UpdateOpeningHelpArrow(double currentTime, CController controller, CPlayableCharacter player)
	{
		// Make the UI objects to display.
		if(controller.m_game != null && m_objectsCreated == false)
		{
			switch(m_helpTargetType)
			{
				case TargetType.ClosestMobTemplate:
					CBasicNPC mob = controller.m_game.GetClosestBasicNPCForTemplateID(m_targetID, player.GetPos());
					if(mob != null)
					{
						Add2DArrowToMob(mob, currentTime, controller, player);
					}
					break;
				case TargetType.SpawnPoint:
					CBasicNPC spawnMob = controller.m_game.GetBasicNPC(m_targetID);
					if(spawnMob != null)
						Add2DArrowToMob(spawnMob, currentTime, controller, player);
					break;
				default:
					break;
			}
		}

	}
	
	/// <summary>
	/// Creates or positions the pointer, then fades it in once objects exist. Example: a sprite
	/// made at 10.0 sets the completion time to 10.3; at 10.15 the elapsed 0.15 over 0.3 gives
	/// alpha 0.5, and from 10.3 the status clamps to 1 and the stage becomes Open.
	/// </summary>
	private void UpdateOpening(double currentTime, CController controller, CPlayableCharacter player)
	{
		switch(m_helpActionType)
		{
			case ActionType.FloatyLabelPointer:
				UpdateOpeningHelpArrow(currentTime, controller, player);
				break;
			case ActionType.DirectingArrow:
				// Passing false leaves the tint alpha to the fade-in below.
				Arrow3DUpdate(currentTime, controller, player, false);
				break;
		}
		
		if(m_objectsCreated == true)
		{
			// Fade in here
			double sinceTransStart = currentTime - (m_transitionCompleteTime - TRANSITION_DURATION);
			m_transitionStatus = sinceTransStart / TRANSITION_DURATION;
			if(m_transitionStatus >= 1.0)
			{
				m_transitionStatus = 1.0;
				m_transitionStage = HelpInfoStage.Open;
			}

			// Make opaque.
			if(m_helpObject != null)
			{
				m_helpObject.alpha = (float)m_transitionStatus;
			}
			
			if(m_helpModel != null)
			{
				// Only the root renderer's material tint is faded here; the distance fade in
				// Arrow3DUpdate reaches the child renderers.
				Material material = m_helpModel.renderer.material;
					if(material != null)
					{
						Color tintColor = material.GetColor("_TintColor");
						tintColor.a = (float)m_transitionStatus;
						material.SetColor("_TintColor",tintColor);
					}
			}
		}
	}
	
	private void UpdateOpen(double currentTime, CController controller, CPlayableCharacter player)
	{
		switch(m_helpActionType)
		{
		case ActionType.FloatyLabelPointer:
			HelpArrowUpdate(currentTime, controller, player);
			break;
		case ActionType.DirectingArrow:
			Arrow3DUpdate(currentTime, controller, player, true);
			break;
		}
	}
	
	/// <summary>
	/// Finds where a help target is, searching from the player's position. Both mob template types
	/// take the matching mob nearest the player, a spawn point is looked up by ID, and a pickup
	/// template takes the nearest pickup. Any other type, or no match, returns the zero vector with
	/// setPos false.
	/// </summary>
	internal static Vector3 GetHelpPosition(CController controller, CPlayableCharacter player, TargetType helpTargetType,
		int helpID, ref bool setPos)
	{
		Vector3 target = new Vector3(0.0f, 0.0f, 0.0f);
		bool positionFound = false;
		
		switch(helpTargetType)
		{
		case HelpInfo.TargetType.ClosestMobTemplate:
		case HelpInfo.TargetType.MobTemplate:
			CBasicNPC mob = controller.m_game.GetClosestBasicNPCForTemplateID(helpID, player.GetPos());
			if(mob != null)
			{
				target = mob.m_position;
				positionFound = true;
				if(mob.m_mobData != null)
				{	// Stupid floatylabel is on head of model.  We don't want that
					target = mob.m_mobData.GetPos();
				}
			}
			break;
		case HelpInfo.TargetType.SpawnPoint:
			CBasicNPC bmob = controller.m_game.GetBasicNPC(helpID);
			if(bmob != null)
			{
				target = bmob.m_position;
				positionFound = true;
				if(bmob.m_mobData != null)
				{	// Stupid floatylabel is on head of model.  We don't want that
					target = bmob.m_mobData.GetPos();
				}
			}
			break;
		case HelpInfo.TargetType.ClosestPickupItemID:
			CClickableObjectLoc pickup = controller.m_game.GetClosestPickupForTemplateID(helpID, player.GetPos());
			if(pickup != null)
			{
				target = pickup.m_location;
				positionFound = true;
			}
			break;
		}
		
		setPos = positionFound;
		return target;
	}
	
	/// <summary>
	/// Same lookup as GetHelpPosition, but nearness is measured from the given point instead of
	/// from the player.
	/// </summary>
	internal static Vector3 GetHelpPositionFromVector(CController controller, Vector3 vec, TargetType helpTargetType,
		int helpID, ref bool setPos)
	{
		Vector3 target = new Vector3(0.0f, 0.0f, 0.0f);
		bool positionFound = false;
		
		switch(helpTargetType)
		{
		case HelpInfo.TargetType.ClosestMobTemplate:
		case HelpInfo.TargetType.MobTemplate:
			CBasicNPC mob = controller.m_game.GetClosestBasicNPCForTemplateID(helpID, vec);
			if(mob != null)
			{
				target = mob.m_position;
				positionFound = true;
				if(mob.m_mobData != null)
				{	// Stupid floatylabel is on head of model.  We don't want that
					target = mob.m_mobData.GetPos();
				}
			}
			break;
		case HelpInfo.TargetType.SpawnPoint:
			CBasicNPC bmob = controller.m_game.GetBasicNPC(helpID);
			if(bmob != null)
			{
				target = bmob.m_position;
				positionFound = true;
				if(bmob.m_mobData != null)
				{	// Stupid floatylabel is on head of model.  We don't want that
					target = bmob.m_mobData.GetPos();
				}
			}
			break;
		case HelpInfo.TargetType.ClosestPickupItemID:
			CClickableObjectLoc pickup = controller.m_game.GetClosestPickupForTemplateID(helpID, vec);
			if(pickup != null)
			{
				target = pickup.m_location;
				positionFound = true;
			}
			break;
		}
		
		setPos = positionFound;
		return target;
	}
	
	/// <summary>
	/// Drives the ground arrow each frame. It resolves the target, creates the arrow on the first
	/// success or re-shows it if hidden, and hides it (without destroying it) while no target is
	/// found. A Position target always uses TargetPosition and ignores the lookup result.
	/// </summary>
	private void Arrow3DUpdate(double currentTime, CController controller, CPlayableCharacter player, bool changeCol)
	{
		Vector3 target = new Vector3(0.0f, 0.0f, 0.0f);
		bool positionFound = false;

		target = GetHelpPosition(controller, player, m_helpTargetType, m_targetID, ref positionFound);

		if(m_helpTargetType == TargetType.Position)
		{
			target = m_targetPosition;
			positionFound = true;	
		}
		
		if(positionFound)
		{
			if(m_helpModel == null)	// Not created yet
			{		
				Add3DArrowToPlayer(currentTime, controller, player);
				arrowActive = true;
			}
			else if(!arrowActive)
			{
				m_helpModel.SetActive(true);
				arrowActive = true;
			}
			
			if(m_helpModel != null)
			{
				Vector3 players = player.GetPos();
				// The vector runs from the target to the player and is flattened to the ground
				// plane before its yaw is taken.
				Vector3 directionToGo = players - target;
				directionToGo.y = 0.0f;
				// A zero horizontal distance is skipped so that Normalize and the angle never see
				// a zero vector.
				if(C3DMath.Magnitude2DSquared(directionToGo) > 0.0f && controller!=null)
				{
					float distance = C3DMath.Magnitude2D(directionToGo);
					directionToGo.Normalize();
					
					float angleY = C3DMath.GetYAngleForDirection(directionToGo);
					float transparency = 1.0f;
					// Example: at 3 units the alpha is (3 - 2) / (4 - 2) = 0.5.
					if(distance < DIRECTION_ARROW_FADE_START_DISTANCE)
					{
						if(distance < DIRECTION_ARROW_FADE_END_DISTANCE)
						{
							transparency = 0.0f;
						}
						else
						{
							transparency = (distance - DIRECTION_ARROW_FADE_END_DISTANCE) / (DIRECTION_ARROW_FADE_START_DISTANCE - DIRECTION_ARROW_FADE_END_DISTANCE);
						}
					}
					// At alpha 0 the arrow is neither moved nor turned this frame.
					if(transparency > 0.0f)
					{
						Quaternion yOrientation = Quaternion.AngleAxis(270.0f, Vector3.right);
						Quaternion xzOrientation = Quaternion.AngleAxis(angleY, Vector3.up);
						Vector3 playerPos = player.GetPos();
						Vector3 rayForwardDir;
						// Continuous Collision Resolution requires swept collider to start outside the geometry
						// So place ray start abit in front of player
						rayForwardDir = playerPos + player.transform.forward; 						
						RaycastHit rayCollision, rayForwardCollision;					
						int IGNORE_ITEMS_LAYER = -35329;
						// Two downward rays of length 8 start 4 units above the player and above a
						// point one unit ahead, so they find ground within 4 units up or down. If
						// either ray misses, the arrow just floats above the player with its
						// rotation unchanged.
						if (Physics.Raycast(playerPos+Vector3.up*4.0f, Vector3.down, out rayCollision, 8.0f, IGNORE_ITEMS_LAYER) && 
							Physics.Raycast(rayForwardDir+Vector3.up*4.0f, Vector3.down, out rayForwardCollision, 8.0f, IGNORE_ITEMS_LAYER))
						{					
							m_helpModel.transform.position = rayCollision.point + Vector3.up * DIRECTION_ARROW_HEIGHT;						
							// The two ground normals are averaged and the tilt eases toward them
							// at five times the frame time; the yaw is applied after the tilt.
							m_smoothRotation = Quaternion.Lerp(m_smoothRotation, Quaternion.FromToRotation(Vector3.up, Vector3.Lerp(rayCollision.normal, rayForwardCollision.normal, 0.5f)), Time.deltaTime*5.0f);						
							m_helpModel.transform.rotation = m_smoothRotation*xzOrientation;	
						}
						else
						{
							m_helpModel.transform.position = playerPos + Vector3.up*DIRECTION_ARROW_HEIGHT;
						}
					}
					
					// Only in the Open stage does the distance alpha reach every child renderer's
					// tint.
					if(changeCol)
					{
						foreach(Renderer renderer in m_helpModel.GetComponentsInChildren<Renderer>())
						{
							Material material = renderer.material;
							if(material != null)
							{
								Color tintColor = material.GetColor("_TintColor");
								tintColor.a = transparency;
								material.SetColor("_TintColor", tintColor);
							}
						}
					}
				}
			}
			
		}
		else if(m_helpModel != null)
		{
			m_helpModel.SetActive(false);
			arrowActive = false;
		}
	}
	
	/// <summary>
	/// Keeps the sprite on the nearest mob and makes it hover. If the nearest matching mob's model
	/// is not the one the sprite hangs on, a new HelpInfo of the same kind is queued on the player
	/// and this one fades out over TRANSITION_DURATION, so the pointer moves to the new mob.
	/// </summary>
	private void HelpArrowUpdate(double currentTime, CController controller, CPlayableCharacter player)
	{

		switch(m_helpTargetType)
		{
			case TargetType.ClosestMobTemplate:
				CBasicNPC mob = controller.m_game.GetClosestBasicNPCForTemplateID(m_targetID, player.GetPos());
				if(mob != null)
				{
					if(mob.m_mobData != null)
					{
						CNonPlayerCharacter npc = mob.m_mobData;
						CMD5_Model obj = npc.GetModelBase();
						// The object cast makes this a reference comparison.
						if( (object) obj != m_helpTarget) // Help info needs to be recreated
						{
							player.AddHelp(new HelpInfo(m_helpActionType, m_helpTargetType, m_targetID));
							m_transitionStage = HelpInfoStage.Closing;
							m_transitionCompleteTime = currentTime + TRANSITION_DURATION;
						}					
					}
				}
				break;
			case TargetType.ClosestPickupItemID:
				break;
		}
		
		// hover up and down outside of the help flick animation.
		if(m_helpObject != null)
		{
			// Example: offset 0.28, speed 0.4 and 0.1 s since the last update give 0.32, which
			// clamps to 0.3 and turns the speed to -0.4 so the sprite starts sinking.
			double timeSinceLastUpdate = currentTime - m_timeAtLastUpdate;
			double move = m_speedPerSec * timeSinceLastUpdate;
			m_currentOffset += (float)move;
			if(m_currentOffset > m_maxOffset)
			{
				m_currentOffset = m_maxOffset;
				m_speedPerSec *= -1.0f;
			}
			else if(m_currentOffset < 0.0f)
			{
				m_currentOffset = 0.0f;
				m_speedPerSec *= -1.0f;
			}
			m_helpObject.gameObject.transform.localPosition = HelpInfo.HELP_OBJECT_OFFSET + new Vector3(0.0f, m_currentOffset,0.0f);
		}		
	}
	
	/// <summary>
	/// Fades out and tears down. The status runs from 1 at Close down to 0 when
	/// m_transitionCompleteTime is reached; at 0 the owner is told to drop this help, all created
	/// objects are destroyed and the stage becomes Closed. Example: closed at 10.0, the status at
	/// 10.15 is 0.5.
	/// </summary>
	private void UpdateClosing(double currentTime, CController controller, CPlayableCharacter player)
	{
		if(m_objectsCreated == true)
		{
			// Fade out here
			double sinceTransCompleteTime = currentTime - (m_transitionCompleteTime - TRANSITION_DURATION);
			m_transitionStatus = (TRANSITION_DURATION - sinceTransCompleteTime) / TRANSITION_DURATION;
			if(m_transitionStatus <= 0.0)
			{
				if(m_helpTarget != null)
				{
					m_helpTarget.RemoveHelpInfo(this);
				}
				for(int index = 0; index < m_objectList.Count; ++index)
				{
					GameObject.Destroy(m_objectList[index]);
				}
				m_objectList.Clear();
				
				if(m_helpModel != null)
				{
					GameObject.Destroy(m_helpModel);
					m_helpModel = null;
				}			
				m_transitionStage = HelpInfoStage.Closed;
				m_helpObject = null; // We've destroyed everything.
			}
			
			if(m_helpObject != null)
			{
				// Alpha is only lowered, never raised, so an item closed midway through its
				// fade-in does not jump brighter.
				if(m_helpObject.alpha > m_transitionStatus)
				{
					m_helpObject.alpha = (float)m_transitionStatus;
				}
			}
			
			if(m_helpModel != null)
			{
				Material material = m_helpModel.renderer.material;
					if(material != null)
					{
						Color tintColor = material.GetColor("_TintColor");
						tintColor.a = Mathf.Min(tintColor.a, (float)m_transitionStatus);
						material.SetColor("_TintColor",tintColor);
					}
			}			
		}
	}
	
	/// <summary>
	/// Runs the handler for the current stage; Closed does nothing. m_timeAtLastUpdate is set
	/// afterwards so the next hover step measures exactly one frame.
	/// </summary>
	internal void Update(double currentTime, CController controller, CPlayableCharacter player)
	{
		switch(m_transitionStage)
		{
			case HelpInfoStage.Opening:
				UpdateOpening(currentTime, controller, player);
				break;
			case HelpInfoStage.Open:
				UpdateOpen(currentTime, controller, player);
				break;
			case HelpInfoStage.Closing:
				UpdateClosing(currentTime, controller, player);
				// Closing.  Don't change your state here.
				break;
		}
		
		m_timeAtLastUpdate = currentTime;
	}
	
	/// <summary>
	/// Restarts the fade-in cycle and resets the hover clock to now.
	/// </summary>
	internal void Open(double currentTime)
	{
		m_transitionStage = HelpInfoStage.Opening;
		
		m_timeAtLastUpdate = currentTime;
	}
	
	/// <summary>
	/// Ignored once closing or closed, so repeated calls do not push the end time later.
	/// </summary>
	internal void Close(double currentTime)
	{
		if(m_transitionStage != HelpInfoStage.Closing && m_transitionStage != HelpInfoStage.Closed)
		{
			m_transitionCompleteTime = currentTime + HelpInfo.TRANSITION_DURATION;
			m_transitionStage = HelpInfoStage.Closing;
		}
	}
	
	/// <summary>
	/// Called when a model carrying a sprite goes away. If it is this help's target, the list is
	/// emptied without destroying its objects and the stage returns to Opening, so the next Update
	/// builds a new sprite on a current mob; other targets are ignored.
	/// </summary>
	internal void OwnerObjectDestroyed(IHelpTarget target)
	{
		if( (object) m_helpTarget == (object) target)
		{			
			m_objectList.Clear();
			m_helpTarget = null;
			m_objectsCreated = false;
			m_transitionStage = HelpInfoStage.Opening;
			m_ownerObject = null;
			m_helpObject = null;
		}
	}
	
	internal void OwnerObjectCreated(IHelpTarget target)
	{
		
	}
	
	/// <summary>
	/// Instantiates the arrow prefab under the player's transform, but only when the player has a
	/// model. Its world position is set every frame in Arrow3DUpdate, so the spawn position does
	/// not matter. If nothing is created, m_helpModel stays null and the next update tries again.
	/// </summary>
	private void Add3DArrowToPlayer(double currentTime, CController controller, CPlayableCharacter player)
	{
		Transform targetTransform = null;
		if(player.GetModelBase() != null)
		{
			targetTransform = player.transform;
		}
		
		if(targetTransform != null)
		{
			GameObject prefab = Resources.Load("prefabs/directionArrow") as GameObject;
			m_helpModel = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
			m_helpModel.transform.parent = targetTransform;
			m_helpModel.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			m_objectsCreated = true;	
		}
		

	}
	
	/// <summary>
	/// Hangs a hand sprite on the mob model's floating-label object and starts the fade-in timer.
	/// It needs the mob data, its model and that label object; the completion time is set even when
	/// the label is missing.
	/// </summary>
	private void Add2DArrowToMob(CBasicNPC theMob, double currentTime, CController controller, CPlayableCharacter player)
	{
		if(theMob != null)
		{
			if(theMob.m_mobData != null)
			{
				m_transitionCompleteTime = currentTime + HelpInfo.TRANSITION_DURATION;
				CNonPlayerCharacter npc = theMob.m_mobData;
				CMD5_Model obj = npc.GetModelBase();
				if( obj != null && obj.m_floatyLabelObject != null)
				{
					float recWidth = 32.0f;
					float recHeight = 32.0f;
					GameObject baseObj = obj.m_floatyLabelObject;
					
					GameObject scaleObject = new GameObject("helpobj");
					// Copies the label's layer so the sprite lives on the same layer as the label.
					scaleObject.layer = baseObj.layer;
					scaleObject.transform.parent = baseObj.transform;
					scaleObject.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
					
					UISprite sprite = scaleObject.AddComponent<UISprite>();
					sprite.width = (int)recWidth;
					sprite.height = (int)recHeight;
					sprite.atlas = CGame.GameHUD.m_compass.CompassAtlas;
					sprite.spriteName = "tutorial_hand_down";
					sprite.pivot = UIWidget.Pivot.Bottom;
					m_helpObject = sprite;

					float newWidth = 1.2f;
					// A 32 pixel sprite scaled by 1.2/32 spans 1.2 units in the label's space: 32
					// × 0.0375 = 1.2.
					scaleObject.transform.localScale = new Vector3(newWidth / recWidth, newWidth / recHeight, 1.0f);
					scaleObject.transform.localPosition = HelpInfo.HELP_OBJECT_OFFSET;					
					
					// Storing the model lets HelpArrowUpdate and OwnerObjectDestroyed recognise
					// which mob the sprite belongs to.
					m_helpTarget = obj;
					m_objectList.Add(scaleObject);
					
					m_ownerObject = baseObj;
					m_objectsCreated = true;
				}
			}
		}
	}
}
