/*
 * Keeps a running coin total for each target from transaction logs, alongside a public list of
 * integers for player inventory history.
 */
using System.Collections.Generic;

public class ItemHistory
{
   private          float                   duration;
   public readonly  List<int>               playerInventoryHistory;
   private readonly Dictionary<int, int>    targetConsumptionOverPeriod;

   public ItemHistory()
   {
      playerInventoryHistory      = new List<int>();
      targetConsumptionOverPeriod = new Dictionary<int, int>();
   }

   public void AddLog(CoinTransactionLog log)
   {
      // Adds to an existing total or starts a new one; logs of 10 and -3 for the same target leave
      // 7.
      if (targetConsumptionOverPeriod.TryGetValue(log.targetID, out int current))
         targetConsumptionOverPeriod[log.targetID] = current + log.coinAmount;
      else
         targetConsumptionOverPeriod[log.targetID] = log.coinAmount;
   }
}
