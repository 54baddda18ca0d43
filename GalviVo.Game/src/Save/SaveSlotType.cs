/*
 * Declares a two-member enum: Manual is zero and Autosave is one.
 */
using Newtonsoft.Json;
using UnityEngine;
using GalviVo.Game.UI;

namespace GalviVo.Game.Save
{
    public enum SaveSlotType
    {
        Manual,
        Autosave
    }
}
