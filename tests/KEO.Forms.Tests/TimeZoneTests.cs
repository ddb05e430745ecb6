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
            return zone.GetTimeZoneOffset(longitude, latitude, &offset) ? offset : (int?)null;
        }

        [Fact]
        public void OffsetIsThatOfTheZoneWhosePolygonHoldsThePlace()
        {
            TZ moscow = new TZ { offset = 3, polygons = new List<TimeZonePolygon> { Square(3000, 5000, 1000), Square(5000, 5000, 1000) } };
            Assert.Equal(3, Offset(moscow, 37.6, 55.7));
            Assert.Equal(3, Offset(moscow, 52, 54));
            Assert.Null(Offset(moscow, 45, 55));
            Assert.Null(Offset(new TZ { offset = 3, polygons = new List<TimeZonePolygon> { new TimeZonePolygon { dots = new List<GDot> { new GDot(3000, 5000), new GDot(4000, 5000) } } } }, 35, 50));
        }

        [Fact]
        public void WesternLongitudesCountFromThreeHundredSixty()
        {
            TZ zone = new TZ { offset = -5, polygons = new List<TimeZonePolygon> { Square(28000, 3000, 1000) } };
            Assert.Equal(-5, Offset(zone, -75, 35));
        }
    }
}
