/*
 * Helpers for making views and box solids in the tests. The assembly attribute makes xUnit run the
 * tests one at a time, because the managers and databases under test are reached through static
 * calls.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KEO.Tests
{
    // small building blocks for the tests: documents, views and box solids of the Revit stand-in
    static class TestModel
    {
        public static View3D NewView(Document document, string name)
        {
            // Each call takes the first view family type found and makes a new isometric view from
            // it.
            ElementId typeId = new FilteredElementCollector(document).OfClass(typeof(ViewFamilyType)).FirstElementId();
            View3D view = View3D.CreateIsometric(document, typeId);
            view.Name = name;
            return view;
        }

        public static Solid Box(XYZ min, XYZ max)
        {
            List<Curve> curves = new List<Curve>
            {
                Line.CreateBound(new XYZ(min.X, min.Y, min.Z), new XYZ(max.X, min.Y, min.Z)),
                Line.CreateBound(new XYZ(max.X, min.Y, min.Z), new XYZ(max.X, max.Y, min.Z)),
                Line.CreateBound(new XYZ(max.X, max.Y, min.Z), new XYZ(min.X, max.Y, min.Z)),
                Line.CreateBound(new XYZ(min.X, max.Y, min.Z), new XYZ(min.X, min.Y, min.Z)),
            };
            // The rectangle at min.Z runs +X, +Y, -X, -Y and is extruded upward by max.Z - min.Z.
            return GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { CurveLoop.Create(curves) }, XYZ.BasisZ, max.Z - min.Z);
        }
    }
}
