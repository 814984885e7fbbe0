/*
 * Describes debug menu entries. The abstract base holds a display name and a row height. Each
 * subclass fixes its own height (pager 60, button 50, number input 60, slider 90) and stores the
 * callbacks that the entry needs. The slider also carries a value range and a function that
 * reports its current value.
 */
using System;

public abstract class DebugAction
{
    public string ActionName;
    /// <summary>
    /// Row height, set by each subclass constructor rather than by the caller.
    /// </summary>
    public int Height;
}

public class DebugPager : DebugAction
{
    public DebugPager(string actionName)
    {
        ActionName = actionName;
        Height = 60;
    }
}

public class DebugSimpleButton : DebugAction
{
    /// <summary>
    /// The setter is private, so the callback can only be supplied through the constructor.
    /// </summary>
    public Action m_CallAction { get; private set; }

    public DebugSimpleButton(string actionName, Action callAction)
    {
        ActionName = actionName;
        m_CallAction = callAction;
        Height = 50;
    }
}

public class DebugSlider : DebugAction
{
    /// <summary>
    /// Receives the value the slider is moved to.
    /// </summary>
    public Action<float> CallAction;

    /// <summary>
    /// Supplies the current value, so the slider can show state that changes elsewhere.
    /// </summary>
    public Func<float> UpdateFunction;

    public float MinSliderValue;

    public float MaxSliderValue;

    /// <summary>
    /// The last parameter, maValue, becomes MaxSliderValue.
    /// </summary>
    public DebugSlider(string actionName, Action<float> callAction, Func<float> updateAction, float minValue, float maValue)
    {
        ActionName = actionName;
        CallAction = callAction;
        UpdateFunction = updateAction;
        MinSliderValue = minValue;
        MaxSliderValue = maValue;
        Height = 90;
    }
}

public class DebugNumberInput : DebugAction
{
    public Action<int> CallAction;

    public DebugNumberInput(string actionName, Action<int> callAction)
    {
        ActionName = actionName;
        CallAction = callAction;
        Height = 60;
    }
}
