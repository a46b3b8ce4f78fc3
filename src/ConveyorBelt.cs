/// <summary>
/// A powered belt that carries items at the speed of its kind.
/// </summary>
public class ConveyorBelt : AgentPath
{
    public float moveSpeed;

    /// <summary>
    /// Takes the current speed for the belt's kind, as set from research by
    /// AutoMover.CalcBeltSpeed: once the kind is known (Structure.LoadDef), and again on research.
    /// </summary>
    public void ConfigureBeltFromType()
    {
        switch (type)
        {
            case StructureType.ConveyorBeltWooden:
                moveSpeed = AutoMover.WoodenBeltSpeed;
                break;
            case StructureType.ConveyorBeltCloth:
                moveSpeed = AutoMover.ClothBeltSpeed;
                break;
            case StructureType.ConveyorBeltMagic:
                moveSpeed = AutoMover.MagicBeltSpeed;
                break;
            default:
                moveSpeed = AutoMover.MetalBeltSpeed;
                break;
        }
    }
}
