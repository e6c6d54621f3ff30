/*
 * Number-picker popup whose plus and minus buttons, text input and scroll bar all edit one value
 * kept within a minimum and a maximum. Start caches the controls, hooks the input's submit event
 * and the scroll bar's change event, then hides the box. Open sets the label, value, range and
 * info ID and shows it, and OK or Cancel hides it again. An owner registered through SetUp hears
 * of changes, confirm and cancel through INumBoxOwner, and it receives the value by ref so it can
 * adjust it.
 */
using Assets.Engine.Enums;
using UnityEngine;

public class UI_NumBox : MonoBehaviour,IButtonHandler {

    private string m_headerText = string.Empty;
    private int m_infoID = -1;// just place to store an id for some parent object to keep track of which object they want info for
    private CController m_controller;
    private INumBoxOwner m_owner;
    private bool m_isOpen = true;
    private int m_currentNum = 0;
    private int m_maxNum = 0;
    private int m_minNum = 0;

	// UI elements
    private UIPanel m_mainPanel;

    private GameObject m_pageContainer;
    
    private GameObject m_btnMinus;
    private GameObject m_btnPlus;
    private GameObject m_btnOK;
    private GameObject m_btnCancel;
    private UILabel m_lblDescription;
    private UIInput m_txtNumItems;
    private UIScrollBar m_scrollNumItems;

    internal int InfoID
    {
        get { return m_infoID; }
        set { m_infoID = value; }
    }
	
	/// <summary>
	/// The whole hierarchy is active while the controls are looked up and hooked, then deactivated
	/// at the end, so the box stays hidden until Open.
	/// </summary>
	void Start () { 
		
	    CUtilities.SetActiveRecursively(this.gameObject,true);
        m_mainPanel = this.gameObject.GetComponent<UIPanel>();
        m_pageContainer = CUtilities.RecursiveFind(this.gameObject, "pageContainer");
        
        m_btnMinus = CUtilities.RecursiveFind(this.gameObject, "btnMinus");
        m_btnPlus = CUtilities.RecursiveFind(this.gameObject, "btnPlus");
        m_btnOK   = CUtilities.RecursiveFind(this.gameObject, "btnOK");
        m_btnCancel = CUtilities.RecursiveFind(this.gameObject, "btnCancel");
        
        GameObject lblDescriptionObj = CUtilities.RecursiveFind(this.gameObject, "lblDescription");
        if (lblDescriptionObj != null) {

            m_lblDescription = lblDescriptionObj.GetComponent<UILabel>();

        }

        GameObject txtNumItems = CUtilities.RecursiveFind(this.gameObject, "txtNumItems");
        if (txtNumItems != null) {

            m_txtNumItems = txtNumItems.GetComponent<UIInput>();
            m_txtNumItems.onSubmit.Add(new EventDelegate(new EventDelegate.Callback(TextFinished)));

        }

        GameObject scrollNumItems = CUtilities.RecursiveFind(this.gameObject, "scrollNumItems");
        if (scrollNumItems != null) {

            m_scrollNumItems = scrollNumItems.GetComponent<UIScrollBar>();
            m_scrollNumItems.onChange.Add(new EventDelegate(new EventDelegate.Callback(ScrollBarChanged)));
        
        }

        CController.resizeObject(m_pageContainer);
        CUtilities.SetUpButtonManager(this);
        CUtilities.SetActiveRecursively(this.gameObject, false);
	}
	
	void Update () {
	
	}

    

    /// <summary>
    /// Write-only setter that clamps to the range and refreshes the text but not the scroll bar, so
    /// callers update the bar themselves. With min 1 and max 10, setting 12 stores 10.
    /// </summary>
    int CurrentNum
    {
        set { 
            m_currentNum = value; 
            if (m_currentNum > m_maxNum) {

                m_currentNum = m_maxNum;

            }else if (m_currentNum < m_minNum) {

                m_currentNum = m_minNum;
            
            }
            UpdateScrollText();
        }
    }

    internal void SetUp(INumBoxOwner owner)
    {
        m_owner = owner;
    }

    /// <summary>
    /// The start value goes to the owner, which may change it by ref, before the new range is
    /// stored, and it is not clamped to that range here.
    /// </summary>
    internal void Open(int startNumber,int maxNumber,string theText,int minNumber,int infoID) {


        SetLabel(theText);

        m_currentNum = startNumber;
        if (m_owner != null) {

            m_owner.NumBox_NumberChanged(ref m_currentNum, this);

        }
        m_isOpen = true;
        m_maxNum = maxNumber;
        m_minNum = minNumber;
        m_infoID = infoID;
        UpdateScrollBar();
        UpdateScrollText();
        CUtilities.SetActiveRecursively(this.gameObject, true);
        m_mainPanel.enabled = true;


    }

