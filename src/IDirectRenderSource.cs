/// <summary>
/// A render source that refreshes its render data and accepts an integer index.
/// </summary>
public interface IDirectRenderSource
{
	void UpdateRenderData();

	void AssignToIndex(int index);
}
