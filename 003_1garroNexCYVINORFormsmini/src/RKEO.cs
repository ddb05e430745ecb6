/*
 * Computes a single coefficient from several lookup tables, using linear interpolation between
 * table points. calcRKEO is the entry point. It asks r0 for a geometry coefficient, CN for a
 * coefficient chosen by region and angle, and FacadeBrightness for a value keyed by rF. It then
 * multiplies these with the three public static factors and with the inputs Eb and Ezd. r0 turns
 * four lengths into three clamped ratios and rebuilds two r0_params tables through
 * fillValueOfStructV0 on every call. It reads the tables through findr0, which brackets each ratio
 * with findSegment and fetches corner values with getValueFromDictionary.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

/// <summary>
/// Holds only static members, so every caller shares the three factor fields, and a change to one
/// affects every later calcRKEO result.
/// </summary>
class RKEO
{
    /// <summary>
    /// Multiplies only the bF·Ezd term inside calcRKEO, not Eb, so the default of 1 leaves that
    /// term unscaled.
    /// </summary>
    public static double ZdjScaleFactor = 1;
    /// <summary>
    /// Applied in calcRKEO to the product cN·r0, before MassFactor.
    /// </summary>
    public static double BaseOpticalDepth = 0.7;
    /// <summary>
    /// Applied in calcRKEO after BaseOpticalDepth, so the two act as one combined factor of 0.7 ×
    /// 0.83 = 0.581 with the defaults.
    /// </summary>
    public static double MassFactor = 0.83;

    /// <summary>
    /// Номер административного округа из модели
    /// </summary>
    /// <returns> Номер коэффициента административного округа </returns>
    public static int findNumberOfAdmR(double longitude, double latitude) {
        // Returns the same shared Model.ADMREG value that calcRKEO passes to CN, so both paths see
        // the same region number.
        return Model.ADMREG;
    }

    /// <summary>
    /// Returns a coefficient for region admR at angle hor in radians. Region 1 is constant. Regions
    /// 2–5 each hold five values for the angles 0, π/4, π/2, 3π/4 and π, mirrored for π to 2π, so
    /// 5π/4 uses the 3π/4 value. Between these angles the value is interpolated linearly.
    /// </summary>
    public static double CN(int admR, double hor) {
        // An admR outside 1–5 matches no case and ends at the final return 0.0.
        switch (admR)
        {
            case 1:
                // Region 1 ignores hor entirely.
                return 1;
            case 2:
                // Index i belongs to angle i·π/4 for i = 0..4. Indexes 1..3 are reused for the
                // angles 7π/4, 3π/2 and 5π/4 on the way back to 2π.
                var admr2 = new List<double>()
                {
                    1.11, 1.11, 1.11, 1.18, 1.18
                };
                // The direct checks compare doubles exactly, so only bit-identical angles take
                // them. Any near miss goes to the interpolation below, which yields the same value
                // at those points. For example, hor = π/4 lands in octant 0 with fraction 1,
                // giving admr2[1].
                if (hor == 0)
                {
                    return admr2[0];
                } else if (hor == Math.PI) 
                {
                    return admr2[4];
                } else if (hor == Math.PI / 2 || hor == Math.PI / 2 + Math.PI) 
                { 
                    return admr2[2];
                } else if (hor == Math.PI / 4 || hor == 3 * Math.PI / 4 + Math.PI) 
                {
                    return admr2[1];
                } else if (hor == 3 * Math.PI / 4 || hor == Math.PI / 4 + Math.PI) 
                {
                    return admr2[3];
                } else
                {
                    // Subtracts π/4 until the remainder is no longer positive, so octants ends as
                    // the number of quarter-π steps needed to reach hor. For hor = 5π/8 it takes
                    // three steps (3π/8, π/8, −π/8), so octants = 3.
                    double rRad = hor;
                    int octants = 0;
                    // предель по градусам
                    if (hor > 0) {
                        do
                        {
                            rRad = rRad - Math.PI / 4;
                            octants++;
                        } while (rRad > 0);
                    }
                        
                    // For hor in (0, 2π) this gives octant 0..7. A negative hor skips the loop,
                    // leaving octant −1, which no case handles, so the result falls through to
                    // 0.0. A hor beyond 2π gives an octant above 7, with the same outcome.
                    var octant = octants - 1;
    
                    // Fraction of the way through the octant, in (0, 1]. For hor = 5π/8 and octant
                    // 2 it is (5π/8 − π/2)/(π/4) = 0.5.
                    double outI1 = (hor - Math.PI / 4 * octant) / (Math.PI / 4);
                    // Cases 0–3 climb from index 0 toward index 4. Cases 4–7 walk back from index
                    // 4 toward index 0, which makes the curve symmetric about π.
                    switch (octant)
                    {
                        case 0:
                            // Octant 0 goes from admr2[0] at angle 0 toward admr2[1] at π/4. For
                            // region 2 both values are 1.11, so the result stays 1.11.
                            double order1 = admr2[1] - admr2[0];
                            outI1 = order1 * outI1;
                            return admr2[0] + outI1;
                        case 1:
                            double order2 = admr2[2] - admr2[1];
                            outI1 = order2 * outI1;
                            return admr2[1] + outI1;
                        case 2:
                            // For hor = 5π/8 this gives 1.11 + (1.18 − 1.11)·0.5 = 1.145.
                            double order3 = admr2[3] - admr2[2];
                            outI1 = order3 * outI1;
                            return admr2[2] + outI1;
                        case 3:
                            double order4 = admr2[4] - admr2[3];
                            outI1 = order4 * outI1;
                            return admr2[3] + outI1;
                        case 4:
                            // The mirrored cases start at the higher index and subtract. At the
                            // start of octant 4 (fraction near 0) the result is admr2[4], and at
                            // its end it is admr2[3], matching the 5π/4 direct check.
                            double order5 = admr2[4] - admr2[3];
                            outI1 = order5 * outI1;
                            return admr2[4] - outI1;
                        case 5:
                            double order6 = admr2[3] - admr2[2];
                            outI1 = order6 * outI1;
                            return admr2[3] - outI1;
                        case 6:
                            double order7 = admr2[2] - admr2[1];
                            outI1 = order7 * outI1;
                            return admr2[2] - outI1;
                        case 7:
                            double order8 = admr2[1] - admr2[0];
                            outI1 = order8 * outI1;
                            return admr2[1] - outI1;
                    }
                }
                // Reached only when octant is outside 0–7.
                break;
            case 3:
                // Same scheme as region 2, with this region's five values.
                var admr3 = new List<double>()
                {
                    0.91, 0.91, 0.91, 1, 1
                };
                // The extra semicolon after this return is an empty statement and has no effect.
                if (hor == 0)
                {
                    return admr3[0]; ;
                } else if (hor == Math.PI) 
                {
                    return admr3[4];
                } else if (hor == Math.PI / 2 || hor == Math.PI / 2 + Math.PI) 
                { 
                    return admr3[2];
                } else if (hor == Math.PI / 4 || hor == 3 * Math.PI / 4 + Math.PI) 
                {
                    return admr3[1];
                } else if (hor == 3 * Math.PI / 4 || hor == Math.PI / 4 + Math.PI) 
                {
                    return admr3[3];
                } else
                {
                    double rRad = hor;
                    int octants = 0;
                    // предель по градусам
                    if (hor > 0) {
                        do
                        {
                            rRad = rRad - Math.PI / 4;
                            octants++;
                        } while (rRad > 0);
                    }
                    // Same octant rule: negative hor gives −1 and falls through to 0.0.
                    var octant = octants - 1;

                    double outI1 = (hor - Math.PI / 4 * octant) / (Math.PI / 4);
                    switch (octant)
                    {
                        case 0:
                            double order1 = admr3[1] - admr3[0];
                            outI1 = order1 * outI1;
                            return admr3[0] + outI1;
                        case 1:
                            double order2 = admr3[2] - admr3[1];
                            outI1 = order2 * outI1;
                            return admr3[1] + outI1;
                        case 2:
                            double order3 = admr3[3] - admr3[2];
                            outI1 = order3 * outI1;
                            return admr3[2] + outI1;
                        case 3:
                            double order4 = admr3[4] - admr3[3];
                            outI1 = order4 * outI1;
                            return admr3[3] + outI1;
                        case 4:
                            // For region 3 indexes 3 and 4 are both 1, so octant 4 returns 1
                            // across its whole range.
                            double order5 = admr3[4] - admr3[3];
                            outI1 = order5 * outI1;
                            return admr3[4] - outI1;
                        case 5:
                            double order6 = admr3[3] - admr3[2];
                            outI1 = order6 * outI1;
                            return admr3[3] - outI1;
                        case 6:
                            double order7 = admr3[2] - admr3[1];
                            outI1 = order7 * outI1;
                            return admr3[2] - outI1;
                        case 7:
                            double order8 = admr3[1] - admr3[0];
                            outI1 = order8 * outI1;
                            return admr3[1] - outI1;
                    }
                }
                break;
            case 4:
                // Same scheme as region 2, with this region's five values.
                var admr4 = new List<double>()
                {
                    0.83, 0.83, 0.91, 0.91, 0.91
                };
                if (hor == 0)
                {
                    return admr4[0];
                } else if (hor == Math.PI) 
                {
                    return admr4[4];
                } else if (hor == Math.PI / 2 || hor == Math.PI / 2 + Math.PI) 
                { 
                    return admr4[2];
                } else if (hor == Math.PI / 4 || hor == 3 * Math.PI / 4 + Math.PI) 
                {
                    return admr4[1];
                } else if (hor == 3 * Math.PI / 4 || hor == Math.PI / 4 + Math.PI) 
                {
                    return admr4[3];
                } else
                {
                    double rRad = hor;
                    int octants = 0;
                    // предель по градусам
                    if (hor > 0) {
                        do
                        {
                            rRad = rRad - Math.PI / 4;
                            octants++;
                        } while (rRad > 0);
                    }
                    var octant = octants - 1;

                    double outI1 = (hor - Math.PI / 4 * octant) / (Math.PI / 4);
                    switch (octant)
                    {
                        case 0:
                            // From angle 0 to π/4 both values are 0.83, and the rise to 0.91
                            // happens in octant 1. For example, 3π/8 gives 0.83 + 0.08·0.5 = 0.87.
                            double order1 = admr4[1] - admr4[0];
                            outI1 = order1 * outI1;
                            return admr4[0] + outI1;
                        case 1:
                            double order2 = admr4[2] - admr4[1];
                            outI1 = order2 * outI1;
                            return admr4[1] + outI1;
                        case 2:
                            double order3 = admr4[3] - admr4[2];
                            outI1 = order3 * outI1;
                            return admr4[2] + outI1;
                        case 3:
                            double order4 = admr4[4] - admr4[3];
                            outI1 = order4 * outI1;
                            return admr4[3] + outI1;
                        case 4:
                            double order5 = admr4[4] - admr4[3];
                            outI1 = order5 * outI1;
                            return admr4[4] - outI1;
                        case 5:
                            double order6 = admr4[3] - admr4[2];
                            outI1 = order6 * outI1;
                            return admr4[3] - outI1;
                        case 6:
                            double order7 = admr4[2] - admr4[1];
                            outI1 = order7 * outI1;
                            return admr4[2] - outI1;
                        case 7:
                            double order8 = admr4[1] - admr4[0];
                            outI1 = order8 * outI1;
                            return admr4[1] - outI1;
                    }
                }
                break;
            case 5:
                // Same scheme again. Here only index 4 differs, so the value changes only in
                // octants 3 and 4, around the angle π.
                var admr5 = new List<double>()
                {
                    1.25, 1.25, 1.25, 1.25, 1.33
                };
                if (hor == 0)
                {
                    return admr5[0];
                } else if (hor == Math.PI) 
                {
                    return admr5[4];
                } else if (hor == Math.PI / 2 || hor == Math.PI / 2 + Math.PI) 
                { 
                    return admr5[2];
                } else if (hor == Math.PI / 4 || hor == 3 * Math.PI / 4 + Math.PI) 
                {
                    return admr5[1];
                } else if (hor == 3 * Math.PI / 4 || hor == Math.PI / 4 + Math.PI) 
                {
                    return admr5[3];
                } else
                {
                    double rRad = hor;
                    int octants = 0;
                    // предель по градусам
                    if (hor > 0) {
                        do
                        {
                            rRad = rRad - Math.PI / 4;
                            octants++;
                        } while (rRad > 0);
                    }
                    var octant = octants - 1;

                    double outI1 = (hor - Math.PI / 4 * octant) / (Math.PI / 4);
                    switch (octant)
                    {
                        case 0:
                            double order1 = admr5[1] - admr5[0];
                            outI1 = order1 * outI1;
                            return admr5[0] + outI1;
                        case 1:
                            double order2 = admr5[2] - admr5[1];
                            outI1 = order2 * outI1;
                            return admr5[1] + outI1;
                        case 2:
                            double order3 = admr5[3] - admr5[2];
                            outI1 = order3 * outI1;
                            return admr5[2] + outI1;
                        case 3:
                            double order4 = admr5[4] - admr5[3];
                            outI1 = order4 * outI1;
                            return admr5[3] + outI1;
                        case 4:
                            // For hor = 9π/8 the fraction is 0.5, giving 1.33 − (1.33 − 1.25)·0.5
                            // = 1.29.
                            double order5 = admr5[4] - admr5[3];
                            outI1 = order5 * outI1;
                            return admr5[4] - outI1;
                        case 5:
                            double order6 = admr5[3] - admr5[2];
                            outI1 = order6 * outI1;
                            return admr5[3] - outI1;
                        case 6:
                            double order7 = admr5[2] - admr5[1];
                            outI1 = order7 * outI1;
                            return admr5[2] - outI1;
                        case 7:
                            double order8 = admr5[1] - admr5[0];
                            outI1 = order8 * outI1;
                            return admr5[1] - outI1;
                    }
                }
                break;
        }

        // Returned for an unknown admR and for angles outside (0, 2π) that miss the direct checks.
        return 0.0;
    }

    /// <summary>
    /// Evaluates 0.429·(1 + 4·e^(−0.7/cos vert)) for an angle vert in radians. At vert = 0 this is
    /// 0.429·(1 + 4·e^−0.7) ≈ 0.429·2.986 ≈ 1.281.
    /// </summary>
    public static double OvercastSkyFactor(double vert) {
        const double kz = 0.7;
        // sin(π/2 − vert) equals cos(vert). At vert = π/2 exactly the divisor is 0, the exponent
        // becomes −∞, Exp returns 0 and the result is 0.429. Past π/2 the cosine turns negative,
        // so the exponent turns positive and the result grows.
        double pow1 = -kz / Math.Sin(Math.PI / 2 - vert);
        return (1 + 4 * Math.Exp(pow1)) * 0.429;
    }

    /// <summary>
    /// Maps rF to a value by linear interpolation over seven table points. Inputs above 0.9 or
    /// below 0.1 are clamped to the end values.
    /// </summary>
    public static double FacadeBrightness(double rF) {
        // SortedDictionary enumerates keys in ascending order, and the bracket search below relies
        // on that order. There is no point between 0.6 and 0.9, so that span interpolates across
        // the whole gap.
        SortedDictionary<double, double> myDictionary = new SortedDictionary<double, double>() {
            {0.9,0.55},
            {0.6,0.37},
            {0.5,0.31},
            {0.4,0.24},
            {0.3,0.18},
            {0.2,0.12},
            {0.1,0.06},
        };
        // An exact key returns the stored value without interpolation.
        if (myDictionary.ContainsKey(rF)) {
            return myDictionary[rF];
        } else {
            // Clamping here means the loop only sees rF inside [0.1, 0.9] that is not itself a
            // key.
            if (rF > 0.9) {
                return myDictionary[0.9];
            }
            if (rF < 0.1) {
                return myDictionary[0.1];
            }
            // Starting at 0 is harmless. The first key, 0.1, cannot bracket rF at this point, so
            // previousKey becomes 0.1 before any interpolation uses it.
            double previousKey = 0;
            foreach (var key in myDictionary.Keys) {
                // Interpolates between the two neighbouring keys. rF = 0.75 falls between 0.6 and
                // 0.9: 0.37 + (0.15/0.3)·(0.55 − 0.37) = 0.46. rF = 0.45 gives 0.24 + 0.5·0.07 =
                // 0.275.
                if (rF < key && rF > previousKey) {
                    var befK = key - previousKey;
                    return myDictionary[previousKey] + (rF - previousKey) / befK * (myDictionary[key] - myDictionary[previousKey]);
                }
                else {
                    previousKey = key;
                }
            }
        }
        // Reached only when no pair brackets rF, as with NaN, for which every comparison is false.
        return 0;
    }

    /// <summary>
    /// Turns the lengths into three ratios, looks them up in two tables, and chooses or blends the
    /// tables by Z. Z is compared against 0.8 m converted to Revit internal units, so Z itself must
    /// already be in internal units.
    /// </summary>
    public static double r0(double dP, double h0l, double lT, double bP, double Z)
    {
        // X, M and Y become the three table coordinates (Coefficient1, Coefficient2,
        // Coefficient3). A zero dP or h0l gives infinities or NaN. An infinity is clamped below,
        // but NaN fails every comparison and passes through unchanged.
        double X = dP / h0l;
        double M = lT / dP;
        double Y = bP / dP;

        // Both tables are created empty and filled on each call, so no state carries over between
        // calls.
        Dictionary<r0_params, double> r0_k1_0 = new Dictionary<r0_params, double>();
        Dictionary<r0_params, double> r0_k1_1 = new Dictionary<r0_params, double>();
        fillValueOfStructV0(ref r0_k1_0, ref r0_k1_1);
        
        // The clamps keep each ratio inside the grid held by the tables: X in [1, 5], M in [0.1,
        // 0.9], Y in [0.5, 2]. This lets findSegment always find a lower and an upper grid value.
        if (X < 1)
        {
            X = 1;
        }
        if (M < 0.1)
        {
            M = 0.1;
        }
        if (Y < 0.5)
        {
            Y = 0.5;
        }
        if (X > 5)
        {
            X = 5;
        }
        if (M > 0.9)
        {
            M = 0.9;
        }
        if (Y > 2)
        {
            Y = 2;
        }

        // Z at or above 0.8 m reads only the first table filled (r0_1).
        if (Z >= UnitUtils.ConvertToInternalUnits(0.8, DisplayUnitType.DUT_METERS))
        {
            return findr0(r0_k1_0, X, M, Y);
        }
        // An exact zero reads only the second table (r0_2).
        if (Z == UnitUtils.ConvertToInternalUnits(0, DisplayUnitType.DUT_METERS))
        {

            return findr0(r0_k1_1, X, M, Y);
        }

        // Between 0 and 0.8 m the result moves linearly from the second table's value toward the
        // first. With X = 3, M = 0.5, Y = 1 and Z = 0.4 m: 2.16 + (2.52 − 2.16)·0.5 = 2.34. A
        // negative Z passes both tests and extrapolates below the second table's value.
        var v1 = findr0(r0_k1_1, X, M, Y);

        return (findr0(r0_k1_0, X, M, Y) - v1) * (Z / UnitUtils.ConvertToInternalUnits(0.8, DisplayUnitType.DUT_METERS)) + v1;
    }

    /// <summary>
    /// Fills two tables on the same grid. Coefficient1 takes 1, 3 or 5, and Coefficient3 takes 0.5,
    /// 1 or 2. Coefficient2 takes 0.1, 0.5 and 0.9 when Coefficient1 is 1, and 0.1 through 0.9 in
    /// steps of 0.1 when it is 3 or 5. That makes 63 entries per table. findSegment's coarse mode
    /// depends on the Coefficient1 = 1 rows having only those three Coefficient2 values.
    /// </summary>
    public static void fillValueOfStructV0(ref Dictionary<r0_params, double> r0_1, ref Dictionary<r0_params, double> r0_2) {
        // First table (r0_1 in this method, r0_k1_0 in r0), rows with Coefficient3 = 0.5.
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 1,
            Coefficient2 = 0.1,
            Coefficient3 = 0.5
        }, 1.03);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 1,
            Coefficient2 = 0.5,
            Coefficient3 = 0.5
        }, 1.56);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 1,
            Coefficient2 = 0.9,
            Coefficient3 = 0.5
        }, 2.59);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.1,
            Coefficient3 = 0.5
        }, 1.08);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.2,
            Coefficient3 = 0.5
        }, 1.27);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.3,
            Coefficient3 = 0.5
        }, 1.61);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.4,
            Coefficient3 = 0.5
        }, 2.1);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.5,
            Coefficient3 = 0.5
        }, 2.68);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.6,
            Coefficient3 = 0.5
        }, 3.35);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.7,
            Coefficient3 = 0.5
        }, 4.09);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.8,
            Coefficient3 = 0.5
        }, 4.9);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.9,
            Coefficient3 = 0.5
        }, 5.77);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.1,
            Coefficient3 = 0.5
        }, 1.14);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.2,
            Coefficient3 = 0.5
        }, 1.45);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.3,
            Coefficient3 = 0.5
        }, 2.02);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.4,
            Coefficient3 = 0.5
        }, 2.83);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.5,
            Coefficient3 = 0.5
        }, 3.81);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.6,
            Coefficient3 = 0.5
        }, 4.92);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.7,
            Coefficient3 = 0.5
        }, 6.15);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.8,
            Coefficient3 = 0.5
        }, 7.5);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.9,
            Coefficient3 = 0.5
        }, 8.95);

        // First table, rows with Coefficient3 = 1.
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 1,
            Coefficient2 = 0.1,
            Coefficient3 = 1
        }, 1.03);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 1,
            Coefficient2 = 0.5,
            Coefficient3 = 1
        }, 1.51);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 1,
            Coefficient2 = 0.9,
            Coefficient3 = 1
        }, 2.43);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.1,
            Coefficient3 = 1
        }, 1.08);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.2,
            Coefficient3 = 1
        }, 1.25);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.3,
            Coefficient3 = 1
        }, 1.55);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.4,
            Coefficient3 = 1
        }, 1.99);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.5,
            Coefficient3 = 1
        }, 2.52);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.6,
            Coefficient3 = 1
        }, 3.12);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.7,
            Coefficient3 = 1
        }, 3.78);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.8,
            Coefficient3 = 1
        }, 4.51);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.9,
            Coefficient3 = 1
        }, 5.29);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.1,
            Coefficient3 = 1
        }, 1.13);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.2,
            Coefficient3 = 1
        }, 1.41);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.3,
            Coefficient3 = 1
        }, 1.92);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.4,
            Coefficient3 = 1
        }, 2.65);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.5,
            Coefficient3 = 1
        }, 3.53);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.6,
            Coefficient3 = 1
        }, 4.53);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.7,
            Coefficient3 = 1
        }, 5.64);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.8,
            Coefficient3 = 1
        }, 6.85);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.9,
            Coefficient3 = 1
        }, 8.16);
        // First table, rows with Coefficient3 = 2.
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 1,
            Coefficient2 = 0.1,
            Coefficient3 = 2
        }, 1.02);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 1,
            Coefficient2 = 0.5,
            Coefficient3 = 2
        }, 1.39);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 1,
            Coefficient2 = 0.9,
            Coefficient3 = 2
        }, 2.11);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.1,
            Coefficient3 = 2
        }, 1.06);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.2,
            Coefficient3 = 2
        }, 1.19);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.3,
            Coefficient3 = 2
        }, 1.43);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.4,
            Coefficient3 = 2
        }, 1.77);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.5,
            Coefficient3 = 2
        }, 2.18);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.6,
            Coefficient3 = 2
        }, 2.65);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.7,
            Coefficient3 = 2
        }, 3.16);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.8,
            Coefficient3 = 2
        }, 3.73);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.9,
            Coefficient3 = 2
        }, 4.34);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.1,
            Coefficient3 = 2
        }, 1.1);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.2,
            Coefficient3 = 2
        }, 1.32);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.3,
            Coefficient3 = 2
        }, 1.72);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.4,
            Coefficient3 = 2
        }, 2.28);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.5,
            Coefficient3 = 2
        }, 2.97);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.6,
            Coefficient3 = 2
        }, 3.75);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.7,
            Coefficient3 = 2
        }, 4.61);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.8,
            Coefficient3 = 2
        }, 5.55);
        r0_1.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.9,
            Coefficient3 = 2
        }, 6.57);

        // Second table (r0_2 here, r0_k1_1 in r0), laid out on the same grid and in the same
        // order, with Coefficient3 = 0.5 first.
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 1,
            Coefficient2 = 0.1,
            Coefficient3 = 0.5
        }, 1.05);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 1,
            Coefficient2 = 0.5,
            Coefficient3 = 0.5
        }, 1.39);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 1,
            Coefficient2 = 0.9,
            Coefficient3 = 0.5
        }, 2.1);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.1,
            Coefficient3 = 0.5
        }, 1.06);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.2,
            Coefficient3 = 0.5
        }, 1.04);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.3,
            Coefficient3 = 0.5
        }, 1.27);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.4,
            Coefficient3 = 0.5
        }, 1.73);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.5,
            Coefficient3 = 0.5
        }, 2.29);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.6,
            Coefficient3 = 0.5
        }, 2.88);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.7,
            Coefficient3 = 0.5
        }, 3.47);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.8,
            Coefficient3 = 0.5
        }, 4.06);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.9,
            Coefficient3 = 0.5
        }, 4.65);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.1,
            Coefficient3 = 0.5
        }, 1.08);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.2,
            Coefficient3 = 0.5
        }, 1.06);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.3,
            Coefficient3 = 0.5
        }, 1.46);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.4,
            Coefficient3 = 0.5
        }, 2.24);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.5,
            Coefficient3 = 0.5
        }, 3.19);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.6,
            Coefficient3 = 0.5
        }, 4.19);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.7,
            Coefficient3 = 0.5
        }, 5.2);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.8,
            Coefficient3 = 0.5
        }, 6.2);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.9,
            Coefficient3 = 0.5
        }, 7.2);
        // Second table, rows with Coefficient3 = 1.
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 1,
            Coefficient2 = 0.1,
            Coefficient3 = 1
        }, 1.05);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 1,
            Coefficient2 = 0.5,
            Coefficient3 = 1
        }, 1.34);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 1,
            Coefficient2 = 0.9,
            Coefficient3 = 1
        }, 1.98);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.1,
            Coefficient3 = 1
        }, 1.06);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.2,
            Coefficient3 = 1
        }, 1.04);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.3,
            Coefficient3 = 1
        }, 1.24);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.4,
            Coefficient3 = 1
        }, 1.65);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.5,
            Coefficient3 = 1
        }, 2.16);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.6,
            Coefficient3 = 1
        }, 2.68);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.7,
            Coefficient3 = 1
        }, 3.22);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.8,
            Coefficient3 = 1
        }, 3.74);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.9,
            Coefficient3 = 1
        }, 4.27);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.1,
            Coefficient3 = 1
        }, 1.08);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.2,
            Coefficient3 = 1
        }, 1.06);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.3,
            Coefficient3 = 1
        }, 1.41);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.4,
            Coefficient3 = 1
        }, 2.11);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.5,
            Coefficient3 = 1
        }, 2.97);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.6,
            Coefficient3 = 1
        }, 3.87);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.7,
            Coefficient3 = 1
        }, 4.77);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.8,
            Coefficient3 = 1
        }, 5.67);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.9,
            Coefficient3 = 1
        }, 6.57);
        // Second table, rows with Coefficient3 = 2.
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 1,
            Coefficient2 = 0.1,
            Coefficient3 = 2
        }, 1.05);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 1,
            Coefficient2 = 0.5,
            Coefficient3 = 2
        }, 1.25);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 1,
            Coefficient2 = 0.9,
            Coefficient3 = 2
        }, 1.72);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.1,
            Coefficient3 = 2
        }, 1.06);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.2,
            Coefficient3 = 2
        }, 1.04);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.3,
            Coefficient3 = 2
        }, 1.19);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.4,
            Coefficient3 = 2
        }, 1.5);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.5,
            Coefficient3 = 2
        }, 1.89);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.6,
            Coefficient3 = 2
        }, 2.26);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.7,
            Coefficient3 = 2
        }, 2.7);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.8,
            Coefficient3 = 2
        }, 3.11);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 3,
            Coefficient2 = 0.9,
            Coefficient3 = 2
        }, 3.51);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.1,
            Coefficient3 = 2
        }, 1.08);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.2,
            Coefficient3 = 2
        }, 1.06);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.3,
            Coefficient3 = 2
        }, 1.33);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.4,
            Coefficient3 = 2
        }, 1.86);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.5,
            Coefficient3 = 2
        }, 2.52);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.6,
            Coefficient3 = 2
        }, 3.22);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.7,
            Coefficient3 = 2
        }, 3.91);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.8,
            Coefficient3 = 2
        }, 4.61);
        r0_2.Add(new r0_params()
        {
            Coefficient1 = 5,
            Coefficient2 = 0.9,
            Coefficient3 = 2
        }, 5.3);
    }

    /// <summary>
    /// Narrows k_min and k_max to the grid values around k for the coordinate selected by ki (1, 2
    /// or 3), and sets equal when a grid value matches k exactly. The caller must pass k_min =
    /// double.MinValue and k_max = double.MaxValue so that the first matching key narrows them.
    /// </summary>
    public static void findSegment(
            Dictionary<r0_params, double> r0,
            int ki,
            double k,
            ref bool equal,
            ref double k_min,
            ref double k_max,
            bool k1_1 = false
        )
    {
        // Every key is visited, and each test only tightens a bound, so the order of enumeration
        // does not change the result.
        foreach (var key in r0.Keys)
        {
            if (ki == 1)
            {
                // Keeps the smallest grid value at or above k as k_max, and the largest at or
                // below k as k_min. For k = 2 on Coefficient1 that gives k_min = 1 and k_max = 3.
                // For k = 3 both bounds become 3 and equal is set.
                if (key.Coefficient1 >= k && key.Coefficient1 <= k_max)
                {
                    if (key.Coefficient1 == k) { equal = true; }
                    k_max = key.Coefficient1;
                }
                if (key.Coefficient1 <= k && key.Coefficient1 >= k_min)
                {
                    if (key.Coefficient1 == k) { equal = true; }
                    k_min = key.Coefficient1;
                }
            } else if (ki == 2) {
                // Coarse mode, used when findr0 found Coefficient1's lower bound to be 1. That row
                // group holds only 0.1, 0.5 and 0.9, so the bounds must come from those values.
                if (k1_1) {
                    // The lower bound is fixed by range rather than taken from the keys. k = 0.5
                    // satisfies both ifs and ends with k_min = 0.5. These checks repeat on every
                    // key with the same outcome.
                    if (k >= 0.1 && k <= 0.5) {
                        k_min = 0.1;
                        if (k == 0.1 || k == 0.5) { equal = true; }
                    }
                    if (k >= 0.5 && k <= 0.9) {
                        k_min = 0.5;
                        if (k == 0.5 || k == 0.9) { equal = true; }
                    }

                    // k_max is the smallest Coefficient2 at or above k among rows with
                    // Coefficient1 = 1. For k = 0.3 the bounds become 0.1 and 0.5.
                    if (key.Coefficient1 == 1 && key.Coefficient2 >= k && key.Coefficient2 <= k_max)     // только строки k1 = 1
                    {
                        if (key.Coefficient2 == k) { equal = true; }
                        k_max = key.Coefficient2;
                    }
                } else {
                    // Fine mode over every Coefficient2 in the table. The matches are exact, so a
                    // ratio such as 0.30000000000000004 counts as lying between 0.3 and 0.4, with
                    // a fraction close to 0.
                    if (key.Coefficient2 >= k && key.Coefficient2 <= k_max)
                    {
                        if (key.Coefficient2 == k) { equal = true; }
                        k_max = key.Coefficient2;
                    }
                    if (key.Coefficient2 <= k && key.Coefficient2 >= k_min)
                    {
                        if (key.Coefficient2 == k) { equal = true; }
                        k_min = key.Coefficient2;
                    }
                }
            } else if (ki == 3)
            {
                // Same bracketing as ki == 1, applied to Coefficient3 over the values 0.5, 1 and
                // 2.
                if (key.Coefficient3 >= k && key.Coefficient3 <= k_max)
                {
                    if (key.Coefficient3 == k) { equal = true; }
                    k_max = key.Coefficient3;
                }
                if (key.Coefficient3 <= k && key.Coefficient3 >= k_min)
                {
                    if (key.Coefficient3 == k) { equal = true; }
                    k_min = key.Coefficient3;
                }
            }
        }
    }

    /// <summary>
    /// Поиск r0 метдом интерполяции
    /// </summary>
    public static double findr0(Dictionary<r0_params, double> r0, double k1, double k2, double k3)
    {
        // findr0 looks up the value at (k1, k2, k3). It brackets each coordinate, then chooses a
        // formula by which coordinates fall exactly on grid values. Every formula is a single
        // linear blend between two table entries, whose weight is one fraction or an average of
        // several.
        double k1_min = double.MinValue;
        double k1_max = double.MaxValue;
        double k2_min = double.MinValue;
        double k2_max = double.MaxValue;
        double k3_min = double.MinValue;
        double k3_max = double.MaxValue;
        bool k1_e = false;
        bool k2_e = false;
        bool k3_e = false;

        r0_params rP = new r0_params() { 
            Coefficient1 = k1,
            Coefficient2 = k2,
            Coefficient3 = k3
        };
        // A direct hit returns at once. Whether ContainsKey finds an equal key depends on how
        // r0_params defines equality. If it does not, the all-exact case below still finds the
        // entry through the IsEqual scan.
        if (r0.ContainsKey(rP)) { return r0[rP]; }

        // Coefficient1 is bracketed first because its lower bound decides whether Coefficient2
        // uses the coarse grid.
        findSegment(r0, 1, k1, ref k1_e, ref k1_min, ref k1_max);

        //Проверка равна ли k1=1
        bool k1_1 = k1_min == 1 ? true : false;

        // k1_1 is true for k1 in [1, 3), since its lower bound is then 1. It switches Coefficient2
        // to the 0.1/0.5/0.9 values that exist for that row group.
        findSegment(r0, 2, k2, ref k2_e, ref k2_min, ref k2_max, k1_1);
        findSegment(r0, 3, k3, ref k3_e, ref k3_min, ref k3_max);

        // All three coordinates lie on the grid, so the entry is read without interpolation.
        if (k1_e && k2_e && k3_e)
        {
            r0_params rIP = new r0_params()
            {
                Coefficient1 = k1,
                Coefficient2 = k2,
                Coefficient3 = k3
            };

            double v1 = getValueFromDictionary(r0, rIP);
            return v1;
        }

        if (k1_e)
        {
            if (k2_e)
            {
                // Only k3 lies between grid values. The code interpolates linearly between the two
                // rows that share k1 and k2.
                r0_params pk3_i = new r0_params()
                {
                    Coefficient1 = k1,
                    Coefficient2 = k2,
                    Coefficient3 = k3_min
                };
                r0_params pk3_a = new r0_params()
                {
                    Coefficient1 = k1,
                    Coefficient2 = k2,
                    Coefficient3 = k3_max
                };

                double v1 = getValueFromDictionary(r0, pk3_i);
                double v2 = getValueFromDictionary(r0, pk3_a);

                // For k1 = 3, k2 = 0.5, k3 = 1.5 in the first table: 2.52 + 0.5·(2.18 − 2.52) =
                // 2.35.
                return (k3 - k3_min) / (k3_max - k3_min) * (v2 - v1) + v1;
            }
            if (k3_e)
            {
                // Only k2 lies between grid values. The code interpolates along Coefficient2 with
                // k1 and k3 held fixed.
                r0_params pk2_i = new r0_params()
                {
                    Coefficient1 = k1,
                    Coefficient2 = k2_min,
                    Coefficient3 = k3
                };
                r0_params pk2_a = new r0_params()
                {
                    Coefficient1 = k1,
                    Coefficient2 = k2_max,
                    Coefficient3 = k3
                };

                double v1 = getValueFromDictionary(r0, pk2_i);
                double v2 = getValueFromDictionary(r0, pk2_a);

                return (k2 - k2_min) / (k2_max - k2_min) * (v2 - v1) + v1;
            }

            // Neither k2 nor k3 is exact. The two endpoints are the low and high corners of the
            // k2–k3 cell, so the blend runs along that cell's diagonal.
            r0_params pk1_min = new r0_params()
            {
                Coefficient1 = k1,
                Coefficient2 = k2_min,
                Coefficient3 = k3_min
            };
            r0_params pk1_max = new r0_params()
            {
                Coefficient1 = k1,
                Coefficient2 = k2_max,
                Coefficient3 = k3_max
            };

            double vMin = getValueFromDictionary(r0, pk1_min);
            double vMax = getValueFromDictionary(r0, pk1_max);
            double t2 = (k2 - k2_min) / (k2_max - k2_min);
            double t3 = (k3 - k3_min) / (k3_max - k3_min);

            // min(t2, t3) + |t3 − t2|/2 equals (t2 + t3)/2. For t2 = 0.2 and t3 = 0.6 the weight
            // is 0.2 + 0.2 = 0.4.
            double x = Math.Abs(t3 - t2) * 0.5;

            return (Math.Min(t2, t3) + x) * (vMax - vMin) + vMin;
        }

        // From here on k1 lies between grid values.
        if (k2_e)
        {

            if (k3_e)
            {

                // k2 and k3 are exact. The code interpolates along Coefficient1 between k1_min and
                // k1_max.
                r0_params pk1_i = new r0_params()
                {
                    Coefficient1 = k1_min,
                    Coefficient2 = k2,
                    Coefficient3 = k3
                };
                r0_params pk1_a = new r0_params()
                {
                    Coefficient1 = k1_max,
                    Coefficient2 = k2,
                    Coefficient3 = k3
                };

                double v1 = getValueFromDictionary(r0, pk1_i);
                double v2 = getValueFromDictionary(r0, pk1_a);

                return (k1 - k1_min) / (k1_max - k1_min) * (v2 - v1) + v1;
            }
            else
            {
                // Both endpoints are read at k1_min and differ only in Coefficient3. The k1
                // fraction enters only through the averaged weight.
                r0_params p1_k1_0 = new r0_params()
                {
                    Coefficient1 = k1_min,
                    Coefficient2 = k2,
                    Coefficient3 = k3_min
                };
                r0_params p2_k1_0 = new r0_params()
                {
                    Coefficient1 = k1_min,
                    Coefficient2 = k2,
                    Coefficient3 = k3_max
                };

                double v1 = getValueFromDictionary(r0, p1_k1_0);
                double v2 = getValueFromDictionary(r0, p2_k1_0);

                // The weight is the mean of the k3 and k1 fractions. With both at 0.5, the result
                // lies halfway from v1 to v2.
                return ((k3 - k3_min) / (k3_max - k3_min) + (k1 - k1_min) / (k1_max - k1_min)) * 0.5 * (v2 - v1) + v1;
            }
        } else if (k3_e) {
            // Only k3 is exact. Both endpoints use k1_min and differ in Coefficient2. The weight
            // averages the k2 and k1 fractions.
            r0_params p1_k1 = new r0_params()
            {
                Coefficient1 = k1_min,
                Coefficient2 = k2_min,
                Coefficient3 = k3
            };
            r0_params p2_k1 = new r0_params()
            {
                Coefficient1 = k1_min,
                Coefficient2 = k2_max,
                Coefficient3 = k3
            };

            double v1 = getValueFromDictionary(r0, p1_k1);
            double v2 = getValueFromDictionary(r0, p2_k1);

            return ((k2 - k2_min) / (k2_max - k2_min) + (k1 - k1_min) / (k1_max - k1_min)) * 0.5 * (v2 - v1) + v1;
        }
        else
        {
            // No coordinate is exact. The endpoints are the opposite corners of the cell. For k1 =
            // 2, k2 = 0.3, k3 = 0.75 in the first table they are (1, 0.1, 0.5) = 1.03 and (3, 0.5,
            // 1) = 2.52.
            r0_params p1_min = new r0_params()
            {
                Coefficient1 = k1_min,
                Coefficient2 = k2_min,
                Coefficient3 = k3_min
            };
            r0_params p1_max = new r0_params()
            {
                Coefficient1 = k1_max,
                Coefficient2 = k2_max,
                Coefficient3 = k3_max
            };

            double v1 = getValueFromDictionary(r0, p1_min);
            double v2 = getValueFromDictionary(r0, p1_max);

            // The weight is the mean of the three fractions. In the example above each fraction is
            // 0.5, so the result is 1.03 + 0.5·1.49 = 1.775.
            return ((k3 - k3_min) / (k3_max - k3_min) + (k2 - k2_min) / (k2_max - k2_min) + (k1 - k1_min) / (k1_max - k1_min)) / 3 * (v2 - v1) + v1;
        }
    }

    /// <summary>
    /// Расчет Rкэо
    /// </summary>
    public static double calcRKEO(
            double dP,
            double h0l,
            double lT,
            double bP,
            double Z,
            double Eb,
            double Ezd,
            double hor,
            double longitude,
            double latitude,
            double rF
        )
    {
        // The length arguments and Z go to r0 unchanged, so they must be in the same units; Z in
        // particular must be in Revit internal units.
        double r0 = RKEO.r0(dP, h0l, lT, bP, Z);
        // The region comes from the shared Model.ADMREG, and hor must be in radians within (0, 2π)
        // or exactly 0 for a nonzero result outside region 1.
        double cN = RKEO.CN(Model.ADMREG, hor);
        double bF = RKEO.FacadeBrightness(rF);

        // Result = (ZdjScaleFactor·bF·Ezd + Eb)·MassFactor·BaseOpticalDepth·cN·r0. With the
        // defaults, r0 = 2.34, cN = 1, bF = 0.31, Ezd = 10 and Eb = 5: (3.1 + 5)·0.83·0.7·2.34 ≈
        // 11.01.
        double tmpCalc1 = RKEO.BaseOpticalDepth * (cN * r0);
        double tmpCalc2 = RKEO.MassFactor * tmpCalc1;
        double Rkeo = (RKEO.ZdjScaleFactor * bF * Ezd + Eb) * tmpCalc2;

        return Rkeo;
    }

    /// <summary>
    /// Scans every key and compares it with r0_params.IsEqual rather than the dictionary lookup,
    /// returning the first match. On a miss it logs the key and returns −1, and findr0 uses that −1
    /// in its arithmetic unchanged.
    /// </summary>
    public static double getValueFromDictionary(Dictionary<r0_params, double> r0, r0_params p) {
        foreach (var key in r0.Keys) {
            if (key.IsEqual(p)) { return r0[key]; }
        }

        // The message prefix is the Russian word for "error", followed by the key's ToString text.
        EntityManager.printLine("Ошибка " + p.ToString());
        return -1;
    }
}
