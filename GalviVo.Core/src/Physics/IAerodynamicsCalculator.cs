/*
 * Declares dynamic pressure, lift and drag computed from air density, airspeed, reference area and
 * a coefficient. Dynamic pressure comes back as a plain double, while lift and drag come back as
 * forces.
 */
using GalviVo.Core.Units;

namespace GalviVo.Core.Physics;

public interface IAerodynamicsCalculator
{
    double CalculateDynamicPressure(Density airDensity, Speed airspeed);
    Force CalculateLift(Density airDensity, Speed airspeed, Area referenceArea, double liftCoefficient);
    Force CalculateDrag(Density airDensity, Speed airspeed, Area referenceArea, double dragCoefficient);
}
