public static class NavPathTypeExtensions
{
    /// <summary>
    /// Path types that auto movers (belt items and pipe items) travel on: belts, chutes and pipes.
    /// </summary>
    public static bool IsAutoMoverNode(this NavPathType t)
    {
        switch (t)
        {
            case NavPathType.ConveyorBelt:
            case NavPathType.Chute:
            case NavPathType.ManaPipe:
            case NavPathType.WaterPower:
            case NavPathType.SteamPipe:
            case NavPathType.Omni:
                return true;
        }

        return false;
    }

    /// <summary>
    /// Path types that carry a market's or base's reach to houses: roads and foot paths.
    /// </summary>
    public static bool ExtendsMarketRange(this NavPathType t)
    {
        return t == NavPathType.Road || t == NavPathType.FootPath;
    }
}
