/*
 * Holds a month's completion entries; the defaults are no month (-1), no entries, and already
 * acknowledged.
 */
using System;
namespace GalviVo.Game.Launch
{
    public sealed class MonthlyCompletionSummarySnapshot
    {
        public int MonthIndex{get;set;} = -1;
        public string[] Entries{get;set;} = Array.Empty<string>();
        public bool Acknowledged{get;set;} = true;
    }
}
