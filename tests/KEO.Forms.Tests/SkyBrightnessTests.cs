using System;
using Autodesk.Revit.DB;
using Xunit;

namespace KEO.Forms.Tests
{
    public class SkyBrightnessTests
    {
        // the zenith of a direction is its angle to the vertical, in any azimuth; so the МКО clear sky (type 12) under a
        // southern sun is brighter to the south than to the north at the same height, and 1 at the zenith
        [Fact]
        public void ZenithIsTheAngleToTheVerticalSoTheSunsSideIsBrighter()
        {
            SkyBrightnessParams clear = new SkyBrightnessParams { a = -1, b = -0.32, c = 10, d = -3, e = 0.45 };
            // (0, 1, 1) leans 45° from the vertical, so its zenith is π/4 whatever its azimuth.
            Assert.Equal(Math.PI / 4, Module1.ComputeZenithFromXYZ(new XYZ(0, 1, 1), XYZ.Zero), 9);
            double south = Module1.ComputeSkyBrightness(new XYZ(0, -1, 1), XYZ.Zero, Math.PI / 3, Math.PI, clear);
            double north = Module1.ComputeSkyBrightness(new XYZ(0, 1, 1), XYZ.Zero, Math.PI / 3, Math.PI, clear);
            // Only a lower bound on the south-to-north ratio is checked.
            Assert.True(south > 1.5 * north);
            Assert.Equal(1, Module1.ComputeSkyBrightness(XYZ.BasisZ, XYZ.Zero, Math.PI / 3, Math.PI, clear), 9);
        }
    }
}
