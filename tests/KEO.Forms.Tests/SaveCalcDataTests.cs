/*
 * Checks that SaveCalcData writes a calculation's data into an entity of its schema and that a
 * view keeps it. CreateMyEntity makes the entity, RecMyData fills it and SetEntity stores it on
 * the view, and reading back through GetMySchema finds it. Per-face data land as parallel string
 * lists, one element per EntityData in list order. Scalars and point values land as single
 * strings. A second write under ru-RU checks that DATE stays readable under another culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Xunit;
using ZenveRix;

namespace KEO.Forms.Tests
{
    public class SaveCalcDataTests
    {
        [Fact]
        public void DiagramDataIsWrittenIntoTheFieldsOfItsSchemaAndKeptByTheView()
        {
            Document document = new Document();
            new Transaction(document, "SaveEntity").Start();
            View view = View3D.CreateIsometric(document, new FilteredElementCollector(document).OfClass(typeof(ViewFamilyType)).FirstElementId());
            List<EntityData> data = new List<EntityData>
            {
                new EntityData { id_face = 4, coord = new UV(1.5, 2), value = 0.25 },
                new EntityData { id_face = 7, coord = new UV(-3, 0), value = 2 },
            };
            DataOfCalcPoint point = new DataOfCalcPoint { B = 1.2, H = 1.5, Tw = 0.3, D = 0.4, Bl = 0.1, Br = 0.2, Th = 0.5, Tl = 0.6, Tr = 0.7, Pl = 0.8, Pr = 0.9, TwBalcone = 1.1, X = 2, Y = 3, Z = 0.8 };
            DateTime date = new DateTime(2021, 3, 22);
            TimeSpan time = new TimeSpan(12, 30, 0);

            Entity entity = SaveCalcData.CreateMyEntity();
            SaveCalcData.RecMyData(entity, data, 3, 2, point, 5, date, time, 1, 4, 6);
            view.SetEntity(entity);

            Entity kept = view.GetEntity(SaveCalcData.GetMySchema());
            Assert.Equal(new[] { "4", "7" }, kept.Get<IList<string>>("ID_FACE"));
            // 1.5.ToString() uses the current culture, so the expected text has whatever decimal
            // separator RecMyData produces; whole numbers such as -3 have no separator and are
            // written literally.
            Assert.Equal(new[] { 1.5.ToString(), "-3" }, kept.Get<IList<string>>("U_COORD"));
            Assert.Equal(new[] { "2", "0" }, kept.Get<IList<string>>("V_COORD"));
            Assert.Equal(new[] { 0.25.ToString(), "2" }, kept.Get<IList<string>>("CYVINOR"));
            // The two numbers before the point go to STEPGRID and TSP, and the four after it go to
            // TS, VAL, WM1 and WM2 in call order: 3, 2, then 5, 1, 4, 6.
            Assert.Equal(new[] { "3", "2", "5", "1", "4", "6" }, new[] { "STEPGRID", "TSP", "TS", "VAL", "WM1", "WM2" }.Select(kept.Get<string>));
            Assert.Equal(new[] { 1.2, 1.5, 0.3, 0.4, 0.1, 0.2, 0.5, 0.6, 0.7, 0.8, 0.9, 1.1, 2, 3, 0.8 },
                new[] { "B", "H", "Tw", "D", "Bl", "Br", "Th", "Tl", "Tr", "Pl", "Pr", "TwBalcone", "X", "Y", "Z" }.Select(f => double.Parse(kept.Get<string>(f))));
            Assert.Equal(date, DateTime.Parse(kept.Get<string>("DATE")));
            Assert.Equal(time.ToString(), kept.Get<string>("TIME"));

            // дата, записанная с русскими региональными настройками, читается с другими
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
            try { SaveCalcData.RecMyData(entity, data, 3, 2, point, 5, new DateTime(2021, 3, 4), time, 1, 4, 6); }
            finally { CultureInfo.CurrentCulture = culture; }
            // RecMyData rewrites DATE on the same entity, so this check passes only if the stored
            // text reads back under en-US to the day that was written under ru-RU.
            Assert.Equal(new DateTime(2021, 3, 4), DateTime.Parse(entity.Get<string>("DATE"), new CultureInfo("en-US")));
        }
    }
}
