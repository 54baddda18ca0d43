/*
 * Turns an engine and an airframe selection into installation effects. It validates the
 * selections, resolves an engine layout allowed for the jet or propeller family and the engine
 * count, and expands that layout into installed engine groups. For propeller engines it also
 * derives propeller efficiencies, landing-gear length, gear cost and gear mass from the pitch, the
 * blade count and the sea-level output. ResolveLayout is shared by ValidateLayout, GetLayoutGroups
 * and Calculate, and it always runs before BuildGroups. Calculate gathers everything into one
 * report of multipliers, added mass, material cost and man-days.
 */
using GalviVo.Core.Airframes;
using GalviVo.Core.Engines;
using GalviVo.Core.Math;

namespace GalviVo.Core.Aircraft;

public static class PropulsionInstallationCalculator
{
    public static void ValidateSelections(EngineLayout layout, PropellerPitch pitch, int bladeCount)
    {
        if (!Enum.IsDefined(typeof(EngineLayout), layout))
        {
            throw new ArgumentOutOfRangeException(nameof(layout));
        }

        if (!Enum.IsDefined(typeof(PropellerPitch), pitch))
        {
            throw new ArgumentOutOfRangeException(nameof(pitch));
        }

        // The 2–8 blade range maps onto indices 0–6 of the seven-entry tables in Calculate, so
        // this check is what keeps those lookups in bounds.
        if (bladeCount is < 2 or > 8)
        {
            throw new ArgumentOutOfRangeException(nameof(bladeCount));
        }
    }

    public static IReadOnlyList<EngineLayout> GetAllowedLayouts(bool jet, int engineCount)
    {
        // Counts from 1 to 6 pass, but a jet with 5 engines still gets an empty list, and
        // ResolveLayout turns that into an exception.
        if (engineCount is < 1 or > 6)
        {
            throw new ArgumentOutOfRangeException(nameof(engineCount));
        }

        // Each listed layout must yield exactly engineCount engines in BuildGroups, or its final
        // count check throws. For example, JetPairedUnderwing always adds 4 engines, so it is
        // offered only for 4 jets. The first entry of each list is the default that Automatic uses
        // for counts other than 2, 4 or 6 jets.
        EngineLayout[] layouts = jet
            ? engineCount switch
            {
                1 => new[] { EngineLayout.JetFuselageInternal },
                2 => new[]
                {
                    EngineLayout.JetFuselageInternal,
                    EngineLayout.JetWingRoots,
                    EngineLayout.JetUnderwing,
                    EngineLayout.JetRear
                },
                3 => new[] { EngineLayout.JetUnderwingAndTail, EngineLayout.JetRearAndTail },
                4 => new[]
                {
                    EngineLayout.JetFuselageInternal,
                    EngineLayout.JetWingRoots,
                    EngineLayout.JetUnderwing,
                    EngineLayout.JetRear,
                    EngineLayout.JetPairedUnderwing
                },
                6 => new[] { EngineLayout.JetUnderwing, EngineLayout.JetMixedUnderwing },
                _ => Array.Empty<EngineLayout>()
            }
            : engineCount switch
            {
                1 => new[] { EngineLayout.NoseTractor },
                2 => new[] { EngineLayout.WingTractors, EngineLayout.CenterlineTandem },
                3 => new[] { EngineLayout.NoseAndWingTractors },
                4 => new[] { EngineLayout.WingTractors, EngineLayout.WingTandemPairs },
                5 => new[] { EngineLayout.NoseAndWingTractors, EngineLayout.NoseAndWingTandemPairs },
                6 => new[] { EngineLayout.WingTractors, EngineLayout.CenterAndWingTandems, EngineLayout.WingTandemsAndSingles },
                _ => Array.Empty<EngineLayout>()
            };

        return Array.AsReadOnly(layouts);
    }

    public static EngineLayout ResolveLayout(EngineLayout layout, bool jet, int count)
    {
        IReadOnlyList<EngineLayout> allowed = GetAllowedLayouts(jet, count);
        if (allowed.Count == 0)
        {
            throw new InvalidOperationException("No supported engine layout for this propulsion family and engine count.");
        }

        if (layout == EngineLayout.Automatic)
        {
            // The pattern binds before &&, so this reads as jet && (count is 2, 4 or 6). With 3
            // jets the result is allowed[0], JetUnderwingAndTail. With 2 propeller engines it is
            // WingTractors.
            return jet && count is 2 or 4 or 6 ? EngineLayout.JetUnderwing : allowed[0];
        }

        if (!allowed.Contains(layout))
        {
            throw new InvalidOperationException("Engine layout does not match the engine family/count.");
        }

        return layout;
    }

