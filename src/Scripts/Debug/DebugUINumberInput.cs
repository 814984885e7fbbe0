/*
 * Keeps an integer that ChangeValue steps up or down and mirrors on a text label. CallAction
 * passes the current number to the callback given to Initialize.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DebugUINumberInput : DebugUIActionButtonBase
{
    private Action<int> m_action;

    private int m_inputNumber;

    [SerializeField]
    private Text m_inputLabel;

    public void Initialize(string title, Action<int> action)
    {
        this.BaseInitialize(title);
        m_action = action;
        RefreshNumberLabel();
    }

    private void CallAction()
    {
        // Passes the current number, which starts at 0 and is only changed through ChangeValue.
        m_action(m_inputNumber);
    }

    private void ChangeValue(int direction)
    {
        // A zero step changes nothing, so the label is not refreshed either.
        if (direction == 0)
        {
            return;
        }

        // Adds the signed step, e.g. -1 from 5 gives 4; there is no lower or upper limit.
        m_inputNumber += direction;

        RefreshNumberLabel();
    }

    private void RefreshNumberLabel()
    {
        if (m_inputLabel != null)
        {
            // Concatenating with an empty string converts the int to its decimal text.
            m_inputLabel.text = string.Empty + m_inputNumber;
        }
    }
}
