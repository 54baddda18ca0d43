/*
 * Runs one headquarters upgrade from start to finish. It checks the exact funding needed to start,
 * that only one construction can run at a time, that the level rises only when the last
 * construction month ends, and that research funding builds up to the first company quality level.
 * It ends with a facility that can serve only one type at a time.
 */
using GalviVo.Core.Headquarters;
using Xunit;

namespace GalviVo.Tests.Core
{
    public sealed class HeadquartersStateTests
    {
        [Fact]
        public void UpgradeCompletesAfterItsMonthsOneAtATime_AndFundingBuysQuality()
        {
            var headquarters = new HeadquartersState();
            headquarters.SetResearchFundingLevel(CompanyResearchFundingLevel.Standard);
            // Funds of 19,999,999 are refused and 20,000,000 are accepted, so the first
            // wind-tunnel upgrade costs exactly 20,000,000 here.
            Assert.False(headquarters.TryStartNextUpgrade(HeadquartersFacility.WindTunnel, 19_999_999.0, out _, out _));
            Assert.True(headquarters.TryStartNextUpgrade(HeadquartersFacility.WindTunnel, 20_000_000.0, out var upgrade, out _));
            // Refused even with 1e9 available, because the wind tunnel is already under
            // construction.
            Assert.False(headquarters.TryStartNextUpgrade(HeadquartersFacility.EngineTestCell, 1e9, out _, out _));

            HeadquartersMonthlyUpdate update = null;
            // The level is checked before each `AdvanceMonth`, so it stays 0 until the last
            // construction month has been processed.
            for (int month = 0; month < upgrade.ConstructionMonths; month++)
            {
                Assert.Equal(0, headquarters.WindTunnelLevel);
                update = headquarters.AdvanceMonth();
            }

            // The cast matches the nullable type of `CompletedFacility`.
            Assert.Equal((HeadquartersFacility?)HeadquartersFacility.WindTunnel, update.CompletedFacility);
            Assert.Equal(1, headquarters.WindTunnelLevel);
            Assert.Null(headquarters.ActiveConstruction);
            // Twelve months of standard funding give 24 points, the first quality level.
            Assert.Equal(24, headquarters.CompanyResearchPoints);
            Assert.True(update.CompanyQualityLevelChanged);
            Assert.Equal(1, headquarters.CompanyQualityLevel);
            Assert.True(headquarters.TryAssignDevelopmentFacility(DevelopmentFacility.WindTunnel, "type.a", out _));
            // Once the wind tunnel is assigned to one type, a second type is refused.
            Assert.False(headquarters.TryAssignDevelopmentFacility(DevelopmentFacility.WindTunnel, "type.b", out _));
        }
    }
}
