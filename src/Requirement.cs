/*
 * Defines the base contract every requirement implements, a met check plus conversion to saved
 * data, and a group that passes when any one of its alternatives passes.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class Requirement
{
    public abstract bool IsMet();

    public abstract RequirementData GetData();
}

public class RequirementGroup : Requirement
{
    public List<Requirement> alternativeRequirements;

    public RequirementGroup()
    {
        alternativeRequirements = new List<Requirement>();
    }

    public void AddAltRequirement(Requirement r)
    {
        alternativeRequirements.Add(r);
    }

    /// <summary>
    /// Short-circuits on the first alternative that passes; an empty group never passes.
    /// </summary>
    public override bool IsMet()
    {
        foreach (Requirement requirement in alternativeRequirements)
        {
            if (requirement.IsMet())
            {
                return true;
            }
        }
        return false;
    }

    public override RequirementData GetData()
    {
        // Records only the Group type and logs an error, so the alternatives are not written out.
        RequirementData d = new RequirementData(RequirementType.Group);
        Debug.LogError("No GetData sepcified for RequirementGroup");
        return d;
    }

    public static RequirementGroup FromData(RequirementData d)
    {
        Debug.LogError("No FromData sepcified for RequirementGroup");
        return new RequirementGroup();
    }
}
