/*
 * Opens the platform's on-screen keyboard, prefilled with fixed text.
 */
using UnityEngine;

public class VirtualKeyboard
{
    public static void Show()
    {
        TouchScreenKeyboard.Open("text to edit");
    }

    public static string keyboardText = string.Empty;
}
