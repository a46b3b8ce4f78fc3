/*
 * Groups functions into one node. PerformProcess runs the children in list order at the same point
 * and copies each child's height and pattern into the stack's result. Seeding, caching, printing
 * and destroy calls are forwarded to every child. Init sets the Add blend and creates the list, so
 * stacks should come from CreateStack.
 */
using System.Collections.Generic;

public class TerrainGenFunctionStack : TerrainGenFunction
{
	public static TerrainGenFunctionStack CreateStack()
	{
		TerrainGenFunctionStack terrainGenFunctionStack = new TerrainGenFunctionStack();
		terrainGenFunctionStack.Init();
		return terrainGenFunctionStack;
	}

	protected override void Init()
	{
		// base.Init runs first, so its None blend is then overwritten with Add.
		base.Init();
		this.functionType = TerrainFunctionType.Stack;
		this.blend = TerrainGenBlend.Add;
		this.functions = new List<TerrainGenFunction>();
		this.displayName = TextDisplay.GetLabel(this.functionType);
	}

	public TerrainGenFunction AddStackFunction(TerrainFunctionType functionType)
	{
		TerrainGenFunction terrainGenFunction = TerrainGenFunction.CreateFunction(functionType);
		this.functions.Add(terrainGenFunction);
		terrainGenFunction.InitializeFromMasterSeed();
		return terrainGenFunction;
	}

	public override void CacheCalculations()
	{
		foreach (TerrainGenFunction terrainGenFunction in this.functions)
		{
			terrainGenFunction.CacheCalculations();
		}
	}

	public override void InitializeFromMasterSeed()
	{
		foreach (TerrainGenFunction terrainGenFunction in this.functions)
		{
			terrainGenFunction.InitializeFromMasterSeed();
		}
	}

	public override void ReRandomize()
	{
		foreach (TerrainGenFunction terrainGenFunction in this.functions)
		{
			terrainGenFunction.ReRandomize();
		}
	}

	protected override void PerformProcess(BiomeProcessResult input)
	{
		foreach (TerrainGenFunction terrainGenFunction in this.functions)
		{
			// In sequential mode each child reads the stack's result so far, building on the
			// previous child. In parallel mode each child reads the stack's own input.
			if (this.isParallel)
			{
				terrainGenFunction.Process(this.processResult.x, this.processResult.z, input);
			}
			else
			{
				terrainGenFunction.Process(this.processResult.x, this.processResult.z, this.processResult);
			}
			this.processResult.height = terrainGenFunction.processResult.height;
			this.processResult.terrainGenPattern = terrainGenFunction.processResult.terrainGenPattern;
		}
	}

	public override void Print()
	{
		base.Print();
		foreach (TerrainGenFunction terrainGenFunction in this.functions)
		{
			terrainGenFunction.Print();
		}
	}

	public override void Destroy()
	{
		foreach (TerrainGenFunction terrainGenFunction in this.functions)
		{
			terrainGenFunction.Destroy();
		}
		base.Destroy();
	}

	public List<TerrainGenFunction> functions;

	public bool isParallel;
}
