/*
 * Tests two ways of finding a time zone. A TimeZone built by hand from polygons reports whether a
 * place lies in any of its polygons and returns its offset through a pointer. TimeZones.GetOffset
 * returns a site's offset from longitude and latitude alone.
 */
using System.Collections.Generic;
using Xunit;
using timezone;
using TZ = timezone.TimeZone;

namespace KEO.Forms.Tests
{
    public class TimeZoneTests
    {
        // a square zone, in hundredths of a degree of longitude and latitude
        private static TimeZonePolygon Square(int x0, int y0, int side) => new TimeZonePolygon
        {
            dots = new List<GDot> { new GDot(x0, y0), new GDot(x0 + side, y0), new GDot(x0 + side, y0 + side), new GDot(x0, y0 + side) }
        };

        private static unsafe int? Offset(TZ zone, double longitude, double latitude)
        {
            int offset = -100;
            // Seeds the output with -100, which none of these zones uses, so a true result that
            // left it unwritten would fail the checks; a false result becomes null.
            return zone.GetTimeZoneOffset(longitude, latitude, &offset) ? offset : (int?)null;
        }

        [Fact]
        public void OffsetIsThatOfTheZoneWhosePolygonHoldsThePlace()
        {
            // The squares span longitudes 30–40 and 50–60, both at latitudes 50–60, so one zone
            // holds two separate polygons.
            TZ moscow = new TZ { offset = 3, polygons = new List<TimeZonePolygon> { Square(3000, 5000, 1000), Square(5000, 5000, 1000) } };
            Assert.Equal(3, Offset(moscow, 37.6, 55.7));
            Assert.Equal(3, Offset(moscow, 52, 54));
            // Longitude 45 falls in the gap between the squares, so no polygon holds it.
            Assert.Null(Offset(moscow, 45, 55));
            // A polygon of only two dots has no area: the place (35, 50) lies on its one segment,
            // yet it is not found.
            Assert.Null(Offset(new TZ { offset = 3, polygons = new List<TimeZonePolygon> { new TimeZonePolygon { dots = new List<GDot> { new GDot(3000, 5000), new GDot(4000, 5000) } } } }, 35, 50));
        }

        // the site's zone as the sun's position reads it: Russia's legal offsets, the 15° belts elsewhere (western longitudes too)
        [Theory]
        [InlineData(20.51, 54.71, 2)]       // Калининград
        [InlineData(37.62, 55.75, 3)]       // Москва
        [InlineData(30.31, 59.94, 3)]       // Санкт-Петербург
        [InlineData(50.15, 53.20, 4)]       // Самара
        [InlineData(60.60, 56.84, 5)]       // Екатеринбург
        [InlineData(73.37, 54.99, 6)]       // Омск
        [InlineData(82.92, 55.03, 7)]       // Новосибирск
        [InlineData(104.28, 52.29, 8)]      // Иркутск
        [InlineData(129.73, 62.03, 9)]      // Якутск
        [InlineData(131.89, 43.12, 10)]     // Владивосток
        [InlineData(150.80, 59.56, 11)]     // Магадан
        [InlineData(158.65, 53.04, 12)]     // Петропавловск-Камчатский
        [InlineData(-0.13, 51.50, 0)]
        [InlineData(-74.00, 40.70, -5)]
        public void SiteZoneIsRussiasLegalOffsetOrTheBelt(double longitude, double latitude, int offset)
        {
            // The cases separate the two rules. Samara at 50.15/15 ≈ 3.34 and Kaliningrad at
            // 20.51/15 ≈ 1.37 would round to 3 and 1, but they expect 4 and 2. Outside Russia,
            // -74/15 ≈ -4.93 gives -5 and -0.13 gives 0.
            Assert.Equal(offset, TimeZones.GetOffset(longitude, latitude));
        }
    }
}
