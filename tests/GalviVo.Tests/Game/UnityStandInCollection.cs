using Xunit;

namespace GalviVo.Tests.Game
{
    /// <summary>
    /// The Unity stand-in keeps one scene and one frame state, so tests that drive it never run at the same time.
    /// </summary>
    [CollectionDefinition(Name)]
    public class UnityStandInCollection
    {
        public const string Name = "Unity stand-in";
    }
}
