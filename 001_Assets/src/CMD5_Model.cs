using UnityEngine;
using System.Collections.Generic;

//Loads a 3D model and handles the animation.
class CMD5_Model : IHelpTarget {

	private const float DEFAULT_CHARACTER_CENTER_OFFSET = 0.08f;
	private const float HW_NPC_NAME_DRAWING_DISTANCE = 22.5f;
	private const float HW_NAME_FADEOUT_PORTION_OF_MAX_DIST = 5f;
	private const float HW_NPC_NAME_MIN_DRAWING_DISTANCE = 2.5f;
	private const float HW_NAME_FADEOUT_BEFORE_MIN_DIST = 0.5f;

	private CModelIDs m_modelIDs;
	private CResourceManager m_ResourceManager;
	private CAnimationManager m_animationManager;
	internal CCharacterRig m_characterRig;
	private GameObject m_collisionObject;
	private BoxCollider m_boxCollider;
	private readonly CController m_Controller;
	internal AnimationClip cur_animation;
	private Assets.Engine.Enums.CHARACTER_TYPE m_CharacterType;
	private bool m_updatingWhenOffcreen;
	public GameObject m_primaryObject;
	internal Transform m_primaryObjectTransform;
	public Component[] m_primaryBones;
	public CharacterController m_CharacterController;
	public GameObject m_rootObject;
	internal Transform m_rootObjectTransform;
	public GameObject m_floatyLabelObject;
	internal Transform m_floatyLabelObjectTransform;
	private GameObject m_floatyLabelIcon;
	private GameObject m_floatyLabelStar;
	private UIPanel m_floatyLabelPanel;
	public static GameObject m_floatyLabelMaster;
	public UILabel m_floatyLabel;
	private Transform m_floatyLabelTransform;
	public bool m_isFullyLoaded;
	private double m_lastLoadedCheck;
	private float m_floatyLabelAlpha;
	private float m_yangle;
	private bool m_canSeeParticles;
	private int m_currentRigID;
	private Color m_tintColour;
	private bool m_visible;
	private bool m_renderAnimationSet;
	private float m_defaultSelectionHeight;
	private Bounds m_modelExtents;
	private bool m_usingDefaultSize;
	internal bool m_bMeshExists;
	private GameObject m_helpObject;
	private List<AnimationClip> m_animations = new List<AnimationClip>();
	internal List<CModelIDParticleComponent> m_particleTemplates = new List<CModelIDParticleComponent>();
	internal string m_animationFilename = string.Empty;
	public List<ModelComponent> m_modelComponents = new List<ModelComponent>();
	internal float m_floatyLabelOffset = 1f;
	private bool m_floatyLabelActive = true;
	private float m_cameraAlpha = 1f;
	private List<CParticleAttachment> m_ParticleAttachments = new List<CParticleAttachment>();

	internal CMD5_Model(CResourceManager resourceManager, CController controller, CCharacterData theCharacter,
		Assets.Engine.Enums.CHARACTER_TYPE characterType, string modelName, CBGLoadingTask.Priority priority) {

		m_Controller = controller;
		m_CharacterType = characterType;
		SetUpModel(resourceManager, theCharacter, modelName, priority);
	}

	internal static float PLAYER_COLLISION_RAD = 1f;
	internal static float PLAYER_COLLISION_HEIGHT = 0.2f;

	internal GameObject GetCollisionObject() {
		return m_collisionObject;
	}

	internal bool isVisible() {
		return m_visible;
	}

	private void UpdateTintColour() {
		for (int n = 0; n < m_modelComponents.Count; ++n) {
			m_modelComponents[n].TintColour = m_tintColour * m_cameraAlpha;
		}
	}

	internal Color TintColour {
		set {
			if (m_tintColour != value) {
				m_tintColour = value;
				UpdateTintColour();
			}
		}
		get {
			return m_tintColour;
		}
	}

	internal float CameraAlpha {
		set {
			if (m_cameraAlpha != value) {
				m_cameraAlpha = value;
				UpdateTintColour();
			}
		}
		get {
			return m_cameraAlpha;
		}
	}

	internal bool FloatyLabelActive {
		set {
			m_floatyLabelActive = value;
		}
	}

	public void DestroyGameObjects(bool includingRoot) {

		int nComponents = m_modelComponents.Count;
		for (int n = 0; n < nComponents; ++n) {
			m_modelComponents[n].destroy();
		}
		m_modelComponents.Clear(); //Shouldn't be needed, but just in case...

		if (includingRoot) {
			// The rig reference is released together with the root, so that the resource manager
			// can free the rig.
			Object.Destroy(m_rootObject); //Destroy this as well will right now, so make sure we release our rig

			if (m_characterRig != null) {
				m_ResourceManager.RemoveReference(m_characterRig);
			}

			TellAllHelpObjectWasDestroyed();
		} else if (m_primaryObject != null) {
			Object.Destroy(m_primaryObject);
		}

		//mark all of our stuff as null now that its all cleared
		m_primaryBones = null;

		m_primaryObject = null;
		m_primaryObjectTransform = null;

		m_isFullyLoaded = false;
	}

	internal void RefreshModel(CCharacterData theCharacter, CBGLoadingTask.Priority priority) {
		m_isFullyLoaded = false;

		// Parent, layer and position are saved first because SetUpModel may reparent and reset the
		// root when the rig changes.
		Transform parentTransform = m_rootObjectTransform.parent;
		int rootLayer = m_rootObject.layer;
		Vector3 rootPosition = m_rootObjectTransform.position;

		//Destroy everything but the primary object
		if (m_rootObject != null) {
			int nChildCount = m_rootObjectTransform.childCount;
			for (int childNum = 0; childNum < nChildCount; ++childNum) {
				GameObject childObj = m_rootObjectTransform.GetChild(childNum).gameObject;

				// The primary object is kept so that an unchanged rig can be reused;
				// LoadModelWithOwnID replaces it only when the rig changes.
				if (childObj != m_primaryObject) {
					Object.Destroy(childObj);
				}
			}
		}

		SetUpModel(m_ResourceManager, theCharacter, m_rootObject.name, priority);
		m_rootObjectTransform.parent = parentTransform;

		CUtilities.SetLayerRecursively(m_rootObject, rootLayer);
		// Layer 11 is the collision and label layer, and it is applied again after the recursive
		// root layer so the collider keeps it.
		CUtilities.SetLayerRecursively(m_collisionObject, 11);

		m_rootObjectTransform.position = rootPosition;

		//Set the rotation
		setYAngle(m_yangle);

		//Tint colour
		UpdateTintColour();

		//Set Scale
		setScale(theCharacter.GetAppearance().GetScale());
	}

