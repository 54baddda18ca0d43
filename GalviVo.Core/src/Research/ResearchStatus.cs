/*
 * Research states: proposed, ongoing or completed, with explicit values 0 to 2.
 */
namespace GalviVo.Core.Research;

public enum ResearchStatus
{
    Proposed = 0,
    Ongoing = 1,
    Completed = 2
}
