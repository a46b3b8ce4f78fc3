/*
 * Shows a bobbing worldspace bubble over an entity to signal its status. LoadState picks the
 * sprite, background, resting offset, scale range and bounce strength for an alert type.
 * UpdateDisplay then moves the bubble up and down around that resting offset each update. For
 * ResourceGroup alerts, LoadResourceGroup must store the item id before LoadState, because that
 * branch reads it for the sprite. Clicks go to an assigned delegate, hovering shows a tooltip, and
 * a preference toggles visibility.
 */
using UnityEngine;
using UnityEngine.UI;


public class EntityAlert : WorldspaceAlert
{

   public EntityAlertType state;

   public Image image;
   public Image backgroundImage;
   /// <summary>
   /// Phase of the bounce cycle, kept in [0, 1) by the modulo in UpdateDisplay.
   /// </summary>
   public float animationProgress;
   /// <summary>
   /// Resting offset from the entity, which the bounce moves around.
   /// </summary>
   public Vector3 baselineOffset;
   public ClickEntityAlertDelegate clickEntityAlertDelegate;
   /// <summary>
   /// Read only for ResourceGroup alerts, both for the sprite and the tooltip.
   /// </summary>
   public EntityId loadedEntity;

   /// <summary>
   /// Scales the bounce height. LoadState sets it to 1 and lowers it only for agents waiting on
   /// pickup or dropoff.
   /// </summary>
   private float bounceMultiplier;

   public override void UpdateDisplay()
   {
      // Turns clicks on the bubble off while the cursor asks for alert raycasts to be ignored.
      backgroundImage.raycastTarget = CustomCursor.IgnoreEntityAlertRaycasts == false;

      // Advances 0.75 cycles per game second, so one full bob takes about 1.33 game seconds. For
      // example, a 0.5-second step adds 0.375 to the phase.
      animationProgress = ((animationProgress + TimeManager.deltaGameTime * 0.75f) % 1);
      float bounceProgress = Mathf.Sin(animationProgress * 3.1415927f * 2);
      // The sine runs from -1 to 1, so the bubble moves ±0.25 units around its resting offset, or
      // ±0.0625 at a 0.25 multiplier.
      worldspaceOffset = baselineOffset + new Vector3(0, bounceProgress * 0.25f * bounceMultiplier, 0);

      base.UpdateDisplay();
   }

   /// <summary>
   /// Clears the entity, the phase and the offset, and shows the background again. Bounce strength
   /// and scale range are not reset here. LoadState sets them when the alert is next loaded.
   /// </summary>
   public override void ResetState()
   {
      base.ResetState();

      backgroundImage.enabled = true;
      animationProgress = 0;
      baselineOffset = Vector3.zero;
      loadedEntity = EntityId.None;
   }

   public override void OnClick()
   {
      if (clickEntityAlertDelegate != null) {
         clickEntityAlertDelegate(this);
      }
   }

   public void LoadResourceGroup(ItemType itemType)
   {
      loadedEntity = EntityId.FromItem(itemType);
      LoadState(EntityAlertType.ResourceGroup);
      UpdateDisplay();
   }

