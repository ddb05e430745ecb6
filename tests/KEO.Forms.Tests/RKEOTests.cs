/*
 * Pins the results of the RKEO calculation. These are the region coefficient by facade azimuth,
 * the facade reflection factor read from its table, and the overcast sky factor at zenith angle 0.
 * Also pinned are the search for the table keys around a value, the r0 lookup with interpolation
 * and with blending between its two tables by depth, and the -1 with a trace message for a key the
 * table lacks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Autodesk.Revit.DB;
using Xunit;

namespace KEO.Forms.Tests
{
    public class RKEOTests
    {
        [Theory]
        [InlineData(1, 0.7, 1)]
        [InlineData(2, 0, 1.11)]
        [InlineData(2, Math.PI, 1.18)]
        [InlineData(3, Math.PI / 2, 0.91)]
        [InlineData(4, 3 * Math.PI / 8, 0.87)]
        [InlineData(4, 13 * Math.PI / 8, 0.87)]
        [InlineData(5, Math.PI / 4, 1.25)]
        [InlineData(7, 1, 0)]
        public void RegionCoefficientFollowsTheFacadeAzimuth(int region, double azimuth, double expected)
        {
            // Compared to nine decimal places: for region 4, 3π/8 and 13π/8 both give 0.87, and
            // region 7 gives 0 at any azimuth tried.
            Assert.Equal(expected, RKEO.CN(region, azimuth), 9);
        }

        [Theory]
        [InlineData(0.5, 0.31)]
        [InlineData(0.45, 0.275)]
        [InlineData(0.95, 0.55)]
        [InlineData(0.05, 0.06)]
        public void ReflectionFactorIsInterpolatedInItsTable(double reflection, double expected)
        {
            // Four reflections are checked to nine decimal places; 0.45 giving 0.275 and 0.95
            // giving 0.55 are the cases that fall off the round values.
            Assert.Equal(expected, RKEO.FacadeBrightness(reflection), 9);
        }

        [Fact]
        public void SkyBrightnessFollowsTheSunsZenithAngle()
        {
            // At zenith angle 0 the expected value is (1 + 4·e^-0.7)·0.429, about 2.986·0.429 ≈
            // 1.281, checked to twelve places.
            Assert.Equal((1 + 4 * Math.Exp(-0.7)) * 0.429, RKEO.OvercastSkyFactor(0), 12);
        }

        [Fact]
        public void SegmentIsBoundedByTheNearestTableKeys()
        {
            Dictionary<r0_params, double> r0 = new Dictionary<r0_params, double>(), r0k1 = new Dictionary<r0_params, double>();
            // Both tables are filled through the ref arguments; only r0 is searched in this test.
            RKEO.fillValueOfStructV0(ref r0, ref r0k1);
            bool equal = false;
            // The bounds start at the extremes of double so that findSegment can narrow them to
            // the nearest keys below and above.
            double min = double.MinValue, max = double.MaxValue;
            // With the first argument 1, the value 2 lies between the keys 1 and 3, and equal
            // stays false because 2 is no key there.
            RKEO.findSegment(r0, 1, 2, ref equal, ref min, ref max);
            Assert.Equal(new[] { 1.0, 3 }, new[] { min, max });
            Assert.False(equal);

            min = double.MinValue; max = double.MaxValue;
            // With the first argument 3, the value 2 is itself a key, so both bounds close on it
            // and equal turns true.
            RKEO.findSegment(r0, 3, 2, ref equal, ref min, ref max);
            Assert.Equal(new[] { 2.0, 2 }, new[] { min, max });
            Assert.True(equal);

            // with the first coefficient at 1 the table steps the second by 0.4 from 0.1
            equal = false; min = double.MinValue; max = double.MaxValue;
            // The bounds were reset before this call because the last search left both at 2; 0.35
            // then falls between the keys 0.1 and 0.5.
            RKEO.findSegment(r0, 2, 0.35, ref equal, ref min, ref max, true);
            Assert.Equal(new[] { 0.1, 0.5 }, new[] { min, max });
        }

        [Fact]
        public void RegressionParameterIsTakenFromItsTableOrInterpolated()
        {
            Dictionary<r0_params, double> r0 = new Dictionary<r0_params, double>(), r0k1 = new Dictionary<r0_params, double>();
            RKEO.fillValueOfStructV0(ref r0, ref r0k1);
            // Arguments 1, 0.5 and 0.5 hit a stored entry exactly, so 1.56 is compared without
            // tolerance. Putting 0.75 in the last place gives the interpolated 1.535, checked to
            // six places.
            Assert.Equal(1.56, RKEO.findr0(r0, 1, 0.5, 0.5));
            Assert.Equal(1.535, RKEO.findr0(r0, 1, 0.5, 0.75), 6);
            // между строками k1 = 1 и 3 - только ключи строки 1 (0.1, 0.5, 0.9)
            Assert.Equal(1.27, RKEO.findr0(r0, 2, 0.3, 1), 9);
            // при нулевой глубине значения растут со вторым коэффициентом
            Assert.InRange(RKEO.findr0(r0k1, 3, 0.6, 2), RKEO.findr0(r0k1, 3, 0.5, 2), RKEO.findr0(r0k1, 3, 0.7, 2));
            // глубина между 0 и 0.8 м - доля пути между таблицами
            Assert.Equal(2.34, RKEO.r0(3, 1, 1.5, 3, UnitUtils.ConvertToInternalUnits(0.4, DisplayUnitType.DUT_METERS)), 9);
        }

        [Fact]
        public void MissingTableKeyIsReported()
        {
            r0_params key = new r0_params();
            // SetParams gives the key its three values, and the one-entry table below holds
            // exactly this key, so the lookup returns 1.03.
            key.SetParams(1, 0.1, 0.5);
            Dictionary<r0_params, double> r0 = new Dictionary<r0_params, double> { { key, 1.03 } };
            Assert.Equal(1.03, RKEO.getValueFromDictionary(r0, key));

            StringWriter log = new StringWriter();
            // Trace output is caught in a StringWriter by a listener that is added only for this
            // test and removed in finally, so other tests' tracing is left as it was.
            TextWriterTraceListener listener = new TextWriterTraceListener(log);
            Trace.Listeners.Add(listener);
            try
            {
                r0_params other = new r0_params();
                other.SetParams(2, 0.1, 0.5);
                // A key that differs only in its first value is missing; getValueFromDictionary
                // returns -1 and writes a trace message instead of throwing.
                Assert.Equal(-1, RKEO.getValueFromDictionary(r0, other));
                // Flushed before the check so that the listener's buffered text reaches the
                // writer.
                Trace.Flush();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            Assert.Contains("Ошибка r0_params", log.ToString());
        }
    }
}
