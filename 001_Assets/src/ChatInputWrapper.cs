/*
 * Holds back the start-up text from the chat input until the field is next selected.
 */
using UnityEngine;

public class ChatInputWrapper : UIInput
{
    private string m_startUpText = string.Empty;

    bool m_textNeedsSet = false;

    internal string StartUpText
    {
        get { return m_startUpText; }
        set 
        {
            m_startUpText = value;
            m_textNeedsSet = true;
        }
    }


    protected override void OnSelect(bool isSelected)
    {
        base.OnSelect(isSelected);

        // Applies the text once per assignment, after the base selection handling.
        if (m_textNeedsSet)
        {
            value = m_startUpText;
            m_textNeedsSet = false;
        }
    }
}
