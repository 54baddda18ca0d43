/*
 * Maps each factory building size to its icon resource key under a fixed prefix; any size other
 * than Small, Medium or Large throws ArgumentOutOfRangeException.
 */
using System;
using GalviVo.Core.Balance;

namespace GalviVo.Game.Launch
{
    /// <summary>Resource keys for factory building icons.</summary>
    public static class FactoryBuildingIcons
    {
        public static string ResourceKey(FactoryBuildingSize size) => "WT04/FactoryBuildings/" +
            size switch
            {
                FactoryBuildingSize.Small => "small",
                FactoryBuildingSize.Medium => "medium",
                FactoryBuildingSize.Large => "large",
                _ => throw new ArgumentOutOfRangeException(nameof(size))
            };
    }
}
