/*
 * Popup with an exit button and two offerwall buttons. Awake looks up the buttons by global object
 * name, registers this object as the button handler, finds the scene's CController and scales the
 * panel to the shared UI scale. Each offerwall button asks the controller's network manager to
 * open its page, then destroys the popup as the exit button does. If no controller was found, the
 * offerwall buttons still close the popup but send nothing.
 */
using UnityEngine;

public class OfferwallPopup : MonoBehaviour, IButtonHandler {

    private CController m_controller = null;
    private UIPanel mPanel;
    private GameObject mBtnNativeX;
    private GameObject mBtnSupersonic;
    private GameObject mBtnExit;

    void Awake() {

        CUtilities.SetUpButtonManager(this);
        mPanel = GetComponent<UIPanel>();
        mBtnExit = GameObject.Find("btnExit");
        mBtnNativeX = GameObject.Find("btnNativeXOfferwall");
        mBtnSupersonic = GameObject.Find("btnSupersonicOfferwall");

        // Any exception during the controller lookup is swallowed and leaves m_controller null,
        // which ButtonPressed checks before sending.
        try {

            GameObject controllerObj = GameObject.Find("ControllerObject");

            if (controllerObj != null) {

                m_controller = controllerObj.GetComponent<CController>();
            }

        }catch {}

        resize();
    }

    void Update() {
        
    }

    void resize() {

        mPanel.transform.localScale = new Vector3(CController.m_uiScaling, CController.m_uiScaling, CController.m_uiScaling);

    }

    void close(){
       
        Destroy(gameObject);

    }

    #region IButtonHandler implementation

    public GameObject ButtonContainingObject {

        get { return this.gameObject; }
        
    }

    public void ButtonPressed(GameObject button) {


        
        if (button == mBtnExit) {

            close();
            
        } else if (button == mBtnNativeX) {


            if (m_controller != null) {

                m_controller.m_networkManager.SendOpenW3iPage();

            }
            

            close();
        }else if (button == mBtnSupersonic) {

            if (m_controller != null) {

                m_controller.m_networkManager.SendOpenSuperSonicOffersPage();
            }
            

            close();
        }
        
    }

    #endregion
}
