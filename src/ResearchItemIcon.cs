/*
 * An item icon for knowledge items that passes hover and hover-out on to the base icon.
 */
using UnityEngine;
using TMPro;


public class ResearchItemIcon : ItemIcon
{    
    public override void OnHover()
    {
        base.OnHover();
        RecipeType t = Research.ResearchTypeForKnowledgeItem(loadedItem);        
    }


    public override void OnHoverOut()
    {
        base.OnHoverOut();
    }    
}
