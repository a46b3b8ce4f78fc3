/// <summary>
/// Notification that a watched value changed; PropertyItem raises it.
/// </summary>
public delegate void OnChanged();
