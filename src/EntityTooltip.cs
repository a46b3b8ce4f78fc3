/*
 * Keeps a copy of an entity id and, while hovered, shows the shared tooltip panel for it, as an
 * item when the id converts to one, and hides it on hover out.
 */
using UnityEngine.EventSystems;

public class EntityTooltip : InteractiveMenuElement
{
	private EntityId loadedEntity;

	private bool showRequirements;

	public void LoadEntity(EntityId id, bool showReqs = false)
	{
		loadedEntity = id.GetCopy();
		showRequirements = showReqs;
	}

	public override void OnHover()
	{
		base.OnHover();
		// A default type means nothing was loaded, so no tooltip appears.
		if (loadedEntity.type != default)
		{
			if (loadedEntity.TryAsItem(out var asType))
			{
				Menu.Instance.itemTooltipPanel.ShowItem(asType, (CostIcon)null, showRequirements);
				return;
			}
			Menu.Instance.itemTooltipPanel.ShowEntity(loadedEntity, null, showRequirements);
		}
	}

	public override void OnHoverOut()
	{
		base.OnHoverOut();
		Menu.Instance.itemTooltipPanel.Hide();
	}
}
