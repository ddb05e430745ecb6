/*
 * Reads glyph outlines with VFont, from the font shipped with the program and from a small shape
 * file written for the test. A glyph's pSymb is checked as a flat list of U,V pairs: each drawn
 * segment gives its two ends, and the last pen position comes at the end. Width equals that last X
 * in both fonts.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Xunit;

namespace KEO.Forms.Tests
{
    public class VFontTests
    {
        [Fact]
        public void ShippedFontIsReadIntoGlyphOutlines()
        {
            VFont font = new VFont(LightingModel.Beside("Font", "gost.shp"));

            // "1": pen up to (1,8), lines to (3,10) and (3,0), pen up to (8,0)
            VSymbol one = font.getSymbol('1');
            Assert.Equal(8, one.Width);
            Assert.Equal(new[] { 1.0, 8, 3, 10, 3, 10, 3, 0, 8, 0 }, Coordinates(one));
            Assert.Equal(1.0, font.getMaxHeightOfSymbol());
            Assert.NotNull(font.getSymbol('Е'));
            Assert.Null(font.getSymbol('~'));
        }

        [Fact]
        public void ArcsAndSubshapesLeaveThePenAtTheirEnds()
        {
            string path = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllLines(path, new[]
            {
                "*UNIFONT,6,test", "10,0,2,0,0,0",
                "*65,4,octant", "2,10,(1,001),0",            // дуга в один октант от 0 градусов
                "*66,5,bulge", "1,4,2,12,(2,0,127),0",       // полуокружность в масштабе 2
                "*67,3,line", "1,8,(2,0),0",
                "*68,4,sub", "7,67,8,(1,0),0",               // подформа, затем отрезок
            });
            VFont font = new VFont(path);
            // The file is deleted before any glyph is requested, so the constructor must already
            // have read all of it.
            System.IO.File.Delete(path);

            // An octant arc of radius 1 that starts at angle 0 has its centre at (-1, 0). After
            // one octant it ends at (cos 45° - 1, sin 45°), so Width is about -0.29.
            Assert.Equal(Math.Cos(Math.PI / 4) - 1, font.getSymbol('A').Width, 9);
            // At scale 2 the semicircle spans the chord (0,0)-(4,0) with radius 2 and dips to V =
            // -2.
            Assert.Equal(-2, font.getSymbol('B').pSymb.Min(p => p.V), 9);
            // Subshape 67 draws (0,0)-(2,0) and leaves the pen down at (2,0), so the (1,0) step
            // draws on to (3,0).
            Assert.Equal(new[] { 0.0, 0, 2, 0, 2, 0, 3, 0, 3, 0 }, Coordinates(font.getSymbol('D')));
            Assert.Null(new VFont(null).getSymbol('A'));
        }

        private static double[] Coordinates(VSymbol symbol)
        {
            double[] result = new double[symbol.pSymb.Count * 2];
            for (int i = 0; i < symbol.pSymb.Count; i++)
            {
                result[2 * i] = symbol.pSymb[i].U;
                result[2 * i + 1] = symbol.pSymb[i].V;
            }
            return result;
        }
    }
}
