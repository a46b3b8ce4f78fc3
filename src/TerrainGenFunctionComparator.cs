/*
 * Turns a height into a test result. PerformProcess compares the incoming height with either a
 * fixed value or another function's output at the same point. It yields 1 or 0 for the four
 * comparisons and the product for Multiply. The two CreateComparator overloads pick the mode
 * through isFunctionCompare. The blend stays None from Init, so the result replaces the input
 * height, which makes the node usable as an inputMask.
 */
using UnityEngine;

public class TerrainGenFunctionComparator : TerrainGenFunction
{
	public static TerrainGenFunctionComparator CreateComparator(MathOperator mathOperator, float compareValue)
	{
		TerrainGenFunctionComparator terrainGenFunctionComparator = new TerrainGenFunctionComparator();
		terrainGenFunctionComparator.Init();
		terrainGenFunctionComparator.isFunctionCompare = false;
		terrainGenFunctionComparator.functionType = TerrainFunctionType.Comparator;
		terrainGenFunctionComparator.mathOperator = mathOperator;
		terrainGenFunctionComparator.compareValue = compareValue;
		terrainGenFunctionComparator.compareFunction = null;
		terrainGenFunctionComparator.displayName = TextDisplay.GetLabel(terrainGenFunctionComparator.functionType);
		return terrainGenFunctionComparator;
	}

	public static TerrainGenFunctionComparator CreateComparator(MathOperator mathOperator, TerrainGenFunction compareFunction)
	{
		TerrainGenFunctionComparator terrainGenFunctionComparator = new TerrainGenFunctionComparator();
		terrainGenFunctionComparator.Init();
		terrainGenFunctionComparator.isFunctionCompare = true;
		terrainGenFunctionComparator.functionType = TerrainFunctionType.Comparator;
		terrainGenFunctionComparator.mathOperator = mathOperator;
		terrainGenFunctionComparator.compareValue = 0f;
		terrainGenFunctionComparator.compareFunction = compareFunction;
		terrainGenFunctionComparator.displayName = TextDisplay.GetLabel(terrainGenFunctionComparator.functionType);
		return terrainGenFunctionComparator;
	}

	protected override void PerformProcess(BiomeProcessResult input)
	{
		float height;
		float p;
		if (this.isFunctionCompare)
		{
			// In function mode with no compareFunction, the input is compared with 0.
			if (this.compareFunction == null)
			{
				height = input.height;
				p = 0f;
			}
			else
			{
				height = input.height;
				// The compared function receives this node's input, not its result, at the same
				// point.
				this.compareFunction.Process(this.processResult.x, this.processResult.z, input);
				p = this.compareFunction.processResult.height;
			}
		}
		else
		{
			height = input.height;
			p = this.compareValue;
		}
		float height2 = this.PerformOperation(height, p);
		this.processResult.height = height2;
	}

	private float PerformOperation(float p1, float p2)
	{
		switch (this.mathOperator)
		{
		case MathOperator.GreaterThan:
			if (!(p1 > p2))
			{
				return 0f;
			}
			return 1f;
		// With GreaterEqualThan and 0, input -0.5 gives 0 and input 2 gives 1.
		case MathOperator.GreaterEqualThan:
			if (!(p1 >= p2))
			{
				return 0f;
			}
			return 1f;
		case MathOperator.LesserThan:
			if (!(p1 < p2))
			{
				return 0f;
			}
			return 1f;
		case MathOperator.LesserEqualThan:
			if (!(p1 <= p2))
			{
				return 0f;
			}
			return 1f;
		case MathOperator.Multiply:
			return p1 * p2;
		// Any other operator logs a warning and yields 0.
		default:
			Debug.LogWarning("Operator not implemented");
			return 0f;
		}
	}

	public TerrainGenFunction AddComparatorFunction(TerrainFunctionType functionType)
	{
		// Replaces the compared function but leaves isFunctionCompare unchanged, so the function
		// is used only if the node was created in function mode.
		this.compareFunction = TerrainGenFunction.CreateFunction(functionType);
		this.compareFunction.InitializeFromMasterSeed();
		return this.compareFunction;
	}

	public override void Destroy()
	{
		// Destroy passes down to the compared function before the base call.
		if (this.compareFunction != null)
		{
			this.compareFunction.Destroy();
		}
		base.Destroy();
	}

	public bool isFunctionCompare;

	public MathOperator mathOperator;

	public float compareValue;

	public TerrainGenFunction compareFunction;
}
