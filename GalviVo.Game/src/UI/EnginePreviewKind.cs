/*
 * Declares a six-member public enum whose members take implicit values zero through five.
 */
using UnityEngine;
using GalviVo.Core.Production;

namespace GalviVo.Game.UI
{
    public enum EnginePreviewKind
    {
        InlinePiston,
        VPiston,
        RadialPiston,
        Turbojet,
        LowBypassTurbofan,
        HighBypassTurbofan
    }
}