	internal void HasShadows(bool hasShadows) {
		int nCount = m_modelComponents.Count;
		for (int n = 0; n < nCount; ++n) {
			m_modelComponents[n].HasShadows = hasShadows;
		}
	}

	internal void setRootLayer(int layer) {
		m_rootObject.layer = layer;
	}

	private void SetUpModel(CResourceManager resourceManager, CCharacterData theCharacter, string modelName,
		CBGLoadingTask.Priority priority) {

		//Synthesize or create the container object, the player character controller and the first model
		if (m_rootObject == null) {
			//Set the name to make debugging easier
			m_rootObject = new GameObject(modelName);
			m_rootObjectTransform = m_rootObject.transform;

			//Add the character controller
			m_CharacterController = m_rootObject.AddComponent<CharacterController>();
			// Non-player characters keep a zero-size controller; only the player branch below
			// gives it real collision dimensions.
			m_CharacterController.height = 0;
			m_CharacterController.radius = 0;
			m_CharacterController.slopeLimit = 90;
			m_CharacterController.stepOffset = 0.3f;
			// Center is raised slightly so the controller rests just above its origin;
			// UpdateModelOffset later shifts it from this same base value.
			m_CharacterController.center = new Vector3(0, DEFAULT_CHARACTER_CENTER_OFFSET, 0);

			//If we are the player, then use PLAYER_COLLISION_RAD.
			if (m_CharacterType == Assets.Engine.Enums.CHARACTER_TYPE.CHARACTER_TYPE_PLAYER) {
				m_CharacterController.radius = PLAYER_COLLISION_RAD;
				// Capsule of radius 1 with a 0.2 straight section: height = 1*2 + 0.2 = 2.2, so
				// the controller spans the full sphere caps plus the middle.
				m_CharacterController.height = PLAYER_COLLISION_RAD * 2 + PLAYER_COLLISION_HEIGHT;
				// Center is lifted by radius plus half the straight section (0.08 + 1 + 0.1 =
				// 1.18) so the bottom of the capsule sits at the default offset rather than
				// sinking below it.
				m_CharacterController.center = new Vector3(0, DEFAULT_CHARACTER_CENTER_OFFSET + PLAYER_COLLISION_RAD + (PLAYER_COLLISION_HEIGHT * 0.5f), 0);
			}
		}

		if (m_floatyLabelMaster == null) {
			m_floatyLabelMaster = (GameObject)Resources.Load("prefabs/floatyLabelTemplate", typeof(GameObject));
		}

		//Setup our appearance information
		m_modelIDs = new CModelIDs(m_Controller.m_ModelIDTemplateManager);

		//Set up collision and floaty label for everyone but the player
		if (m_CharacterType != Assets.Engine.Enums.CHARACTER_TYPE.CHARACTER_TYPE_PLAYER) {
			//Collider object
			if (m_CharacterType == Assets.Engine.Enums.CHARACTER_TYPE.CHARACTER_TYPE_MOB) {
				m_collisionObject = new GameObject("mob " + theCharacter.m_ServerCharacter_id);
			} else {
				m_collisionObject = new GameObject("opc " + theCharacter.m_ServerCharacter_id);
			}

			m_collisionObject.transform.parent = m_rootObject.transform;
			CUtilities.SetLayerRecursively(m_collisionObject, 11);

			//Create Collider
			Rigidbody body = m_collisionObject.AddComponent<Rigidbody>();
			body.isKinematic = true;

 			m_boxCollider = m_collisionObject.AddComponent<BoxCollider>();
			m_collisionObject.transform.localPosition = new Vector3(0, 0, 0);
			m_boxCollider.center = new Vector3(0, 0.9F, 0);
			m_boxCollider.size = new Vector3(0.75F, 1.8F, 0.75f);
			m_modelExtents = new Bounds();
			m_modelExtents.center = m_boxCollider.center;
			m_modelExtents.size = m_boxCollider.size;

			//Floaty Label
			//Floaty label object. note this and the above design are pretty bad form for the game.
			//The MD3_Model part of the object should not know about the floaty label.
			//The floaty label should be merged to the character controller via rootobject.
			//The game object should handle the hiding entire of the floaty label, this object
			//should handle just what part of the label is visible, ie its own values.
			if (m_floatyLabelObject != null) {
				// A rebuild creates a new label object, so help entries tied to the old one are
				// told first.
				TellAllHelpObjectWasDestroyed();
			}

			m_floatyLabelObject = (GameObject)Object.Instantiate(m_floatyLabelMaster);
			m_floatyLabelObjectTransform = m_floatyLabelObject.transform;
			m_floatyLabelPanel = m_floatyLabelObject.GetComponent<UIPanel>();
			m_floatyLabel = m_floatyLabelObject.GetComponentInChildren<UILabel>();
			m_floatyLabelTransform = m_floatyLabel.transform;
			m_floatyLabel.text = string.Empty;

			//icon
			m_floatyLabelIcon = m_floatyLabelObjectTransform.FindChild("imgCharIcon").gameObject;

			//InferenceStar
			m_floatyLabelStar = m_floatyLabelObjectTransform.FindChild("imgStarIcon").gameObject;

			setFloatyLabelDetails(null);
			
			//I think this relationship is a little bark form. The model contains the label info, but the game attaches it to the tile.
			m_floatyLabelObjectTransform.parent = m_rootObjectTransform;

			float labelScale = m_Controller.GetSettings().GetOverHeadTextScale();
			// 0.2 is added so the label keeps a visible size even when the setting scale is zero.
			m_floatyLabelObjectTransform.localScale = new Vector3(0.2f + labelScale, 0.2f + labelScale, 1.0f);

			// The label sits at the scaled base height times the offset factor, plus the character
			// offset, plus 0.1 of clearance.
			float newYOffset = (theCharacter.m_baseHeight * theCharacter.GetAppearance().GetScale() * m_floatyLabelOffset) + theCharacter.CharacterYOffset + 0.1f;
			setFloatyLabelOffset(newYOffset);

			CUtilities.SetLayerRecursively(m_floatyLabelObject, 11);
			m_floatyLabelObject.SetActive(false);


		}


		m_ResourceManager = resourceManager;
		m_animationManager = m_Controller.GetAnimationManager();

		//if we have a creature skinid, it will override any other appearance stuff we have
		if(theCharacter.GetAppearance().GetCreatureSkinID() > 0) {
			// A creature skin takes the place of the equipment, so the equipment ids are left
			// blank.
			m_modelIDs.MakeBlank();
		} else {
			m_modelIDs.SetEquipment(theCharacter, m_Controller);
		}

		m_modelIDs.SetAppearance(theCharacter.GetAppearance(), m_Controller);

		//Load the new model
		LoadModelFromIDs(priority, theCharacter);

		//Set up alignment offset
		setPrimaryOffset(theCharacter.CharacterYOffset);
	}

