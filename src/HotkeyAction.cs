/*
 * Pairs a key code with an action of any type, both fixed at construction.
 */
using UnityEngine;

public class HotkeyAction<T>
{
    public readonly KeyCode key;
    public readonly T action;

    public HotkeyAction(KeyCode key, T action)
    {
        this.key = key;
        this.action = action;
    }
}
