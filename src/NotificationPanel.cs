/*
 * Shows one notification at a time and queues the rest in arrival order. While current is set, new
 * notifications wait in the queue. Closing one, through the dismiss button or NavigateBack, clears
 * current and then either plays the next queued notification or hides the panel. A pro tip is
 * wrapped in a Notification whose loadedObject holds the tip, so Play can fill in the header.
 */
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Shows notifications one at a time; those that come while one is open wait their turn.
/// </summary>
public class NotificationPanel : MenuPanel
{
    public Image iconImage;
    public Text headerLabel;
    public Text messageLabel;
    public InteractiveMenuElement dismissButton;

    readonly Queue<Notification> queue = new Queue<Notification>();
    Notification current;

    protected override void Awake()
    {
        base.Awake();
        // Subscribed once here, so every dismiss press closes the current notification through
        // NavigateBack.
        dismissButton.onSelectedDelegate += OnDismissPressed;
    }

    public void PlayOrQueueNotification(Notification notification)
    {
        if (null == notification)
        {
            return;
        }
        // A null current means nothing is on screen, so the notification plays at once.
        if (null == current)
        {
            Play(notification);
        }
        else
        {
            queue.Enqueue(notification);
        }
    }

    /// <summary>
    /// A pro tip as a notification with its header and text.
    /// </summary>
    public void PlayOrQueueNotification(ProTip tip, NotificationPresentationMode mode)
    {
        if (tip == ProTip.None || mode == NotificationPresentationMode.None)
        {
            return;
        }
        Notification notification = new Notification(TextDisplay.TextForProTip(tip));
        // Play checks loadedObject for a ProTip to choose the header; other notifications get an
        // empty header.
        notification.loadedObject = tip;
        PlayOrQueueNotification(notification);
    }

    void Play(Notification notification)
    {
        current = notification;
        Show();
        if (notification.loadedObject is ProTip)
        {
            headerLabel.text = TextDisplay.HeaderForProTip((ProTip)notification.loadedObject);
        }
        else
        {
            headerLabel.text = string.Empty;
        }
        messageLabel.text = notification.message;
        iconImage.SetOrHideSprite(notification.icon);
    }

    void OnDismissPressed(InteractiveMenuElement sender)
    {
        NavigateBack();
    }

    /// <summary>
    /// Closing a notification opens the next one waiting.
    /// </summary>
    public override void NavigateBack()
    {
        // Cleared before Play so the next notification becomes current. With an empty queue the
        // panel hides, and the next arrival plays at once.
        current = null;
        if (queue.Count > 0)
        {
            Play(queue.Dequeue());
        }
        else
        {
            Hide();
        }
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalOverlay;
    }
}