	internal void setFloatyLabelOffset(float y) {
		if (m_floatyLabelObject != null) {
			m_floatyLabelObjectTransform.localPosition = new Vector3(0, y, 0);
		}
	}

	internal void setPrimaryOffset(float y) {
		if (m_primaryObject != null) {
			m_primaryObjectTransform.localPosition = new Vector3(0, y, 0);

			//Adjust the box collider
			if (m_boxCollider != null) {
				calculateCollisionBounds();
			}
		}
	}

	internal void UpdateModelOffset(float offset) {
		//Move the center of the character controller up by the surface pitch
		m_CharacterController.center = new Vector3(0, DEFAULT_CHARACTER_CENTER_OFFSET - offset, 0);
	}

	internal void enableBoxCollider(bool enable) {
		if (m_collisionObject != null) {
			m_collisionObject.SetActive(enable);
		}
	}

	//Handle all enabling and disabling within the object itself here
	internal void enableFloatyLabelDetails(CCharacter theCharacter, bool enable) {
		//Handle the icon
		GameObject star = m_floatyLabelIcon;
		// The icon is only rebuilt and toggled when its active state actually changes.
		if (star.activeSelf != enable) {
			setFloatyLabelDetails(theCharacter);
			CUtilities.SetActiveRecursively(star, enable);
		}
	}

	internal void enableFloatyLabelText(CCharacter theCharacter, bool enable) {
		GameObject label = m_floatyLabel.gameObject;
		if (label.activeSelf != enable) {
			setFloatyLabelDetails(theCharacter);
			CUtilities.SetActiveRecursively(label, enable);
		}
	}

	//Set floaty label
	internal void setFloatyLabelDetails(CCharacter theCharacter) {
		if (m_floatyLabelObject == null) {
			return;
		}

		GameObject star = m_floatyLabelStar;
		GameObject icon = m_floatyLabelIcon;
		UISprite starSprite = star.GetComponent<UISprite>();
		UISprite iconSprite = icon.GetComponent<UISprite>();

		if (theCharacter == null) {
			m_floatyLabel.text = string.Empty;
			starSprite.enabled = false;
			iconSprite.enabled = false;
		} else {
			bool showNames = m_Controller.GetSettings().GetShowNames();
			bool showSymbols = m_Controller.GetSettings().GetShowSymbols();

			string name = theCharacter.CharacterData.GetName();
			string profession = theCharacter.CharacterData.m_characterProfession;
			string symbol = string.Empty;
			string powerStar = string.Empty;

			//Set up the local player character to be accessed
			CPlayableCharacter player = null;
			if (CGame.Ready) {
				player = CGame.ThePlayer;
			}

			//If the character is evil or friendly, then set the name colours
			int opinion = 0;
			if (player != null) {
				opinion = theCharacter.GetOpinionOf(player);
			}

			//Here we set the icon
			if (theCharacter.GetCharacterType() == Assets.Engine.Enums.CHARACTER_TYPE.CHARACTER_TYPE_MOB) {
				// Lock status overrides hostility colouring: grey for locked, orange for owned,
				// and otherwise red when the mob is attacking, yellow below 50 opinion, or green.
				TargetLockType targetLock = (TargetLockType)((CNonPlayerCharacter)theCharacter).GetLockStatus();

				//Set the level fo the MOb
				if (!showNames) {
					name = string.Empty;
				} else if (theCharacter.GetLevel() > 0) {
					name = name + " (" + theCharacter.GetLevel() + ")";
				}

				if (targetLock == TargetLockType.TLT_Locked) {
					name = "[808080]" + name + "[-]";
				} else if (targetLock == TargetLockType.TLT_Owned) {
					name = "[FF570D]" + name + "[-]";
				} else {
					bool attackingMe = false;
					if (player != null) {
						// Mobs with an aggro range count as attacking whenever the player is not
						// hidden from them; others only when targeting the player.
						if (((CNonPlayerCharacter)theCharacter).m_aggroRange > 0) {
							attackingMe = !player.IsHiddenFrom((CNonPlayerCharacter)theCharacter);
						} else {
							attackingMe = theCharacter.GetAttackTarget() == player;
						}
					}

					if (attackingMe) {
						name = "[FF0000]" + name + "[-]";
					} else if (opinion < 50) {
						name = "[ffff00]" + name + "[-]";
					} else {
						name = "[00FF00]" + name + "[-]";
					}
				}

				//format profession
				if (!string.IsNullOrEmpty(profession) && showNames == true) {
					profession = "[FFA500]" + profession + "[-]";
				}

				//Set up the inference symbol
				if (CGame.Ready) {
					if (!showSymbols) {
						symbol = string.Empty;
					} else {
						SII_TYPE spt = SII_TYPE.SII_NONE;
						if (((CNonPlayerCharacter)theCharacter).m_basicNPC.m_activeSpawnIconInfo != null) {
							spt = ((CNonPlayerCharacter)theCharacter).m_basicNPC.m_activeSpawnIconInfo.m_type;
						}
						switch (spt) {
							case SII_TYPE.SII_QUEST_GIVER:
							symbol = "map_quest";
							break;
							case SII_TYPE.SII_QUEST_GIVER_NOT_YET:
							symbol = "map_quest_grey";
							break;
							case SII_TYPE.SII_QUEST_ADVANCER:
							symbol = opinion < 50 ? "map_enemy_quest" : "map_quest_advance";
							break;
							case SII_TYPE.SII_TRAINER:
							symbol = "map_trainer";
							break;
							case SII_TYPE.SII_SHOP:
							symbol = "map_vendor";
							break;
							case SII_TYPE.SII_MAIL:
							symbol = "map_mail";
							break;
							case SII_TYPE.SII_BOUNTYBOARD:
							symbol = "map_bountyboard";
							break;
							case SII_TYPE.SII_BOUNTYBOARD_NOT_YET:
							symbol = "map_bountyboard_grey";
							break;
							default:
							break;
						}

						int powerLevel = theCharacter.CharacterData.m_powerLevel;
						if (powerLevel > 0) {
							powerStar = powerLevel.ToString() + "_star";
						}
					}
				}
			} else {
				//Player icons
				if (!string.IsNullOrEmpty(theCharacter.CharacterData.ClanName) && showNames == true) {
					profession = "[8072FF](" + theCharacter.CharacterData.ClanName + ")[-]";
				}

				if (!showSymbols) {
					symbol = string.Empty;
				} else if (((COtherPlayerCharacter)theCharacter).m_lagging) {
					symbol = "charstat_lag";
				} else if (((COtherPlayerCharacter)theCharacter).m_connectionToPlayer == HW_PC_CONNECTION_TO_PLAYER.HW_PC_CONNECTION_TO_PLAYER_PARTY) {
					symbol = "map_ingroup";
				} else if (((COtherPlayerCharacter)theCharacter).m_connectionToPlayer == HW_PC_CONNECTION_TO_PLAYER.HW_PC_CONNECTION_TO_PLAYER_FRIEND) {
					symbol = "map_friend";
				}
			}

			float newYOffset = 0.0f;
			float newXOffset = 0.0f;
			float newXStarOffset = 0.0f;
			if (showNames) {
				//Offset the sprites depeding if there is a star and a symbol
				if (!string.IsNullOrEmpty(symbol) && !string.IsNullOrEmpty(powerStar)) {
					// When a symbol and a star both show, they are pushed 0.5 to each side so they
					// do not overlap.
					newXOffset = -0.5f;
					newXStarOffset = 0.5f;
				}

				//Set up the text objects
				if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(profession)) {
					// Two text lines lift the icons twice as high as one line, 1.7 against 0.85.
					newYOffset = 1.7f;
					m_floatyLabel.text = profession + "\n" + name;
				} else if (!string.IsNullOrEmpty(name)) {
					newYOffset = 0.85f;
					m_floatyLabel.text = name;
				} else if (!string.IsNullOrEmpty(profession)) {
					newYOffset = 0.85f;
					m_floatyLabel.text = profession;
				} else {
					m_floatyLabel.text = string.Empty;
				}
			} else {
				m_floatyLabel.text = string.Empty;
			}

			//Set up the power star
			if (!string.IsNullOrEmpty(powerStar) && showNames == true) {
				starSprite.enabled = true;
				star.transform.localPosition = new Vector3(newXOffset, newYOffset, 0);
				starSprite.spriteName = powerStar;
			} else {
				starSprite.enabled = false;
			}

			//Set up the player type icon
			if (!string.IsNullOrEmpty(symbol)) {
				iconSprite.enabled = true;
				icon.transform.localPosition = new Vector3(newXStarOffset, newYOffset, 0);
				iconSprite.spriteName = symbol;
			} else {
				iconSprite.enabled = false;
			}
		}

