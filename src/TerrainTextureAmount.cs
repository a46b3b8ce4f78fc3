/*
 * An immutable pair of a texture index and an amount, both set once by the constructor.
 */
using UnityEngine;

public struct TerrainTextureAmount
{
	public TerrainTextureAmount(int textureIndex, float amount)
	{
		this._type = textureIndex;
		this._amount = amount;
	}

	public int type
	{
		get
		{
			return this._type;
		}
	}

	public float amount
	{
		get
		{
			return this._amount;
		}
	}

	private readonly int _type;

	private readonly float _amount;
}
