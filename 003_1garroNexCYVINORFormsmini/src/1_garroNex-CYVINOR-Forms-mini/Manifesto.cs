using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Architecture;

// для шрифтов
class Manifesto
{
      string text;
      int size;
      OverrideGraphicSettings color;

      VFont font;

      XYZ Evaluate(Plane plane, UV p)
      {
            return plane.Origin + plane.XVec * p.U + plane.YVec * p.V;
      }

      ElementId CreateLine(Document doc, Curve line, OverrideGraphicSettings color)
      {
            XYZ start = line.GetEndPoint(0);
            XYZ end = line.GetEndPoint(1);

            XYZ cross;
            XYZ startn = start.Normalize();
            XYZ endn = end.Normalize();
            bool result = startn.IsAlmostEqualTo(endn);
            if (result)
            {
                  cross = new XYZ(1, 0, 0);
            }
            else
            {
                  cross = end.CrossProduct(start);
            }

            Plane plane = Plane.CreateByNormalAndOrigin(cross, start);

            SketchPlane sk = SketchPlane.Create(doc, plane);
            ModelLine minorlineGrid = doc.Create.NewModelCurve(line, sk) as ModelLine;

            ElementId eid = minorlineGrid.Id;
            doc.ActiveView.SetElementOverrides(eid, color);

            return minorlineGrid.Id;
      }

      public Manifesto(string t, int s, OverrideGraphicSettings c)
      {
            text = t;
            size = s;
            color = c;

            string assemblyFolder = System.IO.Path.GetDirectoryName(typeof(ZenveRix.garroNexCYVINORForms).Assembly.Location);
            font = new VFont(System.IO.Path.Combine(assemblyFolder, "Font\\gost.shp"));
      }
}
