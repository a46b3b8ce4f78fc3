/*
 * Pairs a button label with either a custom selection delegate or a MenuFunction. Each constructor
 * sets one of them and leaves the other null or MenuFunction.None.
 */
using UnityEngine;

public class ButtonFunction
{
    public InteractiveMenuElement.InteractiveMenuDelegate onSelectedDelegate;
    public string label;
    public MenuFunction linkedFunction;

    public ButtonFunction(string label, InteractiveMenuElement.InteractiveMenuDelegate customDelegate) {
        this.label = label;
        this.onSelectedDelegate = customDelegate;
        this.linkedFunction = MenuFunction.None;
    }

    public ButtonFunction(string label, MenuFunction function) {
        this.label = label;
        this.linkedFunction = function;
        onSelectedDelegate = null;
    }
}
