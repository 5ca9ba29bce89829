namespace OmniMap
{
    /// <summary>
    /// Kinds of map objects, one per ModConfig.Add call and in that order; the names are also the
    /// config keys.
    /// </summary>
    public enum Kind
    {
        AllyPlayer, AllyMinion, EnemyNormal, EnemyElite, EnemyBoss,
        ChestWhite, ChestGreen, ChestRed, ChestLunar, ChestVoid, ChestEquip, ChestCategory, ChestSpecial, Multishop,
        Shrine, Printer, Scrapper, Drone, Barrel, Other,
        Teleporter, Portal, Pickup,
    }
}