    void UpdateScrollText() {

        if (m_txtNumItems != null) {

            m_txtNumItems.value = m_currentNum.ToString();

        }

    }

    /// <summary>
    /// Maps the value to a bar position of (current - min) / (max - min); min 0, max 20 and current
    /// 5 give 0.25. When max equals min, the bar is left as it is.
    /// </summary>
    void UpdateScrollBar() {

        if (m_scrollNumItems != null) {


            float range = m_maxNum - m_minNum;
            if (range > 0) {

                float scrollNum = (m_currentNum-m_minNum) / range;
                m_scrollNumItems.scrollValue = scrollNum;
            }

        }
    
    }

    #region IButtonHandler implementation
    public GameObject ButtonContainingObject  {
        get { return this.gameObject; }
    }

    /// <summary>
    /// Plus and minus step by one through the clamping setter, then update the bar and tell the
    /// owner, which may change the value again. OK and Cancel notify the owner before closing.
    /// </summary>
    public void ButtonPressed(GameObject button) {

        if (button == m_btnPlus) {
            CurrentNum = m_currentNum + 1;
            UpdateScrollBar();
            if (m_owner != null) {

                m_owner.NumBox_NumberChanged(ref m_currentNum, this);

            }
        }else if (button == m_btnMinus) {
            CurrentNum = m_currentNum - 1;
            UpdateScrollBar();
            if (m_owner != null) {

                m_owner.NumBox_NumberChanged(ref m_currentNum, this);

            }
        }else if (button == m_btnOK) {

            if (m_owner != null) {

                m_owner.NumBox_ConfirmPressed(m_currentNum, this);
            
            }
            Close();

        }else if (button == m_btnCancel) {

            if (m_owner != null) {

                m_owner.NumBox_CancelPressed(this);

            }

            Close();
        }
    }

    #endregion

    /// <summary>
    /// Inverse of UpdateScrollBar, rounded up: min 0, max 20 and a bar value of 0.26 give ceil(5.2)
    /// = 6. The value is stored without the clamping setter, and the owner is not told.
    /// </summary>
    void ScrollBarChanged() {
        
        float scrollVal =m_scrollNumItems.value;
        
        m_currentNum = (int)Mathf.Ceil(m_minNum+(scrollVal *(m_maxNum-m_minNum)));

        if (m_txtNumItems != null) {
            
            m_txtNumItems.value = m_currentNum.ToString();
            
        }
    }

    /// <summary>
    /// Input that does not parse keeps the current value; a parsed value goes through the clamping
    /// setter, so "50" with max 10 becomes 10.
    /// </summary>
    void TextFinished() {
        int newNumber;
        try {
            newNumber = int.Parse(m_txtNumItems.value);
        }
        catch {
            
            newNumber = m_currentNum;
            
        }
        CurrentNum = newNumber;
        UpdateScrollBar();
    }

    /// <summary>
    /// Parses the text with the new character appended, keeping the current value if that fails,
    /// caps the result at the maximum only, passes it to the owner and updates the bar. Returning
    /// '\0' tells the caller to reject the typed character.
    /// </summary>
    char TextChanging(string currentText,char nextChar) {
        
        char theChar = nextChar;
        CUtilities.logDebug("TextChanging "+currentText+" nextChar:"+nextChar);
        string theTextWithExtra = currentText + nextChar;
        int newNumber;
        try {
            newNumber = int.Parse(theTextWithExtra);
        }
        catch {
            
            newNumber = m_currentNum;
            
        }
        theChar = '\0';// don't allow the text to change

        if (newNumber > m_maxNum) {

            m_currentNum = m_maxNum;

        } else {

            m_currentNum = newNumber;

        }
        
        if (m_owner != null) {
            
            m_owner.NumBox_NumberChanged(ref m_currentNum, this);
            
        }
        UpdateScrollBar();
        return theChar;
    }

    /// <summary>
    /// Hides the box without notifying the owner; ButtonPressed does the notifying before it calls
    /// this.
    /// </summary>
    internal void Close() {
        
        m_isOpen = false;
        CUtilities.SetActiveRecursively(this.gameObject, false);

    }

    internal void SetLabel(string newText) {

        m_headerText = newText;
        if (m_lblDescription != null) {

            m_lblDescription.text = m_headerText;

        }

    }
}
