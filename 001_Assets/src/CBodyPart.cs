/*
 * Stores the model components that make up one body slot, together with the slot's number and a
 * hidden flag; elements are added at the end and then read or removed by their position in the
 * list.
 */
using System.Collections.Generic;

internal class CBodyPart
{
    private int m_slotNumber;
    private bool m_hidden;

    private List<ModelComponent> m_slotElements = new List<ModelComponent>();

    public CBodyPart()
    {
        m_slotElements.Clear();
        m_slotNumber = 0;
        m_hidden = false;
    }

    public CBodyPart(int slot)
    {
        m_slotElements.Clear();
        m_slotNumber = slot;
        m_hidden = false;
    }

    public void AddSlotElement(ModelComponent newElement)
    {
        m_slotElements.Add(newElement);
    }

    public void RemoveSlotElementAt(int i)
    {
        // Only the upper bound is checked, so an index at or past the count is ignored without
        // error, while a negative index still goes to RemoveAt and throws.
        if (i < GetNumberOfElements())
        {
            m_slotElements.RemoveAt(i);
        }
    }

    public int GetNumberOfElements()
    {
        return m_slotElements.Count;
    }

    public ModelComponent GetSlotElementAt(int i)
    {
        // There is no bounds check here, so an index outside 0..count-1 throws from the list
        // indexer.
        return m_slotElements[i];
    }

    public void ClearData(CResourceManager theManager)
    {
    }

    public int GetSlotNumber()
    {
        return m_slotNumber;
    }

    public void SetSlotNumber(int slot)
    {
        m_slotNumber = slot;
    }

    public void SetHidden(bool newVal)
    {
        m_hidden = newVal;
    }

    public bool GetHidden()
    {
        return m_hidden;
    }
}
