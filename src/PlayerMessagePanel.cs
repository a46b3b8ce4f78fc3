using UnityEngine.UI;

/// <summary>
/// A line of text for the player at the top of the screen: held until replaced, or shown for a
/// few seconds.
/// </summary>
public class PlayerMessagePanel : MenuPanel
{
    public Text messageLabel;

    const float timedMessageDuration = 3f;

    float remainingTime;

    /// <summary>
    /// Null or empty hides the message. A timed message stays for its time: until then this is
    /// ignored.
    /// </summary>
    public void ShowMessage(string message)
    {
        if (remainingTime > 0f)
        {
            return;
        }
        if (string.IsNullOrEmpty(message))
        {
            if (IsVisible())
            {
                Hide();
            }
            return;
        }
        messageLabel.text = message;
        Show();
    }

    public void ShowTimedMessage(string message)
    {
        remainingTime = 0f;
        ShowMessage(message);
        remainingTime = timedMessageDuration;
    }

    void Update()
    {
        if (remainingTime <= 0f)
        {
            return;
        }
        remainingTime -= TimeManager.deltaMenuTime;
        if (remainingTime <= 0f)
        {
            Hide();
        }
    }
}
