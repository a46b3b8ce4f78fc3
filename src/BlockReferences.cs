/// <summary>
/// Holds a snapshot of a Block's five entity references: building, item source, structure, overlay
/// structure and path structure. If the block's fields are reassigned later, this object still
/// holds the references it copied.
/// </summary>
public class BlockReferences {
	public Building building;
	public ItemSource itemSource;
	public Structure structure;
	public Structure overlayStructure;
	public AgentPath pathStructure;
	
	public BlockReferences(Block blockToCopy) {
		building = blockToCopy.building;
		itemSource = blockToCopy.itemSource;
		structure = blockToCopy.structure;
		overlayStructure = blockToCopy.overlayStructure;
		pathStructure = blockToCopy.pathStructure;
	}
}