    /// <summary>
    /// The resolved layout is discarded, so only the exceptions matter here. Only turbojets and
    /// turbofans count as jets, which is the same test Calculate uses.
    /// </summary>
    public static void ValidateLayout(EngineLayout layout, EngineType engineType, int count)
        => ResolveLayout(layout, engineType is EngineType.Turbojet or EngineType.Turbofan, count);

    /// <summary>
    /// These groups still have their base service-labour multipliers, because the propeller and
    /// reverse-thrust scaling is applied only inside Calculate.
    /// </summary>
    public static IReadOnlyList<InstalledEngineGroup> GetLayoutGroups(bool jet, int engineCount, EngineLayout layout)
        => Array.AsReadOnly(BuildGroups(ResolveLayout(layout, jet, engineCount), engineCount).ToArray());

    public static string DisplayName(EngineLayout layout) => layout switch
    {
        EngineLayout.Automatic => "Automatic installation",
        EngineLayout.NoseTractor => "Nose tractor",
        EngineLayout.WingTractors => "Wing tractors",
        EngineLayout.CenterlineTandem => "Centreline push-pull tandem",
        EngineLayout.NoseAndWingTractors => "Nose and wing tractors",
        EngineLayout.WingTandemPairs => "Two wing tandem pairs",
        EngineLayout.NoseAndWingTandemPairs => "Nose tractor and two wing tandem pairs",
        EngineLayout.CenterAndWingTandems => "Centreline tandem and two wing tandem pairs",
        EngineLayout.WingTandemsAndSingles => "Two wing tandem pairs and two wing tractors",
        EngineLayout.JetFuselageInternal => "Internal fuselage jets",
        EngineLayout.JetWingRoots => "Internal wing-root jets",
        EngineLayout.JetUnderwing => "Individual underwing nacelles",
        EngineLayout.JetRear => "Rear fuselage jets",
        EngineLayout.JetUnderwingAndTail => "Two underwing jets and central tail jet",
        EngineLayout.JetRearAndTail => "Two rear jets and central tail jet",
        EngineLayout.JetPairedUnderwing => "Two paired underwing nacelles",
        EngineLayout.JetMixedUnderwing => "Paired inner and individual outer underwing nacelles",
        _ => throw new ArgumentOutOfRangeException(nameof(layout))
    };

    public static string DisplayName(PropellerPitch pitch) => pitch switch
    {
        PropellerPitch.FixedShortField => "Fixed pitch — short field",
        PropellerPitch.FixedUniversal => "Fixed pitch — universal",
        PropellerPitch.FixedCruise => "Fixed pitch — cruise",
        PropellerPitch.TwoPosition => "Two-position pitch",
        PropellerPitch.ConstantSpeed => "Constant-speed",
        _ => throw new ArgumentOutOfRangeException(nameof(pitch))
    };

