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
