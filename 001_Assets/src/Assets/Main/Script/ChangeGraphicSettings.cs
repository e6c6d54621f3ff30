/*
 * Shows three graphics checkboxes (low memory, player impostors, graphic impostors) with the
 * controller's current settings and decides what happens when the player edits them. The
 * constructor snapshots the settings once and copies them onto the toggles. Apply and page-leave
 * calls compare each toggle with that snapshot and raise either a restart confirm popup or a
 * resource warning. Settings are written only by GraphicsQualityChanged. It and
 * GraphicsQualityUnChanged both remove the restart popup.
 */
using UnityEngine;

namespace Assets.Main.Script
{
    class ChangeGraphicSettings
    {
        private readonly CController m_controller;
        private readonly GameObject m_chkLowMemory;
        private readonly GameObject m_chkPlayerImpostors;
        private readonly GameObject m_chkGraphicImpostor;

        private readonly UIToggle m_chkLowMemoryToggle;
        private readonly UIToggle m_chkPlayerImpostorsToggle;
        private readonly UIToggle m_chkGraphicImpostorToggle;

        private readonly bool m_bIsLowMemoryOriginal;
        private readonly bool m_bIsPlayerImpostorsOriginal;
        private readonly bool m_bIsGraphicImpostorsOriginal;

        public ChangeGraphicSettings(CController controller, GameObject chkLowMemory, GameObject chkPlayerImpostors, GameObject chkGraphicImpostor)
        {
            m_controller = controller;
            m_chkLowMemory = chkLowMemory;
            m_chkPlayerImpostors = chkPlayerImpostors;
            m_chkGraphicImpostor = chkGraphicImpostor;

            m_chkLowMemoryToggle = m_chkLowMemory.GetComponent<UIToggle>();
            m_chkPlayerImpostorsToggle = m_chkPlayerImpostors.GetComponent<UIToggle>();
            m_chkGraphicImpostorToggle = m_chkGraphicImpostor.GetComponent<UIToggle>();

            // These snapshot fields are readonly, so later comparisons always use the values read
            // here, even after GraphicsQualityChanged has written new settings.
            m_bIsLowMemoryOriginal = m_controller.GetSettings().GetLowMemory();
            m_bIsPlayerImpostorsOriginal = m_controller.m_settings.GetPlayerImpostors();
            m_bIsGraphicImpostorsOriginal = m_controller.m_settings.GetGraphicImpostors();

            // Must come after the toggle lookups and snapshot reads above, since it writes the
            // snapshot values into those toggles.
            SetUpCheckboxes();
        }

        private void SetUpCheckboxes()
        {
            m_chkLowMemoryToggle.value = m_bIsLowMemoryOriginal;
            m_chkPlayerImpostorsToggle.value = m_bIsPlayerImpostorsOriginal;
            m_chkGraphicImpostorToggle.value = m_bIsGraphicImpostorsOriginal;
        }

        internal bool GetDefaultLowMemory()
        {
            return CController.SelectedDeviceSpecification.m_lowMemoryBuild;
        }

        internal void ApplyButtonPressed()
        {
            if (IsChangeAcceptable())
            {
                ApplyChangesPopup();
            }
            else
            {
                SendIncompatibleAlert();
            }
        }
        
        /// <summary>
        /// True when any toggle differs from its snapshot. For example, original low memory true
        /// with the toggle now false gives true, whatever the other two are.
        /// </summary>
        internal bool IsApplyButtonEnabled()
        {
            var bResult = (m_bIsLowMemoryOriginal != m_chkLowMemoryToggle.value) ||
                          (m_bIsPlayerImpostorsOriginal != m_chkPlayerImpostorsToggle.value) ||
                          (m_bIsGraphicImpostorsOriginal != m_chkGraphicImpostorToggle.value);
            return bResult;
        }

        private void ApplyChangesPopup()
        {
            m_controller.AddConfirmPopup(string.Empty, PopupDataContainer.POPUP_TYPE.POPUP_GRAPHICS_RESTART, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, 0, 0, 0);
        }

        /// <summary>
        /// Rejects only one case: the selected device spec is a low-memory build and the low-memory
        /// toggle is unticked. Spec true with the toggle false returns false; every other
        /// combination returns true, whatever the impostor toggles hold.
        /// </summary>
        private bool IsChangeAcceptable()
        {
            if (GetDefaultLowMemory() && !m_chkLowMemoryToggle.value) { return false; }
            return true;
        }
        
        private void SendIncompatibleAlert()
        {
            m_controller.CreateAlert("Warning: Graphics Settings", "The selected settings exceed the resource limits of your device.");
        }

        /// <summary>
        /// Checks low memory, then player impostors, then graphic impostors. The first toggle that
        /// differs triggers one popup or alert and returns false, so later differences are not
        /// reached. The player-impostor branch skips IsChangeAcceptable. The graphic-impostor
        /// branch's check still looks only at the low-memory toggle.
        /// </summary>
        internal bool CanMoveOffPage()
        {
            if (m_bIsLowMemoryOriginal != m_chkLowMemoryToggle.value)
            {
                if (IsChangeAcceptable())
                {
                    ApplyChangesPopup();
                }
                else
                {
                    SendIncompatibleAlert();
                }

                return false;
            }

            if (m_bIsPlayerImpostorsOriginal != m_chkPlayerImpostorsToggle.value)
            {
                ApplyChangesPopup();
                return false;
            }

            if (m_bIsGraphicImpostorsOriginal != m_chkGraphicImpostorToggle.value)
            {
                if (IsChangeAcceptable())
                {
                    ApplyChangesPopup();
                }
                else
                {
                    SendIncompatibleAlert();
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes all three toggle values, not just the changed ones, then clears the pending
        /// restart popup.
        /// </summary>
        internal void GraphicsQualityChanged()
        {
            bool bLowMemory = m_chkLowMemoryToggle.value;
            bool bPlayerImpostors = m_chkPlayerImpostorsToggle.value;
            bool bGraphicImpostors = m_chkGraphicImpostorToggle.value;

            m_controller.m_settings.SetLowMemory(bLowMemory);
            m_controller.m_settings.SetPlayerImpostors(bPlayerImpostors);
            m_controller.m_settings.SetGraphicImpostors(bGraphicImpostors);
            m_controller.m_popupHUD.RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_GRAPHICS_RESTART);
        }

        /// <summary>
        /// Leaves both the stored settings and the edited toggle values as they are, and only
        /// dismisses the popup.
        /// </summary>
        internal void GraphicsQualityUnChanged()
        {
            m_controller.m_popupHUD.RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_GRAPHICS_RESTART);   
        }
    }
}