    public static PropulsionInstallationReport Calculate(Engine engine, AirframeParameters airframe)
    {
        if (engine is null)
        {
            throw new ArgumentNullException(nameof(engine));
        }

        if (airframe is null)
        {
            throw new ArgumentNullException(nameof(airframe));
        }

        // This runs first so that undefined enum values and out-of-range blade counts fail before
        // the blade count is used as a table index.
        ValidateSelections(airframe.EngineLayout, airframe.PropellerPitch, airframe.PropellerBladeCount);

        EngineType type = engine.Definition.EngineType;
        bool jet = type is EngineType.Turbojet or EngineType.Turbofan;
        EngineLayout resolved = ResolveLayout(airframe.EngineLayout, jet, airframe.EngineCount);
        List<InstalledEngineGroup> groups = BuildGroups(resolved, airframe.EngineCount);

        // These defaults are what jets keep: 0.82 efficiencies, a neutral gear length of 1, no
        // added gear cost or mass, and a propeller service factor of 1.
        double takeoff = 0.82;
        double cruise = 0.82;
        double gearLength = 1;
        double gearCost = 0;
        double gearMass = 0;
        double propService = 1;

        if (!jet)
        {
            if (engine.Parameters.HasReverseThrust && airframe.PropellerPitch != PropellerPitch.ConstantSpeed)
            {
                throw new InvalidOperationException("Reverse thrust requires a compatible constant-speed propeller.");
            }

            (double TakeoffBase, double CruiseBase, double GearBase, double GearCost, double ServiceBase) profile =
                airframe.PropellerPitch switch
                {
                    PropellerPitch.FixedShortField => (0.83, 0.62, 1, 1, 1),
                    PropellerPitch.FixedUniversal => (0.7, 0.76, 1, 1, 1),
                    PropellerPitch.FixedCruise => (0.56, 0.83, 1, 1, 1),
                    PropellerPitch.TwoPosition => (0.77, 0.8, 1.25, 1.1, 1.1),
                    PropellerPitch.ConstantSpeed => (0.83, 0.86, 1.6, 1.2, 1.2),
                    _ => throw new ArgumentOutOfRangeException(nameof(PropellerPitch))
                };

            // For example, 3 blades give index 1.
            int bladeIndex = airframe.PropellerBladeCount - 2;
            double[] takeoffAdjustment = { 0, 0.01, 0.02, 0.025, 0.03, 0.033, 0.035 };
            double[] cruiseAdjustment = { 0.005, 0, -0.005, -0.01, -0.015, -0.02, -0.025 };
            double[] gearMultiplier = { 1, 1.2, 1.45, 1.7, 1.95, 2.25, 2.55 };
            double[] gearCostMultiplier = { 1, 1.1, 1.2, 1.3, 1.4, 1.5, 1.6 };

            // Worked example: constant-speed pitch with 4 blades (index 2) gives takeoff
            // 0.83+0.02=0.85 and cruise 0.86−0.005=0.855, both inside the 0.55–0.87 clamp.
            takeoff = Numeric.Clamp(profile.TakeoffBase + takeoffAdjustment[bladeIndex], 0.55, 0.87);
            cruise = Numeric.Clamp(profile.CruiseBase + cruiseAdjustment[bladeIndex], 0.55, 0.87);

            EngineAltitudePerformance takeoffPower = engine.Performance.GetPerformanceAtAltitude(0);
            double takeoffOutput = takeoffPower.Output;
            // The length rises with sea-level output and falls as blades are added. At 300 output
            // and 3 blades it is exactly 1. At 600 output and 2 blades it is about
            // 1.366×1.250≈1.71, which is still under the limit.
            gearLength = System.Math.Pow(takeoffOutput / 300.0, 0.45)
                * System.Math.Pow(3.0 / airframe.PropellerBladeCount, 0.55);
            // The tiny margin above 1.8 lets a value that should be exactly 1.8, but carries
            // rounding error, pass. The 0.75 floor is applied only after this check.
            if (gearLength > 1.8000000001)
            {
                throw new InvalidOperationException("Propeller requires excessive landing gear clearance. Add blades or select a lower-power engine.");
            }
            gearLength = System.Math.Max(0.75, gearLength);

            // Both gear cost and gear mass scale linearly with the engine count. Cost is driven by
            // production cost and mass by takeoff output, and each is multiplied by its own blade
            // table entry and pitch-profile entry.
            gearCost = 0.12 * engine.Performance.CompleteProductionCost * gearMultiplier[bladeIndex]
                * profile.GearBase * airframe.EngineCount;
            gearMass = (8 + 0.05 * takeoffOutput) * gearCostMultiplier[bladeIndex]
                * profile.GearCost * airframe.EngineCount;
            // For example, constant-speed pitch with 4 blades gives 1.2×1.08=1.296.
            propService = profile.ServiceBase * (1 + 0.04 * bladeIndex);
        }

        // This factor also applies to jets, unlike the propeller factor.
        double reverseService = engine.Parameters.HasReverseThrust ? 1.1 : 1;
        // Each group record is copied with its service multiplier scaled by both factors. For a
        // jet without reverse thrust both factors are 1, so the copies equal the originals.
        groups = groups
            .Select(g => g with
            {
                ServiceLaborMultiplier = g.ServiceLaborMultiplier * propService * reverseService
            })
            .ToList();

        // Mount cost shares are fractions of one engine's production cost per engine, and gear
        // cost is added on top. The total is later split into 65% material and 35% labour,
        // converted to man-days at 80 per day.
        double totalMaterial = groups.Sum(g => g.Count * g.MountCostShare) * engine.Performance.CompleteProductionCost + gearCost;
        // Each engine in a group flagged InsideWing removes 3% of wing lift and adds 2% profile
        // drag. For example, two such engines give 0.94 and 1.04.
        int insideWingEngines = groups.Where(g => g.InsideWing).Sum(g => g.Count);
        // The drag factor scales only the part of gear length beyond 1. Fixed gear at length 1.5
        // gives 1+0.6×0.5=1.3, and a jet's length of 1 always gives 1.
        double gearDrag = airframe.LandingGearType switch
        {
            LandingGearType.Fixed => 0.6,
            LandingGearType.SemiRetractable => 0.3,
            _ => 0.05
        };

        // The reliability bonus is given only to multi-engine propeller aircraft with
        // constant-speed pitch.
        return new PropulsionInstallationReport
        {
            Layout = resolved,
            Groups = Array.AsReadOnly(groups.ToArray()),
            TakeoffEfficiency = takeoff,
            CruiseEfficiency = cruise,
            GearLengthMultiplier = gearLength,
            GearCostMultiplier = System.Math.Pow(gearLength, 1.3),
            GearMassMultiplier = 0.7 + 0.3 * gearLength,
            GearDragMultiplier = 1 + gearDrag * (gearLength - 1),
            WingLiftMultiplier = 1 - 0.03 * insideWingEngines,
            WingProfileDragMultiplier = 1 + 0.02 * insideWingEngines,
            AdditionalMassKilograms = groups.Sum(g => g.Count * g.MountMassShare) * engine.Performance.Weight.Kilograms + gearMass,
            AdditionalMaterialCost = totalMaterial * 0.65,
            AdditionalManDays = totalMaterial * 0.35 / 80,
            OverallReliabilityBonus = !jet && airframe.EngineCount > 1 && airframe.PropellerPitch == PropellerPitch.ConstantSpeed ? 0.005 : 0,
            PropellerServiceLaborMultiplier = propService
        };
    }

