/*
 * Declares three plain enums for a type filter, a status filter and a sort key; none sets explicit
 * values, so each counts from zero in declared order.
 */
using System;
using UnityEngine;
using GalviVo.Core.Production;
using GalviVo.Game.UI;

namespace GalviVo.Game.Launch
{
    public enum FactoryPlannerTypeFilter
    {
        All,
        Aircraft,
        Engine
    }

    public enum FactoryPlannerStatusFilter
    {
        All,
        Attention,
        Ready,
        Building,
        Expanding,
        Installing,
        Idle
    }

    public enum FactoryPlannerSort
    {
        Name,
        Type,
        Capacity,
        Utilization
    }
}
