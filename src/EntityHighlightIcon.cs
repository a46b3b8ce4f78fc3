/*
 * Colors a border around a recipe icon to show whether production is input-starved or output-full.
 * It is smoothed so brief changes don't flicker. Update maps the recipe's state each frame, and
 * UpdateState runs two timers that decide what to show. SetDisplayState changes the border only
 * when the shown state actually changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class EntityHighlightIcon : MonoBehaviour
{
   public Image icon;
   public Image statusBorderImage;

   /// <summary>
   /// Null while unloaded. LoadRecipe and Reset also switch the component on and off, which starts
   /// and stops Update.
   /// </summary>
   private RecipeInstance recipeInstance;
   /// <summary>
   /// Game time the starved border still lingers. It is reset to the full second on every starved
   /// frame.
   /// </summary>
   private float inputStarvedCooldown;
   /// <summary>
   /// Real time OutputFull has held without a break, capped at one second.
   /// </summary>
   private float outputFullTimer;

   private const float timerMax = 1;

   private ProductionState displayedState;

   public void Reset()
   {
      this.recipeInstance = null;
      enabled = false;
      SetStatusIconState(false);
   }

   public void LoadRecipe(RecipeInstance r)
   {
      recipeInstance = r;
      enabled = true;
   }

   private void Update()
   {
      if (TimeManager.isPaused) {
         return;
      }

      if (recipeInstance != null) {
         // NotEnoughTime is shown as input-starved, and any state other than the two warnings
         // counts as none.
         ProductionState recipeState = recipeInstance.productionState;
         switch (recipeState) {
            case ProductionState.NotEnoughTime:
            case ProductionState.InputStarved:
               UpdateState(ProductionState.InputStarved);
               break;

            case ProductionState.OutputFull:
               UpdateState(ProductionState.OutputFull);
               break;

            default:
               UpdateState(ProductionState.None);
               break;
         }
      }
   }

   private void UpdateState(ProductionState state)
   {
      // Enforce a cooldown on the inputstarved state so it doesn't flicker.
      if (state == ProductionState.InputStarved) {
         // Starved wins over output-full in the choice below. For example, with a 0.1-second game
         // step, the red border stays ten frames after the recipe recovers.
         inputStarvedCooldown = timerMax;
      } else if (inputStarvedCooldown > 0) {
         inputStarvedCooldown -= TimeManager.deltaGameTime;
      }

      // Enforce a minimum on the outputfull state so it doesn't flicker
      if (state == ProductionState.OutputFull) {
         if (outputFullTimer < timerMax) {
            // Measured in real time, so the purple border needs one unbroken second of OutputFull.
            // Any other state in between resets the count.
            outputFullTimer += Time.deltaTime;
         }
      } else {
         outputFullTimer = 0;
      }

      // Choose which state should be displayed
      if (inputStarvedCooldown > 0) {
         SetDisplayState(ProductionState.InputStarved);
      } else if (outputFullTimer >= timerMax) {
         SetDisplayState(ProductionState.OutputFull);
      } else {
         SetDisplayState(ProductionState.None);
      }
   }

   private void SetDisplayState(ProductionState nextState)
   {
      // Returning early keeps the border color from being set again every frame while the state is
      // unchanged.
      if (nextState == displayedState) {
         return;
      }

      displayedState = nextState;

      switch (displayedState) {
         case ProductionState.InputStarved:
            statusBorderImage.color = new Color(1, 0.1f, 0);
            SetStatusIconState(true);
            break;
         case ProductionState.OutputFull:
            statusBorderImage.color = new Color(0.33f, 0, 1);
            SetStatusIconState(true);
            break;
         default:
            SetStatusIconState(false);
            break;
      }
   }

   private void SetStatusIconState(bool state)
   {
      if (state) {
         // Checking activeSelf avoids calling SetActive every time when the state hasn't changed.
         if (statusBorderImage.gameObject.activeSelf == false) {
            statusBorderImage.gameObject.SetActive(true);
         }
      } else {
         if (statusBorderImage.gameObject.activeSelf) {
            statusBorderImage.gameObject.SetActive(false);
         }
      }
   }
}
