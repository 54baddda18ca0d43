/*
 * Derives a wing profile from an airframe's design speed, payload-agility and profile-efficiency
 * settings. Speed selects two neighbouring rows of a speed table and interpolates between them.
 * The agility and efficiency settings each map to a position in a five-row table, which scales
 * lift, drag, mass and cost. A separate helper gives a drag multiplier for flying above the design
 * speed.
 */
using System;

namespace GalviVo.Core.Airframes;

using Math = System.Math;

public static class WingProfileCalculator
{
    private sealed record SpeedPoint(double Speed, string Name, string Inspiration, double Lift, double Drag, double Thickness, double Mass, double Cost);
    /// <summary>
    /// Rows are sorted by ascending speed; the interpolation loop in Calculate depends on this
    /// order.
    /// </summary>
    private static readonly SpeedPoint[] SpeedPoints = { new(100,"STOL","NACA 4418",2.1,0.020,0.18,1.10,1.05),new(200,"Utility","NACA 4415",1.85,0.014,0.15,0.95,0.95),new(350,"Universal","NACA 23012",1.60,0.010,0.12,1.00,1.00),new(500,"Cruising","NACA 63-412",1.40,0.008,0.12,1.05,1.15),new(750,"High-speed","NACA 65-210",1.20,0.0075,0.10,1.15,1.35),new(1000,"Transonic","NASA SC(2)-0410",1.05,0.0085,0.08,1.30,1.65),new(1400,"Supersonic","NACA 64A204",0.85,0.010,0.05,1.55,2.10),new(2000,"Very-high-speed","NACA 64A003",0.65,0.012,0.03,1.90,2.80) };
    /// <summary>
    /// Row position comes from agility mapped onto 0..4. Lift, drag, mass and cost use columns 0 to
    /// 3, and column 4 feeds the last scalar of the profile.
    /// </summary>
    private static readonly double[][] Orientation = { new[]{1.25,1.15,.90,.95,2.5},new[]{1.12,1.07,.95,.97,3},new[]{1,1,1,1,3.8},new[]{.94,.98,1.10,1.12,4.8},new[]{.88,1,1.25,1.30,6} };
    /// <summary>
    /// Row position comes from efficiency mapped onto 0..4. Drag, mass, cost and lift use columns 0
    /// to 3, and column 4 feeds the last scalar of the profile.
    /// </summary>
    private static readonly double[][] Efficiency = { new[]{1.20,1.12,.75,.90,.90},new[]{1.10,1.06,.87,.95,.95},new double[]{1,1,1,1,1},new[]{.90,.96,1.25,1.025,1.025},new[]{.80,.92,1.60,1.05,1.05} };
    public static ModularWingProfile Calculate(AirframeParameters parameters)
    {
        if (parameters is null) throw new ArgumentNullException(nameof(parameters));
        ValidateInputs(parameters);
        // Finds the first row faster than the design speed, stopping at the last row. For example,
        // 425 stops at index 3, giving 350 and 500 as the bounds.
        double designSpeed=parameters.WingDesignSpeedKph; int index=1; while(index<SpeedPoints.Length-1&&designSpeed>SpeedPoints[index].Speed)index++;
        // Validation keeps the fraction within [0, 1]. For 425 it is (425 - 350) / 150 = 0.5, and
        // a fraction of exactly 0.5 picks the lower row as the nearest.
        var lower=SpeedPoints[index-1]; var upper=SpeedPoints[index]; double fraction=(designSpeed-lower.Speed)/(upper.Speed-lower.Speed); var nearest=fraction<=.5?lower:upper;
        // Both settings map onto 0..4. For example, an agility of 0 gives 2 and an efficiency of
        // 100 gives 4.
        double orientation=(parameters.WingPayloadAgility+100)/50,efficiency=parameters.WingProfileEfficiency/25;
        // High agility at moderate speed replaces the nearest row's inspiration with the fixed
        // string.
        string inspiration=parameters.WingPayloadAgility>=75&&designSpeed<=600?"NACA 0012":nearest.Inspiration;
        string name=inspiration+" — modified";
        double cost=Lerp(lower.Cost,upper.Cost,fraction)*Sample(Orientation,orientation,3)*Sample(Efficiency,efficiency,2);
        // Thickness is interpolated from speed alone. The last scalar before it uses only the two
        // tables and no speed data.
        return new(name,inspiration,Lerp(lower.Lift,upper.Lift,fraction)*Sample(Orientation,orientation,0)*Sample(Efficiency,efficiency,3),Lerp(lower.Drag,upper.Drag,fraction)*Sample(Orientation,orientation,1)*Sample(Efficiency,efficiency,0),Lerp(lower.Mass,upper.Mass,fraction)*Sample(Orientation,orientation,2)*Sample(Efficiency,efficiency,1),cost,cost,Sample(Orientation,orientation,4)*Sample(Efficiency,efficiency,4),Lerp(lower.Thickness,upper.Thickness,fraction));
    }
    public static double CalculateSpeedDragMultiplier(double speedKph,double designSpeedKph)
    {
        if(!IsFinite(speedKph)||speedKph<0)throw new ArgumentOutOfRangeException(nameof(speedKph));
        if(!IsFinite(designSpeedKph)||designSpeedKph<100||designSpeedKph>2000)throw new ArgumentOutOfRangeException(nameof(designSpeedKph));
        // Returns 1 at or below design speed and grows with the square of the overspeed. For
        // example, 600 against a design speed of 500 gives 1 + 4 × 0.2² = 1.16.
        double overspeed=Math.Max(0,speedKph/designSpeedKph-1);return 1+4*overspeed*overspeed;
    }
    /// <summary>
    /// The limits here keep the speed interpolation fraction and both table positions within the
    /// table bounds; NaN and infinity are rejected.
    /// </summary>
    public static void ValidateInputs(AirframeParameters parameters)
    {
        if(!IsFinite(parameters.WingDesignSpeedKph)||parameters.WingDesignSpeedKph<100||parameters.WingDesignSpeedKph>2000)throw new ArgumentOutOfRangeException(nameof(parameters.WingDesignSpeedKph));
        if(!IsFinite(parameters.WingPayloadAgility)||parameters.WingPayloadAgility<-100||parameters.WingPayloadAgility>100)throw new ArgumentOutOfRangeException(nameof(parameters.WingPayloadAgility));
        if(!IsFinite(parameters.WingProfileEfficiency)||parameters.WingProfileEfficiency<0||parameters.WingProfileEfficiency>100)throw new ArgumentOutOfRangeException(nameof(parameters.WingProfileEfficiency));
    }
    private static bool IsFinite(double value)=>!double.IsNaN(value)&&!double.IsInfinity(value);
    /// <summary>
    /// Sample caps the row at 3, so a position of 4 reads row 4 with a weight of 1 instead of
    /// indexing past the end.
    /// </summary>
    private static double Lerp(double a,double b,double t)=>a+(b-a)*t;private static double Sample(double[][] table,double position,int column){int row=Math.Min(3,(int)Math.Floor(position));return Lerp(table[row][column],table[row+1][column],position-row);
}
}
