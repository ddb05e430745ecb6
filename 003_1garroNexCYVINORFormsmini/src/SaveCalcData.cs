/*
 * Stores one calculation's per-point results and its input settings in a Revit extensible-storage
 * entity, and reads them back. GetMySchema finds or builds a schema under a fixed GUID in which
 * every field is a string. CreateMyEntity makes an empty entity of that schema. RecMyData fills
 * the entity with four parallel lists, one entry per result point, plus scalar settings. getMyData
 * reverses this, parsing each string back and writing the scalars through pointers and a ref
 * struct. The field names used by all three must match exactly. Numbers are written in the current
 * culture and read back by ParseNumber, which accepts either decimal separator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using DB = Autodesk.Revit.DB;


namespace ZenveRix
{
    class SaveCalcData
    {
        /// <summary>
        /// Stored entities are tied to this GUID. Schema.Lookup finds the schema, and with it the
        /// saved data, only under this exact value.
        /// </summary>
        static Guid MySchemaGUID = new Guid("0aabeced-1f84-4c44-9bbf-20793d282d69");

        /// <summary>
        /// Because GetMySchema creates the schema when it is absent, this can be called before any
        /// schema exists. The returned entity is not attached to any element here.
        /// </summary>
        public static Entity CreateMyEntity()
        {
            Schema schema = GetMySchema();
            Entity entity = new Entity(schema);
            return entity;
        }
        public static void RecMyData(Entity entity, List<EntityData> diagrammDATA, double stepgrid, int typeOfSvetoproem, DataOfCalcPoint data, int typeOfSky, DateTime dt, TimeSpan ts, int typeOfValue, int wnd, int wndacc)
        {
            Schema schemeMyGroup = Schema.Lookup(MySchemaGUID);

            List<string> id_face_list = new List<string>();
            List<string> u_list = new List<string>();
            List<string> v_list = new List<string>();
            List<string> value_list = new List<string>();

            // The four lists are filled in one pass, so index i in each of them describes the same
            // point. For two results, each list gets two entries and index 1 in all four is the
            // second result. An empty input stores four empty lists.
            foreach (EntityData data1 in diagrammDATA)
            {
                // построение списков
                id_face_list.Add(data1.id_face.ToString());
                // ToString uses the current culture, so 0.5 may be stored as "0,5" on one machine
                // and "0.5" on another. ParseNumber accepts both forms.
                u_list.Add(data1.coord.U.ToString());
                v_list.Add(data1.coord.V.ToString());
                value_list.Add(data1.value.ToString());
            }
            // These keys must match the array fields declared in GetMySchema and the keys read in
            // getMyData.
            entity.Set<IList<string>>("ID_FACE", id_face_list);
            entity.Set<IList<string>>("CYVINOR", value_list);
            entity.Set<IList<string>>("U_COORD", u_list);
            entity.Set<IList<string>>("V_COORD", v_list);

            entity.Set<string>("STEPGRID", stepgrid.ToString());
            entity.Set<string>("TSP", typeOfSvetoproem.ToString());
            entity.Set<string>("B", data.B.ToString());
            entity.Set<string>("H", data.H.ToString());
            entity.Set<string>("Tw", data.Tw.ToString());
            entity.Set<string>("D", data.D.ToString());
            entity.Set<string>("Bl", data.Bl.ToString());
            entity.Set<string>("Br", data.Br.ToString());
            entity.Set<string>("Th", data.Th.ToString());
            entity.Set<string>("Tl", data.Tl.ToString());
            entity.Set<string>("Tr", data.Tr.ToString());
            entity.Set<string>("Pl", data.Pl.ToString());
            entity.Set<string>("Pr", data.Pr.ToString());
            entity.Set<string>("TwBalcone", data.TwBalcone.ToString());
            entity.Set<string>("X", data.X.ToString());
            entity.Set<string>("Y", data.Y.ToString());
            entity.Set<string>("Z", data.Z.ToString());
            entity.Set<string>("TS", typeOfSky.ToString());
            // The round-trip "o" format with the invariant culture gives the same text on any
            // machine, so the exact parse in getMyData succeeds for data written here.
            entity.Set<string>("DATE", dt.ToString("o", CultureInfo.InvariantCulture));
            entity.Set<string>("TIME", ts.ToString());
            entity.Set<string>("VAL", typeOfValue.ToString());
            entity.Set<string>("WM1", wnd.ToString());
            entity.Set<string>("WM2", wndacc.ToString());



        }

        /// <summary>
        /// Each pointer must point to a writable location, and every one of them is overwritten.
        /// data is filled field by field through the ref parameter. The result list is rebuilt from
        /// the four parallel arrays.
        /// </summary>
        public unsafe static List<EntityData> getMyData(Entity entity, double* stepgrid, int* typeOfSvetoproem, ref DataOfCalcPoint data, int* typeOfSky, DateTime* dt, TimeSpan* ts, int* typeOfValue, int* wnd, int* wndacc)
        {
            IList<string> id_face_list = entity.Get<IList<string>>("ID_FACE");
            IList<string> value_list = entity.Get<IList<string>>("CYVINOR");
            IList<string> coord_list_u = entity.Get<IList<string>>("U_COORD");
            IList<string> coord_list_v = entity.Get<IList<string>>("V_COORD");

            List<EntityData> diagrammDATA = new List<EntityData>();
            EntityData data1;
            // The count comes from the face-id list, so the other three lists must have at least
            // as many entries or indexing throws.
            for (int i = 0; i < id_face_list.Count; i++)
            {
                // построение списка
                data1 = new EntityData();
                data1.coord = new DB.UV(ParseNumber(coord_list_u[i]), ParseNumber(coord_list_v[i]));
                data1.id_face = int.Parse(id_face_list[i]);
                data1.value = ParseNumber(value_list[i]);
                diagrammDATA.Add(data1);

            }
            *stepgrid = ParseNumber(entity.Get<string>("STEPGRID"));
            *typeOfSvetoproem = int.Parse(entity.Get<string>("TSP"));
            data.B = ParseNumber(entity.Get<string>("B"));
            data.H = ParseNumber(entity.Get<string>("H"));
            data.Tw = ParseNumber(entity.Get<string>("Tw"));
            data.D = ParseNumber(entity.Get<string>("D"));
            data.Bl = ParseNumber(entity.Get<string>("Bl"));
            data.Br = ParseNumber(entity.Get<string>("Br"));
            data.Th = ParseNumber(entity.Get<string>("Th"));
            data.Tl = ParseNumber(entity.Get<string>("Tl"));
            data.Tr = ParseNumber(entity.Get<string>("Tr"));
            data.Pl = ParseNumber(entity.Get<string>("Pl"));
            data.Pr = ParseNumber(entity.Get<string>("Pr"));
            data.TwBalcone = ParseNumber(entity.Get<string>("TwBalcone"));
            data.X = ParseNumber(entity.Get<string>("X"));
            data.Y = ParseNumber(entity.Get<string>("Y"));
            data.Z = ParseNumber(entity.Get<string>("Z"));
            *typeOfSky = int.Parse(entity.Get<string>("TS"));
            string dateStr = entity.Get<string>("DATE");     // дата прежних версий - в формате машины, где она записана
            *dt = DateTime.TryParseExact(dateStr, "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime date) ? date : DateTime.Parse(dateStr);
            string tempStr = entity.Get<string>("TIME");
            *ts = LightingPanel.ParseTime(tempStr);
            *typeOfValue = int.Parse(entity.Get<string>("VAL"));
            *wnd = int.Parse(entity.Get<string>("WM1"));
            *wndacc = int.Parse(entity.Get<string>("WM2"));

            return diagrammDATA;


        }
        // число, записанное ToString() в культуре любой машины: десятичный разделитель - точка или запятая
        static double ParseNumber(string s)
        {
            // Turning commas into dots before an invariant parse reads both spellings the same
            // way. "1,25" becomes "1.25", which gives 1.25, and "3.5" passes through unchanged as
            // 3.5.
            return double.Parse(s.Replace(',', '.'), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Lookup runs first, so the builder runs only when no schema with this GUID is loaded, and
        /// later calls reuse the existing one. Read and write access are both public. The four
        /// per-point fields are arrays, and every other field is a single string.
        /// </summary>
        public static Schema GetMySchema()
        {
            Schema schema = Schema.Lookup(SaveCalcData.MySchemaGUID);
            if (schema == null)
            {
                SchemaBuilder builder = new SchemaBuilder(SaveCalcData.MySchemaGUID);
                builder.SetReadAccessLevel(AccessLevel.Public);
                builder.SetWriteAccessLevel(AccessLevel.Public);
                builder.SetVendorId("ALVIRIA");

                builder.SetSchemaName("DiagrammResult");
                builder.AddArrayField("ID_FACE", typeof(string));
                builder.AddArrayField("U_COORD", typeof(string));
                builder.AddArrayField("V_COORD", typeof(string));
                builder.AddArrayField("CYVINOR", typeof(string));
                builder.AddSimpleField("STEPGRID", typeof(string));
                builder.AddSimpleField("TSP", typeof(string));
                builder.AddSimpleField("B", typeof(string));
                builder.AddSimpleField("H", typeof(string));
                builder.AddSimpleField("Tw", typeof(string));
                builder.AddSimpleField("D", typeof(string));
                builder.AddSimpleField("Bl", typeof(string));
                builder.AddSimpleField("Br", typeof(string));
                builder.AddSimpleField("Th", typeof(string));
                builder.AddSimpleField("Tl", typeof(string));
                builder.AddSimpleField("Tr", typeof(string));
                builder.AddSimpleField("Pl", typeof(string));
                builder.AddSimpleField("Pr", typeof(string));
                builder.AddSimpleField("TwBalcone", typeof(string));
                builder.AddSimpleField("X", typeof(string));
                builder.AddSimpleField("Y", typeof(string));
                builder.AddSimpleField("Z", typeof(string));
                builder.AddSimpleField("TS", typeof(string));
                builder.AddSimpleField("DATE", typeof(string));
                builder.AddSimpleField("TIME", typeof(string));
                builder.AddSimpleField("VAL", typeof(string));
                builder.AddSimpleField("WM1", typeof(string));
                builder.AddSimpleField("WM2", typeof(string));




                // Finish produces the schema object that Lookup will return on later calls.
                schema = builder.Finish();
            }
            return schema;
        }



    }
}
