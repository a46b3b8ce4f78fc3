/// <summary>
/// Label contract: initialize a string, fetch it as a property, test non-emptiness.
/// </summary>
public interface ILabelStructure
{
	void InitializeLabel(string value);

	bool TryGetLabel(out PropertyItem<string> result);

	bool TryGetNonEmptyLabel(out string result);

	void CreateProperty(OnChanged changeDelegate);

	bool HasNonEmptyLabel();
}
