using UnityEngine;

internal class CGUIButton : MonoBehaviour
{

	// Use this for initialization
	void Start ()
    {
		
	}
	
	// Update is called once per frame
	void Update () 
    {
		
	}

    /// <summary>
    /// Every active object tagged ButtonHandler gets a buttonPressed message with this button as
    /// the argument; inactive ones are skipped.
    /// </summary>
    void OnClick()
    {
        GameObject[] buttonHandlers = GameObject.FindGameObjectsWithTag("ButtonHandler");
        for (int i = 0; i < buttonHandlers.Length; i++)
        {
            if (buttonHandlers[i].activeSelf == true)
            {
                buttonHandlers[i].SendMessage("buttonPressed", gameObject);
            }
        }
    }
}
