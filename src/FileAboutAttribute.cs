using System;

/// <summary>
/// States in one line what a file or class is for.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum, Inherited = false)]
public class FileAboutAttribute : Attribute
{
	public readonly string description;

	public FileAboutAttribute(string description)
	{
		this.description = description;
	}
}
