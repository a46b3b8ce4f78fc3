/*
 * Grid item that only holds references to an inhabitant's icon, fill, highlight, label and agent.
 */
using UnityEngine;
using UnityEngine.UI;

public class InhabitantGridItem : GridItem
{
	public Image icon;
	public Image fillImage;
	public Image highlight;

    public ItemAgent itemAgent;
	public Text topLabel;
}
