/*
 * Shows which action the action button will perform on the current selection and forwards its
 * presses to the game. SetActionMode turns the game's selected-opinion value into a Mode. SetMode
 * then shows the single matching icon and tells GameHUD to show or hide the target display, while
 * ActionInUse swaps the normal and active backgrounds. Awake must run before Start, since Start's
 * SetMode(None) already calls into the HUD.
 */
using Assets.Engine.Enums;
using UnityEngine;

namespace Assets.Main.HUD
{
    class HUDActionButton : MonoBehaviour
    {
        private GameHUD hud;

        [SerializeField]
        private GameObject talkImage;
        [SerializeField]
        private GameObject attackImage;
        [SerializeField]
        private GameObject inspectImage;
        [SerializeField]
        private GameObject pickupImage;
        [SerializeField]
        private GameObject background;
        [SerializeField]
        private GameObject backgroundActive;
        [SerializeField]
        private GameObject highlight;

        /// <summary>
        /// Mode last applied by SetMode.
        /// </summary>
        internal Mode currentMode;
        internal bool locked;

        internal enum Mode
        {
            None,
            Attack,
            Talk,
            Inspect,
            Pickup
        }

        private void Awake()
        {
            // Must be non-null by Start, because SetMode calls into the HUD.
            hud = CGame.GameHUD;
        }

    	// Use this for initialization
    	void Start ()
        {
            SetMode(Mode.None);
            ActionInUse(false);
            Highlight(false);
    	}

        // Highlight - to be used for the newbie tutorial
        internal void Highlight(bool highlighted)
        {
            highlight.SetActive(highlighted);
            highlight.GetComponent<UITweener>().ResetToBeginning();      // Hack to get the UITween to play
        }

        /// <summary>
        /// The action button is pressed.
        /// </summary>
        public void Pressed()
        {
            CGame.Instance.ActionPressed();
        }

        /// <summary>
        /// Maps the selected opinion: -5 gives Inspect, -10 Pickup, -1 None, and any other value
        /// below 50 gives Attack. At 50 or above, the button shows Talk only if the player's target
        /// has an actor with a conversation id of 0 or more, and None otherwise. For example, 30
        /// gives Attack, and 70 without a conversation gives None.
        /// </summary>
        internal void SetActionMode()
        {
            int selectedOpinion = CGame.Instance.GetSelectedOpinion();
            
            if (selectedOpinion == -5)
            {
                SetMode(Mode.Inspect);
                return;
            }
            if (selectedOpinion == -10)
            {
                SetMode(Mode.Pickup);
                return;
            }

            if (selectedOpinion == -1)
            {
                SetMode(Mode.None);
                return;
            }

            if (selectedOpinion < 50)
            {
                SetMode(Mode.Attack);
            }
            else
            {
                bool talkable = false;

                CCharacter target = null;
                CPlayableCharacter player = CGame.Instance.GetPlayer();
                if (player!=null)
                {
                    target = player.GetCharacterTarget();
                }
                
                // The target and its model controller may both be missing; either one leaves
                // talkable false.
                if (target != null && target.GetModelController() != null)
                {
                    CActor actor = target.GetModelController().m_Actor;
                    if (actor != null && actor.m_conversation_id >= 0)
                        talkable = true;
                }

                if (talkable == true)
                {
                    SetMode(Mode.Talk);
                }
                else
                {
                    SetMode(Mode.None);
                }
            }
        }

        /// <summary>
        /// Exactly one background is active: true shows backgroundActive, false shows background.
        /// </summary>
        internal void ActionInUse(bool enabled)
        {
            background.SetActive(!enabled);
            backgroundActive.SetActive(enabled);
        }

        private void SetMode(Mode newMode)
        {
            // All icons are cleared first, so at most one stays visible after the switch.
            talkImage.SetActive(false);
            attackImage.SetActive(false);
            inspectImage.SetActive(false);
            pickupImage.SetActive(false);

            GameObject activeGO = null;

            switch (newMode)
            {
                case Mode.None:
                default:
                    break;
                case Mode.Attack:
                    activeGO = attackImage;
                    break;
                case Mode.Pickup:
                    activeGO = pickupImage;
                    break;
                case Mode.Inspect:
                    activeGO = inspectImage;
                    break;
                case Mode.Talk:
                    activeGO = talkImage;
                    break;
            }

            // None, and any mode without a case, hides the target display; a mode with an icon
            // shows it.
            if (activeGO == null)
            {
                // Turn off combat indicator
                hud.ActivateTargetDisplay(false);
            }
            else
            {
                activeGO.SetActive(true);
                // Turn ON combat indicator after action button image is set
                hud.ActivateTargetDisplay(true);
            }
            
            currentMode = newMode;
        }
    }
}
