/*
 * Serializable pairing of a recipe type with a count, both set through the constructor.
 */
using System;

[Serializable]
public struct RecipeCount {
    public RecipeType recipeType;
    public int count;

    public RecipeCount(RecipeType type, int count) {
	this.recipeType = type;
	this.count = count;
    }
}
