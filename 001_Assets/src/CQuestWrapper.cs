/*
 * Pairs a Quest with the button that shows it, so the button's UIToggle can be checked or
 * unchecked.
 */
using UnityEngine;

class CQuestWrapper {

    internal Quest m_quest;
    internal GameObject m_button;

    internal CQuestWrapper(Quest quest,GameObject button) {

        m_button = button;
        m_quest = quest;

    }

    internal void setChecked(bool isChecked) {
        m_button.GetComponent<UIToggle>().value = isChecked;
    }
}