    /// <summary>
    /// Expands a resolved layout into named groups with drag, mass, cost, reliability, service and
    /// lift factors. For example, NoseAndWingTractors with 5 engines gives one nose group of 1 and
    /// one wing group of 4.
    /// </summary>
    private static List<InstalledEngineGroup> BuildGroups(EngineLayout layout, int count)
    {
        var result = new List<InstalledEngineGroup>();
        // Groups with a count of zero are skipped. The arguments are reordered into the
        // InstalledEngineGroup constructor's order, with lift defaulting to 1 and the root flag to
        // false.
        void Add(string id, int n, double drag, double mass, double cost, double reliability, double service, double lift = 1, bool root = false)
        { if (n > 0) result.Add(new(id, n, lift, reliability, service, drag, mass, cost, root)); }
        void Nose(int n) => Add("nose", n, 0.65, 0.04, 0.03, 1, 1);
        void Wings(int n) => Add("wing-tractor", n, 1, 0.08, 0.06, 1, 1.03);
        // Each tandem adds a front group and a rear group, each holding `pairs` engines, so it
        // contributes 2×pairs engines. Only the rear engine gets the 0.92 reliability factor.
        void Tandem(int pairs, bool centre)
        {
            string id = centre ? "centre-tandem" : "wing-tandem";
            Add(id + ":front", pairs, centre ? .75 : .8, centre ? .14 : .16, centre ? .14 : .16, 1, centre ? 1.15 : 1.18, .8);
            Add(id + ":rear", pairs, centre ? .75 : .8, centre ? .14 : .16, centre ? .14 : .16, .92, centre ? 1.15 : 1.18, .8);
        }
        void Underwing(int n) => Add("underwing", n, 1, .1, .08, 1, .7);
        void Rear(int n) => Add("rear", n, .9, .2, .16, .99, 1.15);
        void Tail(int n) => Add("central-tail", n, .6, .25, .25, .94, 1.3);
        switch (layout)
        {
            case EngineLayout.NoseTractor: Nose(1); break;
            case EngineLayout.WingTractors: Wings(count); break;
            case EngineLayout.CenterlineTandem: Tandem(1, true); break;
            case EngineLayout.NoseAndWingTractors: Nose(1); Wings(count - 1); break;
            case EngineLayout.WingTandemPairs: Tandem(2, false); break;
            case EngineLayout.NoseAndWingTandemPairs: Nose(1); Tandem(2, false); break;
            case EngineLayout.CenterAndWingTandems: Tandem(1, true); Tandem(2, false); break;
            case EngineLayout.WingTandemsAndSingles: Tandem(2, false); Wings(2); break;
            case EngineLayout.JetFuselageInternal: Add("internal", count, .55, .18, .16, .95, 1.2); break;
            case EngineLayout.JetWingRoots: Add("wing-root", count, .55, .18, .16, .95, 1.2, 1, true); break;
            case EngineLayout.JetUnderwing: Underwing(count); break;
            case EngineLayout.JetRear: Rear(count); break;
            case EngineLayout.JetUnderwingAndTail: Underwing(2); Tail(1); break;
            case EngineLayout.JetRearAndTail: Rear(2); Tail(1); break;
            // Unlike the other cases, this count is fixed at 4 regardless of `count`. That gives 4
            // engines here and 6 with the two extra underwing engines in JetMixedUnderwing.
            case EngineLayout.JetPairedUnderwing: Add("paired-underwing", 4, .85, .12, .1, .99, .784); break;
            case EngineLayout.JetMixedUnderwing: Add("paired-underwing", 4, .85, .12, .1, .99, .784); Underwing(2); break;
            default: throw new ArgumentOutOfRangeException(nameof(layout));
        }
        // This is the last guard that a layout's fixed counts agree with the requested count. For
        // example, WingTandemPairs always produces 4 engines.
        if (result.Sum(g => g.Count) != count) throw new InvalidOperationException("Installation engine count mismatch.");
        return result;
    }
}
