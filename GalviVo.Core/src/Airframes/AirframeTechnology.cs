/*
 * Stores a dated pair of technology multipliers and checks them against the bounds kept by
 * HistoricalCampaignTechnologyModifiers. It also blends a family snapshot with a type snapshot
 * into eight weighted effect indices. FromModifiers sanitizes campaign modifiers before it builds
 * and validates a snapshot, and Resolve validates both snapshots before blending them. A record of
 * wing profile coefficients closes the file.
 */
using System;
using GalviVo.Core.Campaign;

namespace GalviVo.Core.Airframes
{
    public sealed record AirframeTechnologySnapshot
    {
        /// <summary>
        /// The constructor only assigns values, so code that calls it directly must call Validate
        /// itself.
        /// </summary>
        public AirframeTechnologySnapshot(int Year, int Month, double AirframeEfficiencyMultiplier, double AerodynamicsEfficiencyMultiplier, string Origin = "approval", int ModelVersion = 2)
        { this.Year = Year; this.Month = Month; this.AirframeEfficiencyMultiplier = AirframeEfficiencyMultiplier; this.AerodynamicsEfficiencyMultiplier = AerodynamicsEfficiencyMultiplier; this.Origin = Origin; this.ModelVersion = ModelVersion; }
        public int Year { get; init; }
        public int Month { get; init; }
        public double AirframeEfficiencyMultiplier { get; init; }
        public double AerodynamicsEfficiencyMultiplier { get; init; }
        public string Origin { get; init; }
        public int ModelVersion { get; init; }

        /// <summary>
        /// The modifiers pass through Sanitize first, and Validate still runs on the result, so any
        /// value it rejects throws here.
        /// </summary>
        public static AirframeTechnologySnapshot FromModifiers(int year, int month, HistoricalCampaignTechnologyModifiers modifiers, string origin = "approval")
        { var m = HistoricalCampaignTechnologyModifiers.Sanitize(modifiers); var s = new AirframeTechnologySnapshot(year, month, m.AirframeEfficiencyMultiplier, m.AerodynamicsEfficiencyMultiplier, origin); s.Validate(); return s; }
        public void Validate()
        {
            // Year must fall in 1–9999 and Month in 1–12; a bad month is also reported under the
            // Year parameter name.
            if (Year < 1 || Year > 9999 || Month < 1 || Month > 12) throw new ArgumentOutOfRangeException(nameof(Year), "Technology snapshot requires a valid approval month.");
            // Only model version 2 is accepted, which is also the constructor default.
            if (ModelVersion != 2) throw new ArgumentOutOfRangeException(nameof(ModelVersion));
            // The probe round-trips both multipliers through the modifiers constructor. If either
            // one comes back changed, it lay outside what that constructor keeps and is rejected.
            // A NaN always fails because NaN never equals itself.
            var probe = new HistoricalCampaignTechnologyModifiers(1, AirframeEfficiencyMultiplier, AerodynamicsEfficiencyMultiplier, 1);
            if (probe.AirframeEfficiencyMultiplier != AirframeEfficiencyMultiplier || probe.AerodynamicsEfficiencyMultiplier != AerodynamicsEfficiencyMultiplier)
                throw new ArgumentOutOfRangeException(nameof(AirframeEfficiencyMultiplier), "Snapshot indices must be finite and within existing technology bounds.");
        }

        public void Deconstruct(out int Year, out int Month, out double AirframeEfficiencyMultiplier, out double AerodynamicsEfficiencyMultiplier, out string Origin, out int ModelVersion)
        { Year = this.Year; Month = this.Month; AirframeEfficiencyMultiplier = this.AirframeEfficiencyMultiplier; AerodynamicsEfficiencyMultiplier = this.AerodynamicsEfficiencyMultiplier; Origin = this.Origin; ModelVersion = this.ModelVersion; }
    }

    public sealed record AirframeTechnologyEffects(double FuselageMass, double WingMass, double SystemsMass, double BodyDrag, double ProfileDrag, double Lift, double Materials, double Work)
    {
        /// <summary>
        /// Any NaN, infinite, zero or negative index throws, and the error names the record rather
        /// than the field.
        /// </summary>
        public void Validate()
        { foreach (var value in new[] {FuselageMass,WingMass,SystemsMass,BodyDrag,ProfileDrag,Lift,Materials,Work}) if (double.IsNaN(value)||double.IsInfinity(value)||value<=0) throw new ArgumentOutOfRangeException(nameof(AirframeTechnologyEffects),"Technology effects must be finite positive indices."); }
        public static AirframeTechnologyEffects Resolve(AirframeTechnologySnapshot family,AirframeTechnologySnapshot type)
        {
            if(family is null) throw new ArgumentNullException(nameof(family)); if(type is null) throw new ArgumentNullException(nameof(type)); family.Validate(); type.Validate();
            // The share is the weight given to the family value; for example, family 0.9, type 1.1
            // and share 0.7 give 0.63 + 0.33 = 0.96.
            double structural(double share)=>share*family.AirframeEfficiencyMultiplier+(1-share)*type.AirframeEfficiencyMultiplier;
            double aero(double share)=>share*family.AerodynamicsEfficiencyMultiplier+(1-share)*type.AerodynamicsEfficiencyMultiplier;
            // The arguments follow the positional order. Fuselage mass leans on the family at 0.7,
            // systems mass mostly on the type at 0.2, and profile drag on the family at 0.75.
            return new AirframeTechnologyEffects(structural(.7),structural(.6),structural(.2),aero(.5),aero(.75),aero(.6),structural(.6),structural(.5));
        }
    }


    public sealed record ModularWingProfile(string Name,string Inspiration,double MaximumLiftCoefficient,double ProfileDragCoefficient,
        double WingMassMultiplier,double WingCostMultiplier,double WingWorkMultiplier,double DesignLoadFactor,double ThicknessRatio);
}
