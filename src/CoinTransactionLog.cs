using System;

// Transaction Log retains info about the source of the coins
[Serializable]
public class CoinTransactionLog
{
    public int targetID;
    public ItemType coinType;
    public int coinAmount;
}