   public void LoadState(EntityAlertType state)
   {
      this.state = state;
      // Branch values are applied after LoadDefaults, so the scale range or scale multiplier each
      // case sets wins over the defaults.
      LoadDefaults();

      // Default sprite for the type. The ResourceGroup branch replaces it with the item's own
      // sprite.
      image.sprite = IconManager.SpriteForAlert(state);

      bounceMultiplier = 1;

      if (state == EntityAlertType.UpgradeReady) {
         backgroundImage.enabled = false;
         baselineOffset = new Vector3(0, 3, 0);
      } else if (state == EntityAlertType.NoValidOutputPath) {
         backgroundImage.enabled = false;
         baselineOffset = new Vector3(0, 3, 0);
      } else if (state == EntityAlertType.InvalidBuildingOutputChute) {
         backgroundImage.enabled = false;
         baselineOffset = new Vector3(0, 2, 0);
      } else if (state == EntityAlertType.SpecialMessageElixir) {
         backgroundImage.enabled = true;
         baselineOffset = new Vector3(0, 3, 0);
         scaleMin = 1;
         scaleMax = 3;
      } else if (state == EntityAlertType.SpecialMessageReactor) {
         backgroundImage.enabled = true;
         baselineOffset = new Vector3(0, 3, 0);
         scaleMin = 0.5f;
         scaleMax = 3;
      } else if (state == EntityAlertType.AgentIsIdle) {
         backgroundImage.enabled = false;
         baselineOffset = new Vector3(-0.2f, 1.8f, 0);
      } else if (state == EntityAlertType.AgentHasNoCommand) {
         backgroundImage.enabled = false;
         baselineOffset = new Vector3(-0.2f, 1.8f, 0);
      } else if (state == EntityAlertType.NoRecipeAssigned) {
         backgroundImage.enabled = true;
         baselineOffset = new Vector3(0, 3, 0);
      } else if (state == EntityAlertType.NoNearbyCrops) {
         backgroundImage.enabled = false;
         baselineOffset = new Vector3(0, 3, 0);
      } else if (state == EntityAlertType.NewlyDiscovered) {
         backgroundImage.enabled = false;
         baselineOffset = new Vector3(0, 5, 0);
         scaleMin = 0.8f;
         scaleMax = 4;
      } else if (state == EntityAlertType.ClickAlert) {
         backgroundImage.enabled = false;
         baselineOffset = new Vector3(0, 1.5f, 0);
      } else if (state == EntityAlertType.NoPipe) {
         backgroundImage.enabled = false;
         baselineOffset = new Vector3(0, 3, 0);
      } else if (state == EntityAlertType.NoConnectedHouse) {
         backgroundImage.enabled = true;
         baselineOffset = new Vector3(0, 3, 0);
      } else if (state == EntityAlertType.NoBuilding) {
         backgroundImage.enabled = false;
         baselineOffset = new Vector3(0, 2.5f, 0);
      } else if (state == EntityAlertType.NoPath) {
         backgroundImage.enabled = false;
         baselineOffset = new Vector3(0, 2.5f, 0);
      } else if (state == EntityAlertType.NoRail) {
         backgroundImage.enabled = false;
         baselineOffset = new Vector3(0, 3, 0);
      } else if (state == EntityAlertType.NoFuel) {
         backgroundImage.enabled = false;
         baselineOffset = new Vector3(0, 3, 0);
      } else if (state == EntityAlertType.NoWater) {
         backgroundImage.enabled = false;
         baselineOffset = new Vector3(0, 3, 0);
      } else if (state == EntityAlertType.NoNearbyTrees) {
         backgroundImage.enabled = false;
         baselineOffset = new Vector3(0, 3, 0);
      } else if (state == EntityAlertType.NoNearbyMinerals) {
         backgroundImage.enabled = false;
         baselineOffset = new Vector3(0, 3, 0);
      } else if (state == EntityAlertType.NoNearbyWater) {
         backgroundImage.enabled = true;
         baselineOffset = new Vector3(0, 3, 0);
      } else if (state == EntityAlertType.NoNearbyFish) {
         backgroundImage.enabled = false;
         baselineOffset = new Vector3(0, 3, 0);
      } else if (state == EntityAlertType.NoWorkers) {
         backgroundImage.enabled = true;
         baselineOffset = new Vector3(0, 3, 0);
      } else if (state == EntityAlertType.NoResearchAssigned) {
         backgroundImage.enabled = true;
         baselineOffset = new Vector3(0, 3, 0);
      } else if (state == EntityAlertType.ConstructionComplete) {
         backgroundImage.enabled = false;
         baselineOffset = new Vector3(0, 3, 0);
      } else if (state == EntityAlertType.StarsReady) {
         backgroundImage.enabled = true;
         baselineOffset = new Vector3(0, 3, 0);
      } else if (state == EntityAlertType.NoSpecialty) {
         backgroundImage.enabled = true;
         baselineOffset = new Vector3(0, 3, 0);
      } else if (state == EntityAlertType.ResourceGroup) {
         // Depends on loadedEntity already holding an item, which LoadResourceGroup sets before
         // calling this method.
         image.sprite = IconManager.SpriteForItem(loadedEntity.AsItem);
         backgroundImage.enabled = true;
         baselineOffset = Vector3.zero;
         SetScaleMultiplier(1.5f);
      } else if (state == EntityAlertType.AgentHasNoRoute) {
         SetScaleMultiplier(0.75f);
         backgroundImage.enabled = false;
         baselineOffset = new Vector3(0, 1.6f, 0);
      } else if (state == EntityAlertType.AgentWaitingForDropoff || state == EntityAlertType.AgentWaitingForPickup) {
         SetScaleMultiplier(0.75f);
         backgroundImage.enabled = false;
         baselineOffset = new Vector3(0, 1.6f, 0);
         bounceMultiplier = 0.25f;
      } else {
         backgroundImage.enabled = true;
         baselineOffset = new Vector3(0, 3, 0);
      }

      // Applies the new offset and raycast setting right away, without waiting for the next
      // update.
      UpdateDisplay();
   }

   /// <summary>
   /// The alert is active exactly when the alert-bubbles preference is on.
   /// </summary>
   public override void UpdateVisibility()
   {
      gameObject.SetActive(Preferences.GetBoolValue("PrefInterfaceKeyAlertBubbles"));
   }

   /// <summary>
   /// Resource groups use the item's label. NoConnectedHouse returns null. Every other type uses
   /// its alert label.
   /// </summary>
   public string GetAlertTooltip()
   {
      if (state == EntityAlertType.ResourceGroup) {
         return TextDisplay.LabelForEntity(this.loadedEntity);
      }

      if (state == EntityAlertType.NoConnectedHouse) {
         return null;
      }

      return TextDisplay.LabelForEntityAlert(state);
   }

   public override void OnHover()
   {
      base.OnHover();

      string tip = GetAlertTooltip();
      Menu.Instance.ShowTooltip(tip);
   }

   public override void OnHoverOut()
   {
      base.OnHoverOut();
      Menu.Instance.HideTooltip();
   }

   public void RemoveFromGame()
   {
   }

   public delegate void ClickEntityAlertDelegate(EntityAlert alert);
}
