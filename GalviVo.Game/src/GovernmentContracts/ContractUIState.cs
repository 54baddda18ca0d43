/*
 * Serializable holder for a window's open flag, screen position and size.
 */
using System;
using UnityEngine;

namespace GalviVo.Game.GovernmentContracts
{
    [Serializable]
    public sealed class ContractUIState
    {
        public bool IsOpen;
        public Vector2 Position;
        public Vector2 Size;
    }
}
