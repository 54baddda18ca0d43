/*
 * Research funding levels, from paused (0) through conservative and standard to intensive (3).
 */
namespace GalviVo.Core.Headquarters;

public enum CompanyResearchFundingLevel
{
    Paused = 0,
    Conservative,
    Standard,
    Intensive
}