		checkFloatylabelSize();
	}

	//Set floaty label
	internal void RefreshFloatyLabel(CCharacter theCharacter) {
		if (m_floatyLabelObject == null) {
			return;
		}
		bool showNames = m_Controller.GetSettings().GetShowNames();

		string name = theCharacter.CharacterData.GetName();
		string profession = theCharacter.CharacterData.m_characterProfession;

		//Set up the local player character to be accessed
		CPlayableCharacter player = null;
		if (CGame.Ready) {
			player = CGame.ThePlayer;
		}

		//If the character is evil or friendly, then set the name colours
		int opinion = 0;
		if (player != null) {
			opinion = theCharacter.GetOpinionOf(player);
		}

		//Here we set the icon
		if (theCharacter.GetCharacterType() == Assets.Engine.Enums.CHARACTER_TYPE.CHARACTER_TYPE_MOB) {
			TargetLockType targetLock = (TargetLockType)((CNonPlayerCharacter)theCharacter).GetLockStatus();

			//Set the level fo the MOb
			if (!showNames) {
				name = string.Empty;
			} else if (theCharacter.GetLevel() > 0) {
				name = name + " (" + theCharacter.GetLevel() + ")";
			}

			if (targetLock == TargetLockType.TLT_Locked) {
				name = "[808080]" + name + "[-]";
			} else if (targetLock == TargetLockType.TLT_Owned) {
				name = "[FF570D]" + name + "[-]";
			} else {
				bool attackingMe = false;
				if (player != null) {
					if (((CNonPlayerCharacter)theCharacter).m_aggroRange > 0) {
						attackingMe = !player.IsHiddenFrom((CNonPlayerCharacter)theCharacter);
					} else {
						attackingMe = theCharacter.GetAttackTarget() == player;
					}
				}

				if (attackingMe) {
					name = "[FF0000]" + name + "[-]";
				} else if (opinion < 50) {
					name = "[ffff00]" + name + "[-]";
				} else {
					name = "[00FF00]" + name + "[-]";
				}
			}

			//format profession
			if (!string.IsNullOrEmpty(profession) && showNames == true) {
				profession = "[FFA500]" + profession + "[-]";
			}
		}

		//Set up the text objects
		if (showNames) {
			if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(profession)) {
				m_floatyLabel.text = profession + "\n" + name;
			} else if (!string.IsNullOrEmpty(name)) {
				m_floatyLabel.text = name;
			} else if (!string.IsNullOrEmpty(profession)) {
				m_floatyLabel.text = profession;
			} else {
				m_floatyLabel.text = string.Empty;
			}
		} else {
			m_floatyLabel.text = string.Empty;
		}
	}

	//Used for toggling the hiding of armour or weapons
	internal void SetHiddenOnPartsOfType(bool newVal, int slotType) {
		int nMCount = m_modelComponents.Count;
		for (int n = 0; n < nMCount; ++n) {
			ModelComponent component = m_modelComponents[n];
			if (component != null && ((int)component.m_slotType == slotType)) {
				component.AlwaysHidden = newVal;
			}
		}
	}

	internal void SetHiddenOnAllParts(bool newVal, bool mainHidden, bool offhandHidden) {
		int nCCount = m_modelComponents.Count;
		for (int n = 0; n < nCCount; ++n) {
			ModelComponent component = m_modelComponents[n];
			if (component != null) {
				if (!newVal) {
					if (component.m_slotType == CInventory.EQUIP_SLOT.SLOT_MAIN_HAND && mainHidden
						|| component.m_slotType == CInventory.EQUIP_SLOT.SLOT_OFFHAND && offhandHidden) {

						component.AlwaysHidden = true;
					} else {
						component.AlwaysHidden = false;
					}
				} else {
					component.AlwaysHidden = true;
				}
			}
		}

		int nPCount = m_ParticleAttachments.Count;
		for (int n = 0; n < nPCount; ++n) {
			CParticleAttachment attachment = m_ParticleAttachments[n];
			if (!newVal) {
				if (attachment.m_ParticleTemplate.m_slot == CInventory.EQUIP_SLOT.SLOT_MAIN_HAND && mainHidden
					|| attachment.m_ParticleTemplate.m_slot == CInventory.EQUIP_SLOT.SLOT_OFFHAND && offhandHidden) {

					attachment.m_Emitter.TempInvisible = true;
				} else {
					attachment.m_Emitter.TempInvisible = false;
				}
			} else {
				attachment.m_Emitter.TempInvisible = true;
			}

		}

	}

	//Scale this bad boy!
	internal void setScale(float scale) {
		if (m_primaryObject != null) {
			m_primaryObjectTransform.localScale = new Vector3(scale, scale, scale);

			//Readjust the selection bounds if we have one
			if (m_boxCollider != null) {
				calculateCollisionBounds();
			}
		}
	}

	private void calculateCollisionBounds() {
		//Adjust the selection bounds. Size will be a zero vector until the model loads
		if (m_modelExtents.size.x > 0) {
			// Extents are scaled by the x scale only, which assumes setScale keeps the primary
			// object uniformly scaled.
			Vector3 startCenter = (m_modelExtents.center * m_primaryObjectTransform.localScale.x) + m_primaryObjectTransform.localPosition;
			Vector3 scaledSize = m_modelExtents.size * m_primaryObjectTransform.localScale.x;
			// Each side is clamped to at least 1.5 so small models still get a box large enough to
			// select.
			m_boxCollider.size = new Vector3(Mathf.Max(scaledSize.x, 1.5f), Mathf.Max(scaledSize.y, 1.5f), Mathf.Max(scaledSize.z, 1.5f));
			// The center is raised to at least half the height so the box never reaches below the
			// root, e.g. a 1.5 high box gets a center y of at least 0.75.
			if (startCenter.y < (m_boxCollider.size.y * 0.5f)) {
				startCenter.y = (m_boxCollider.size.y * 0.5f);
			}
			m_boxCollider.center = startCenter;
		}
	}

	//Scale this bad boy!
	internal void setRootScale(float scale) {
		if (m_rootObject != null) {
			m_rootObjectTransform.localScale = new Vector3(scale, scale, scale);
		}
	}

	internal void checkFloatylabelSize() {

		// NGUI may reset the label scale, so anything larger than 0.05 is forced back to 1/28.
		if (m_floatyLabelTransform.localScale.x > 0.05) {
			m_floatyLabelTransform.localScale = new Vector3(1.0f / 28.0f, 1.0f / 28.0f, 0.0f);
		}
	}

	//Set it to always face the camera
	internal void setFloatyLabelAngle(CGame game) {
		if (m_floatyLabelObject != null) {
			bool oldState = m_floatyLabelObject.activeInHierarchy;

			if (!game.showingConversation()) {
				bool deactivate = false;
				// The z of the screen point is the depth in front of the camera, so this measures
				// distance along the view direction rather than straight-line distance.
				float dist = game.m_gameCamera.WorldToScreenPoint(m_floatyLabelObjectTransform.position).z;
				if (dist > HW_NPC_NAME_DRAWING_DISTANCE || dist < HW_NPC_NAME_MIN_DRAWING_DISTANCE) {
					deactivate = true;
				} else {
					float opacity = 1.0f;
					// Names fade out over the last 5 units before the 22.5 cutoff, e.g. at 20 the
					// opacity is 1 - (20 - 17.5) / 5 = 0.5.
					if (dist >= 17.5f) {
						opacity = 1.0f - ((dist - 17.5f) / HW_NAME_FADEOUT_PORTION_OF_MAX_DIST);
					} else if (dist <= 3f) {
						opacity = 1.0f - ((3f - dist) / HW_NAME_FADEOUT_BEFORE_MIN_DIST);
					}

					//Tiny fadings when its a mob are thought hard on the graphics
					if (Mathf.Abs(m_floatyLabelPanel.alpha - opacity) > 0.05 || Mathf.Abs(opacity - 1.0f) < 0.05) {
						m_floatyLabelPanel.alpha = opacity; //Should update the alpha
					}
				}

				if (!deactivate) {
					// Active state only changes when the requested state differs from the current
					// one, which avoids calling SetActive every frame.
					if (m_floatyLabelActive != oldState) {
						m_floatyLabelObject.SetActive(m_floatyLabelActive);
					}

					// The root is already rotated by m_yangle, so that angle is subtracted locally
					// to keep the label facing the camera.
					m_floatyLabelObjectTransform.localEulerAngles = new Vector3(game.m_gameCameraHolder.localEulerAngles.x, game.m_gameCameraHolder.localEulerAngles.y - m_yangle, 0);
					checkFloatylabelSize();
				} else if (oldState) {
					m_floatyLabelObject.SetActive(false);
				}
			} else if (oldState) {
				m_floatyLabelObject.SetActive(false);
			}
		}
	}

	public void attachAnimation(AnimationClip animationClip) {
		if (animationClip == null) {
			CUtilities.logDebug("no clip");
		}

		if (m_primaryObject != null) {
			m_primaryObject.animation.AddClip(animationClip, animationClip.name);
		}
	}

	public void setAnimation(AnimationClip anim) {
		setAnimation(anim, null);
	}

	internal void ClearCurrentAnim() {
		cur_animation = null;
	}

	public void setAnimation(AnimationClip anim, AnimationClip queuedAnimation) {
		// A clip must be attached to the Animation component before it can be played by name.
		checkAnimationLoaded(anim);

		// With no current animation this plays directly, because there is nothing to blend from;
		// later changes cross-fade instead.
		if (cur_animation == null) {
			setAnimation(anim.name);
		} else {
			crossFadeAnimation(anim.name);
			if (queuedAnimation != null) {
				checkAnimationLoaded(queuedAnimation);
				queueCrossFadeAnimation(queuedAnimation.name);
			}
		}
		cur_animation = anim;
	}

	private void checkAnimationLoaded(AnimationClip anim) {

		bool found = false;
		int nCount = m_animations.Count;
		for (int i = 0; i < nCount; ++i) {
			if (m_animations[i] == anim) {
				found = true;
				break;
			}
		}

		//If the clip isn't here, add it and then bind it to the model.
		if (!found) {
			attachAnimation(anim);
			m_animations.Add(anim);
		}
	}

	public bool isAnimationComplete() {
		return !isPlaying();
	}

	public Vector3 setPosition(Vector3 position) {
		//Set the characters actual position, raised above the ground
		m_rootObjectTransform.position = new Vector3(position.x, 100, position.z);

		//Move it down to the ground
		m_CharacterController.Move(new Vector3(0f, -400f, 0f));

		//Bit of convenience if you actually wanted to keep an eye on where the model is
		return m_rootObjectTransform.position;
	}

	//Same as above but with position
	public Vector3 translate(Vector3 position) {
		// A grounded character with no horizontal motion is not moved, which stops a purely
		// vertical push from doing anything.
		if (m_CharacterController.isGrounded == false || C3DMath.Magnitude2DSquared(position) > 0f) {
			m_CharacterController.Move(position);
		}

		//Bit of convenience if you actually wanted to see it
		return m_rootObjectTransform.position;
	}

	public void setLayer(int layer) {
		m_rootObject.layer = layer;
		CUtilities.SetLayerRecursively(m_primaryObject, layer);
		int nPCount = m_ParticleAttachments.Count;
		for (int i = 0; i < nPCount; i++) {
			m_ParticleAttachments[i].m_Emitter.EmitterObject.layer = layer;
		}
	}

	//Set the angle
	internal void setYAngle(float yAngle) {
		m_yangle = yAngle;
		m_rootObjectTransform.rotation = Quaternion.AngleAxis(yAngle, Vector3.up);
	}

	//Set the angle
	internal void setZAngle(float zAngle) {
		m_rootObjectTransform.rotation = Quaternion.AngleAxis(zAngle, Vector3.forward);
	}

	//Load the model from a set of ID's, it will synthesize the full model:
	private void LoadModelFromIDs(CBGLoadingTask.Priority priority, CCharacterData theCharacter) {
		LoadModelWithOwnID(priority, theCharacter);

		m_updatingWhenOffcreen = false;
	}

	//This is split here so the CEquipment setEquipmentVisual can call it directly
	internal void LoadModelWithOwnID(CBGLoadingTask.Priority priority, CCharacterData theCharacter) {
		clearParticleAttachments();

		//Are we changing rig's?
		int modelRigID = m_modelIDs.GetRigID();

		CFileNameIDStorage animationInfo = m_animationManager.GetRigAnimationInfoForID(modelRigID);
		// A rig change makes the old primary object and its bones unusable, so they are destroyed
		// and the root transform is reset before the new rig is instantiated.
		if (m_currentRigID != modelRigID) {
			DestroyGameObjects(false);

			//Reparent this object
			m_rootObjectTransform.parent = null;
			m_rootObjectTransform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
			m_rootObjectTransform.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
			m_rootObjectTransform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

			//Clear the animations, they belong to the old rig
			this.m_animations.Clear();
			cur_animation = null;
		}

		if (animationInfo != null) {
			// The old rig reference is released before the new one is added, so the resource
			// manager count for the old rig goes down.
			if (m_characterRig == null || m_characterRig.GetRigID() != modelRigID) {
				//Unassign our old rig
				if (m_characterRig != null) {
					m_ResourceManager.RemoveReference(m_characterRig);
					m_characterRig = null;
				} else {
					m_characterRig = null;
				}

				m_characterRig = m_ResourceManager.AddRigResource(animationInfo.m_fileName, modelRigID, theCharacter);
			}
		}

		//Set up the rig
		if (m_characterRig != null) {
			m_characterRig.SetRigID(modelRigID);
			GameObject rigObject = m_characterRig.getRigObject();

			if (rigObject != null) {
				//If we don't have a placeholder instantiate it
				if (m_primaryObject == null) {
					m_primaryObject = (GameObject)Object.Instantiate(rigObject);
					m_primaryObjectTransform = m_primaryObject.transform;
					m_primaryObjectTransform.parent = m_rootObjectTransform; //Now we have to reset the transform basis manually after creation
					m_primaryObject.name = "Primary Object";

					m_primaryBones = m_primaryObject.GetComponentsInChildren<Transform>();
				}
			} else {
				// The method returns before m_currentRigID is updated, so the next load tries the
				// rig change again.
				CUtilities.logDebug("can't find template");
				return;
			}
		}

		m_currentRigID = modelRigID;
		m_particleTemplates.Clear();

		//Model
		List<CBodyPartData> bodyParts = m_modelIDs.SetUpMeshDataForIDs();
		// Returning here leaves any old components unmarked, so they are kept rather than
		// destroyed.
		if (bodyParts == null) {
			return;
		}

		//Mark everytihng as can destroy
		int nNumParts = m_modelComponents.Count;
		for (int n = 0; n < nNumParts; ++n) {
			m_modelComponents[n].m_canDestroy = true;
		}

		int nBodyPartSize = bodyParts.Count;
		for (int nBodyPart = 0; nBodyPart < nBodyPartSize; ++nBodyPart) {
			CBodyPartData bodyPart = bodyParts[nBodyPart];
			List<CMeshData> meshDatas = bodyPart.GetMeshData();
			int nMDCount = meshDatas.Count;
			for (int n = 0; n < nMDCount; ++n) {
				m_modelComponents.Add(new ModelComponent(this, m_ResourceManager, meshDatas[n], m_characterRig, priority));
				m_bMeshExists = true;
			}

			int nParticleCount = bodyPart.m_modelIDTemplate.m_particleComponents.Count;
			for (int n = 0; n < nParticleCount; ++n)
				m_particleTemplates.Add(bodyPart.m_modelIDTemplate.m_particleComponents[n]);
		}
		bodyParts.Clear();    //I don't think this being re-created is necessary, but its cleaner

		checkDownloadComplete();
	}

	internal CCharacterRig GetRig() {
		return m_characterRig;
	}

	internal AnimationClip GetAnim(int animationNumber, int animationSet) {
		if (m_characterRig != null) {
			return m_characterRig.GetAnimation(animationNumber, animationSet);
		} else {
			return null;
		}
	}

	internal void setLabel(string label) {
		m_rootObject.name = label;
	}

	internal bool GetAnimAvailable(BASIC_ANIMATIONS animation, int animationSet) {
		bool available = false;

		if (m_characterRig != null) {
			available = m_characterRig.GetAnimationAvailable((int)animation, animationSet);
		}

		return available;
	}

	internal bool GetAnimAvailableForSubtype(BASIC_ANIMATIONS animation, int animationSet) {
		bool available = false;

		if (m_characterRig != null) {
			available = m_characterRig.Animations.AnimationAvailableForSubtype((int)animation, animationSet);
		}

		return available;
	}

	//Search a bone
	public Transform SearchForBone(string name) {
		if (m_primaryObject != null) {
			return SearchHierarchyForBone(m_primaryObjectTransform, name);
		} else {
			return null;
		}
	}

	public Transform SearchHierarchyForBone(Transform current, string name) {
		if (current.name == name) {
			return current;
		}

		int nChildCount = current.childCount;
		for (int n = 0; n < nChildCount; ++n) {
			Transform found = SearchHierarchyForBone(current.GetChild(n), name);
			if (found != null) {
				return found;
			}
		}

		return null;
	}

	//Copy SMR 
	public GameObject CopySMRenderer(ModelComponent modelComponent) {
		//Setup
		if (m_primaryObject == null) {
			CUtilities.logDebug("Target null");
		}

		//First create a copy of the object
		GameObject newObj = new GameObject("Merged Geometry: " + modelComponent.m_meshTemplate.m_ResourceFilename);

		newObj.transform.parent = m_primaryObjectTransform;
		newObj.layer = m_primaryObject.layer;
		newObj.transform.localRotation = Quaternion.identity;
		newObj.transform.localScale = Vector3.one;
		newObj.transform.localPosition = Vector3.zero;

		//Create the objects
		SkinnedMeshRenderer meshRenderer = newObj.AddComponent<SkinnedMeshRenderer>();

		meshRenderer.sharedMesh = modelComponent.m_meshTemplate.m_renderer.sharedMesh;
		meshRenderer.material = modelComponent.m_material;

		RigBoneLookups boneLookups = modelComponent.m_meshTemplate.getBoneLookups(m_characterRig.m_ResourceFilename);

		Transform[] boneTransforms = new Transform[boneLookups.m_boneLookups.Length];
		for (int n = 0; n < boneLookups.m_boneLookups.Length; ++n) {
			// Bone indices are into m_primaryBones, which is only valid for the rig the primary
			// object was created from.
			boneTransforms[n] = m_primaryBones[boneLookups.m_boneLookups[n]].transform;
		}

		meshRenderer.bones = boneTransforms;


		return newObj;
	}

	//Play an animation
	public void setAnimation(string animation) {
		m_animationFilename = animation;
		if (m_primaryObject != null) {
			m_primaryObject.animation.Play(animation);
			checkCullingTypeSet();
		}
	}

	private void checkCullingTypeSet() {
		//Complicated way of saying "Check if you can see me"
		if (!m_renderAnimationSet) {
			this.checkIsVisible();
			if (this.m_visible) {
				m_renderAnimationSet = true;
				m_primaryObject.animation.cullingType = AnimationCullingType.BasedOnRenderers;
			}
		}
	}

	public void SetToAlwaysAnimate() {
		if (m_primaryObject != null) {
			m_renderAnimationSet = true;
			m_primaryObject.animation.cullingType = AnimationCullingType.AlwaysAnimate;
		}
	}

	public void AllowToCheckCullType() {
		m_renderAnimationSet = false;
	}

	public void crossFadeAnimation(string animation) {
		if (m_primaryObject != null) {
			m_primaryObject.animation.CrossFade(animation);
		}
		m_animationFilename = animation;

		//Animations don't show up when the camera switches, check the culling type.
		checkCullingTypeSet();
	}

	public void queueCrossFadeAnimation(string animation) {
		if (m_primaryObject != null) {
			m_primaryObject.animation.CrossFadeQueued(animation);
		}

		checkCullingTypeSet();
	}

	public void blendAnimation(string animation) {
		m_animationFilename = animation;
		if (m_primaryObject != null) {
			m_primaryObject.animation.Blend(animation);
		}
		checkCullingTypeSet();
	}

	//Normalized
	internal float GetCurrentAnimationProgress() {
		// An empty filename means no animation has been set yet, so there is no state to read.
		if (m_animationFilename.Length == 0 || m_primaryObject == null) {
			return 0;
		}

		// The modulo keeps the progress of looping clips within 0..1, e.g. a normalizedTime of 2.3
		// gives 0.3.
		return m_primaryObject.animation[m_animationFilename].normalizedTime % 1;
	}

	internal void SetCurrentAnimationProgress(float normalizedTime) {
		if (m_animationFilename.Length == 0 || m_primaryObject == null) {
			return;
		}

		m_primaryObject.animation[m_animationFilename].normalizedTime = normalizedTime;
	}

	internal float GetCurrentAnimationLength() {
		if (m_animationFilename.Length == 0 || m_primaryObject == null) {
			return 0;
		}

		return m_primaryObject.animation[m_animationFilename].length;
	}

	internal bool isPlaying() {
		if (m_primaryObject != null) {
			return m_primaryObject.animation.IsPlaying(m_animationFilename);
		} else {
			return false;
		}
	}

	internal void checkDownloadComplete() {
		bool complete = true;

		int nModelComponentCount = m_modelComponents.Count;
		for (int n = 0; n < nModelComponentCount; ++n) {
			m_modelComponents[n].checkComplete();

			if (!m_modelComponents[n].m_finishedDownload) {
				complete = false;
			}
		}

		if (complete && m_primaryObject != null) {
			// This runs backwards so Remove does not shift entries that have not been visited yet.
			for (int n = m_modelComponents.Count - 1; n >= 0; --n) {
				ModelComponent component = m_modelComponents[n];
				// Components flagged before a reload are the old ones; they are destroyed only
				// after every new component has finished downloading, so the character never shows
				// up empty part way through.
				if (component.m_canDestroy) {
					component.destroy();
					m_modelComponents.Remove(component);
				} else {
					// New components stay hidden until the whole set is complete, then they are
					// all shown together.
					component.Hidden = false;
				}
			}

			//Set up default visibility
			if (m_boxCollider != null && !m_usingDefaultSize) {
				setSelectionSize();
			}

			m_isFullyLoaded = true;
		}
	}

	private void setSelectionSize() {
		Bounds newBounds = new Bounds();
		bool firstPart = false;
		int nModelComponents = m_modelComponents.Count;
		for (int n = 0; n < nModelComponents; ++n) {
			ModelComponent modelComponent = m_modelComponents[n];
			if (modelComponent != null && modelComponent.m_renderer != null) {
				Bounds newPart = modelComponent.m_renderer.localBounds;
				newPart.center = newPart.center;

				// The first part seeds the bounds directly, because encapsulating into an empty
				// Bounds would also include the origin.
				if (firstPart) { //Merge objects in
					newBounds.Encapsulate(newPart);
				} else {
					newBounds.center = newPart.center;
					newBounds.size = newPart.size;
					firstPart = true;
				}
			}
		}

		if (firstPart) {
			m_modelExtents.center = newBounds.center;
			m_modelExtents.size = newBounds.size;
		} else {
			// With no renderer bounds the extents are zeroed, so calculateCollisionBounds leaves
			// the collider alone and setDefaultSelectionSize may size it.
			m_modelExtents.size = Vector3.zero;
			m_usingDefaultSize = true;
		}

		// This rig always falls back to the default selection size, whatever its mesh bounds are.
		if (m_currentRigID == 15024) {
			m_modelExtents.size = Vector3.zero;
			m_usingDefaultSize = true;
		}
		calculateCollisionBounds();
	}

	internal GameObject getSoundObject() {
		return m_rootObject;
	}

	//Single frame update function made for emitters. If we have any blank emitters, always make them visible.
	internal void update(Vector3 parentpos, float scale) {
		// Download completion is polled at most once every 0.1 of update-loop time while loading,
		// rather than every frame.
		if (!m_isFullyLoaded && CController.m_UpdateLoopStart - m_lastLoadedCheck > 0.1) {
			m_lastLoadedCheck = CController.m_UpdateLoopStart;
			checkDownloadComplete();
		}

		//Don't do display graphical updates if we are off screen or too hidden.
		checkIsVisible();

		//Does a character mesh need updating when off camera?
		CheckBoundUpdating();

		// A loaded model with no components counts as visible, so particles on such models are
		// shown.
		if (m_modelComponents.Count == 0 && m_isFullyLoaded) {
			m_visible = true;
		}
		bool active = m_isFullyLoaded && (this.CameraAlpha > 0.5f && m_visible);

		int nNumAttachments = m_ParticleAttachments.Count;
		for (int nAttachment = 0; nAttachment < nNumAttachments; ++nAttachment) {
			CParticleAttachment attachment = m_ParticleAttachments[nAttachment];
			if (!attachment.m_ParticleTemplate.m_orientateToBones) {
				BONE_POSITION pos1 = attachment.m_ParticleTemplate.m_attachBone1;
				Vector3 midvec = parentpos;
				if (pos1 == BONE_POSITION.BONE_POSITION_NONE) {
					// Without a bone, the emitter sits at half the given scale above the parent
					// position.
					midvec = parentpos + new Vector3(0.0f, (scale / 2.0f), 0.0f);
				} else if (pos1 == BONE_POSITION.BONE_POSITION_GROUND) {
					midvec = parentpos;
				} else if (attachment.dummy1 != null) {
					Vector3 bonePos = attachment.dummy1.transform.position;

					BONE_POSITION pos2 = attachment.m_ParticleTemplate.m_attachBone2;
					if (pos2 == BONE_POSITION.BONE_POSITION_NONE) {
						midvec = bonePos;
					} else if (pos2 == BONE_POSITION.BONE_POSITION_GROUND) {
						midvec = (bonePos + parentpos) / 2.0f;
					} else {
						//Should be on a bone here at end
						midvec = (bonePos + attachment.dummy2.transform.position) / 2.0f;
					}
				}

				if (attachment != null && attachment.m_Emitter.EmitterObject != null) {
					attachment.m_Emitter.EmitterObject.transform.position = midvec;
				}
			}


			//This involves shoddy looking behaviour, in order for the particles not to pop on and off (this is mostly used for creature
			//Particles) it might be more intelligent to catagorize creature particles in a special group which can be culled.
			//Currently culling all particles on a dynamic model has reduced the draw time drastically, but has caused creatures to disappear when they get far away
			if (m_canSeeParticles != active) {
				attachment.m_Emitter.Visible = (active);
			}
		}

		m_canSeeParticles = active;
	}

	private void CheckBoundUpdating() {
		// updateWhenOffscreen follows visibility, and the renderer search runs only when that
		// state changes.
		if (this.m_updatingWhenOffcreen != m_visible && m_rootObject != null) {
			SkinnedMeshRenderer[] skinnedMeshRenderers = m_rootObject.GetComponentsInChildren<SkinnedMeshRenderer>(); //Try not to do this every loop, possible perf hit
			int nCount = skinnedMeshRenderers.Length;
			for (int i = 0; i < nCount; ++i) {
				SkinnedMeshRenderer rendComp = skinnedMeshRenderers[i];
				if (rendComp != null) {
					rendComp.updateWhenOffscreen = (m_visible);
				}
			}
			m_updatingWhenOffcreen = m_visible;
		}
	}

	internal void checkIsVisible() {
		m_visible = false;
		int nComponents = m_modelComponents.Count;
		for (int n = 0; n < nComponents; ++n) {
			if (m_modelComponents[n] != null && m_modelComponents[n].isVisible) {
				m_visible = true;
				break;
			}
		}
	}

	//Set particles to fly with everything else for TPR inds
	internal void SetHiddenParticlesAttachedToSlot(int slot, bool hidden) {
		int nAttachmentCount = m_ParticleAttachments.Count;
		for (int n = 0; n < nAttachmentCount; ++n) {
			if ((int)m_ParticleAttachments[n].m_ParticleTemplate.m_slot == slot) {
				m_ParticleAttachments[n].m_Emitter.TempInvisible = hidden;
			}
		}
	}

	internal void clearParticleAttachments() {
		int nCount = m_ParticleAttachments.Count;
		for (int n = 0; n < nCount; ++n) {
			Object.Destroy(m_ParticleAttachments[n].m_Emitter.EmitterObject);
		}

		m_ParticleAttachments.Clear();
	}

	internal void addParticle(CParticleAttachment attachment) {
		//Set the Particle Layer to be the same as the object layer
		CUtilities.SetLayerRecursively(attachment.m_Emitter.EmitterObject, m_rootObject.layer);
		m_ParticleAttachments.Add(attachment);
		attachment.m_Emitter.Visible = m_canSeeParticles;
	}

	List<HelpInfo> m_activeHelpInfo = new List<HelpInfo>();

	public void AddNewHelpInfo(HelpInfo newHelp) {
		m_activeHelpInfo.Add(newHelp);
	}

	public void RemoveHelpInfo(HelpInfo oldHelp) {
		m_activeHelpInfo.Remove(oldHelp);
	}

	public GameObject HelpGameObject {
		get {
			return m_helpObject;
		}
		set {
			m_helpObject = value;
		}
	}

	internal void TellAllHelpObjectWasDestroyed() {
		// This walks backwards and lets each helper be told about the destruction before the list
		// is cleared.
		for (int n = m_activeHelpInfo.Count - 1; n >= 0; --n) {
			HelpInfo displayer = m_activeHelpInfo[n];
			if (displayer != null) {
				displayer.OwnerObjectDestroyed(this);
				m_activeHelpInfo[n] = null; //clear this list (this shouldn't be needed as the list will be cleared for free)
			}
		}

		m_activeHelpInfo.Clear();
	}

	internal void setDefaultSelectionSize(float selectionRadius, float selectionHeight) {
		m_defaultSelectionHeight = selectionHeight;
		// A zero radius removes selection collision entirely, and later collider updates are
		// skipped because m_boxCollider becomes null.
		if (selectionRadius == 0) {
			Object.Destroy(m_collisionObject);
			m_collisionObject = null;
			m_boxCollider = null;
			m_usingDefaultSize = true;
		} else if (m_modelExtents.size.x == 0 || m_usingDefaultSize) {
			m_boxCollider.center = new Vector3(0.0f, m_defaultSelectionHeight / 2, 0.0f);
			m_boxCollider.size = new Vector3(selectionRadius * 2, m_defaultSelectionHeight, selectionRadius * 2);
		}
	}
}
