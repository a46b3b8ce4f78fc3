/// <summary>
/// A PropertyItem seen without its value type, so a widget can listen for its changes and a
/// chooser can set it from an object.
/// </summary>
public interface IPropertyItem
{
    event OnChanged onChangedDelegate;

    void ChangeObject(object obj);
    bool MatchesObject(object obj);
}
