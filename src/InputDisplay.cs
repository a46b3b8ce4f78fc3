using InControl;

/// <summary>
/// How an action's binding is written in labels: key and mouse bindings by name, controller
/// buttons as an inline sprite of the button.
/// </summary>
public static class InputDisplay
{
    /// <summary>
    /// The binding shown for the device in use: a controller binding while a controller is used,
    /// otherwise a keyboard or mouse binding; the first binding when none fits.
    /// </summary>
    static BindingSource DisplayedBinding(PlayerAction action)
    {
        if (null == action || action.Bindings.Count == 0)
        {
            return null;
        }
        bool preferController = null != CustomCursor.Instance && null != CustomCursor.Instance.userInput
            && CustomCursor.Instance.userInput.isUsingController;
        foreach (BindingSource binding in action.Bindings)
        {
            bool isController = binding.BindingSourceType == BindingSourceType.DeviceBindingSource;
            if (isController == preferController)
            {
                return binding;
            }
        }
        return action.Bindings[0];
    }

    /// <summary>
    /// True when the action shows as a controller button sprite; spriteText is the rich text tag.
    /// </summary>
    public static bool TryGetSpriteText(PlayerAction action, out string spriteText)
    {
        DeviceBindingSource deviceBinding = DisplayedBinding(action) as DeviceBindingSource;
        if (null == deviceBinding)
        {
            spriteText = null;
            return false;
        }
        spriteText = "<sprite name=\"" + deviceBinding.Control.ToString() + "\">";
        return true;
    }

    public static string RichLabelForAction(PlayerAction action)
    {
        string spriteText;
        if (TryGetSpriteText(action, out spriteText))
        {
            return spriteText;
        }
        BindingSource binding = DisplayedBinding(action);
        return null == binding ? string.Empty : binding.Name;
    }
}
