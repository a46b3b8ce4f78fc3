/// <summary>
/// Per-tool record holding the tool type, an enabled flag that starts true, and a fixed cost list.
/// </summary>
public class CursorToolDef {
    public CursorTool toolType;
    public bool enabled;
    public readonly ItemList cost;

    public CursorToolDef(CursorTool toolType) {
        this.toolType = toolType;
        enabled = true;
        cost = new ItemList();
    }
}
