using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;

namespace ZenveRix
{
    public partial class LightingModelTopologyCreator
    {
        private Tuple<XYZ, XYZ> GetMinMax(List<GeometryObject> geometryList)
        {
            double xMin = double.MaxValue, yMin = double.MaxValue, zMin = double.MaxValue;
            double xMax = double.MinValue, yMax = double.MinValue, zMax = double.MinValue;

            foreach (var geometry in geometryList)
            {
                if (geometry is Face)
                {
                    Face face = (Face)geometry;

                    var pp = GetFaceMinMax(face);

                    xMin = new[] { xMin, pp.Item1.X, pp.Item2.X }.Min();
                    yMin = new[] { yMin, pp.Item1.Y, pp.Item2.Y }.Min();
                    zMin = new[] { zMin, pp.Item1.Z, pp.Item2.Z }.Min();
                    xMax = new[] { xMax, pp.Item1.X, pp.Item2.X }.Max();
                    yMax = new[] { yMax, pp.Item1.Y, pp.Item2.Y }.Max();
                    zMax = new[] { zMax, pp.Item1.Z, pp.Item2.Z }.Max();
                }
                else if (geometry.GetType() == typeof(GeometryInstance))
                {
                    GeometryInstance geoInstance = (GeometryInstance)geometry;
                    var minMax = GetMinMax(geoInstance.GetInstanceGeometry());

                    if (minMax != null)
                    {

                        xMin = new[] { xMin, minMax.Item1.X, minMax.Item2.X }.Min();
                        yMin = new[] { yMin, minMax.Item1.Y, minMax.Item2.Y }.Min();
                        zMin = new[] { zMin, minMax.Item1.Z, minMax.Item2.Z }.Min();
                        xMax = new[] { xMax, minMax.Item1.X, minMax.Item2.X }.Max();
                        yMax = new[] { yMax, minMax.Item1.Y, minMax.Item2.Y }.Max();
                        zMax = new[] { zMax, minMax.Item1.Z, minMax.Item2.Z }.Max();
                    }
                }
                else if (geometry.GetType() == typeof(Solid))
                {
                    foreach (Face face in ((Solid)geometry).Faces)
                    {
                        var pp = GetFaceMinMax(face);

                        xMin = new[] { xMin, pp.Item1.X, pp.Item2.X }.Min();
                        yMin = new[] { yMin, pp.Item1.Y, pp.Item2.Y }.Min();
                        zMin = new[] { zMin, pp.Item1.Z, pp.Item2.Z }.Min();

                        xMax = new[] { xMax, pp.Item1.X, pp.Item2.X }.Max();
                        yMax = new[] { yMax, pp.Item1.Y, pp.Item2.Y }.Max();
                        zMax = new[] { zMax, pp.Item1.Z, pp.Item2.Z }.Max();
                    }
                }
                else if (geometry.GetType() == typeof(Line))
                {
                    Curve line = (Curve)geometry;

                    var pp = GetCurveMinMax(line);
                    
                    xMin = new[] { xMin, pp.Item1.X, pp.Item2.X }.Min();
                    yMin = new[] { yMin, pp.Item1.Y, pp.Item2.Y }.Min();
                    zMin = new[] { zMin, pp.Item1.Z, pp.Item2.Z }.Min();
                    xMax = new[] { xMax, pp.Item1.X, pp.Item2.X }.Max();
                    yMax = new[] { yMax, pp.Item1.Y, pp.Item2.Y }.Max();
                    zMax = new[] { zMax, pp.Item1.Z, pp.Item2.Z }.Max();
                }
                else if (geometry is Curve)
                {
                    Curve curve = (Curve)geometry;

                    var pp = GetCurveMinMax(curve);
                    
                    xMin = new[] { xMin, pp.Item1.X, pp.Item2.X }.Min();
                    yMin = new[] { yMin, pp.Item1.Y, pp.Item2.Y }.Min();
                    zMin = new[] { zMin, pp.Item1.Z, pp.Item2.Z }.Min();
                    xMax = new[] { xMax, pp.Item1.X, pp.Item2.X }.Max();
                    yMax = new[] { yMax, pp.Item1.Y, pp.Item2.Y }.Max();
                    zMax = new[] { zMax, pp.Item1.Z, pp.Item2.Z }.Max();
                }
                else if (geometry.GetType() == typeof(Edge))
                {
                    Curve line = ((Edge)geometry).AsCurve();

                var pp = GetCurveMinMax(line);
                    
                    xMin = new[] { xMin, pp.Item1.X, pp.Item2.X }.Min();
                    yMin = new[] { yMin, pp.Item1.Y, pp.Item2.Y }.Min();
                    zMin = new[] { zMin, pp.Item1.Z, pp.Item2.Z }.Min();
                    xMax = new[] { xMax, pp.Item1.X, pp.Item2.X }.Max();
                    yMax = new[] { yMax, pp.Item1.Y, pp.Item2.Y }.Max();
                    zMax = new[] { zMax, pp.Item1.Z, pp.Item2.Z }.Max();
                }
                else if (geometry.GetType() == typeof(PolyLine))
                {
                    PolyLine polyline = (PolyLine)geometry;

                    var pp = GetPolylineMinMax(polyline);
                    
                    xMin = new[] { xMin, pp.Item1.X, pp.Item2.X }.Min();
                    yMin = new[] { yMin, pp.Item1.Y, pp.Item2.Y }.Min();
                    zMin = new[] { zMin, pp.Item1.Z, pp.Item2.Z }.Min();
                    xMax = new[] { xMax, pp.Item1.X, pp.Item2.X }.Max();
                    yMax = new[] { yMax, pp.Item1.Y, pp.Item2.Y }.Max();
                    zMax = new[] { zMax, pp.Item1.Z, pp.Item2.Z }.Max();
                }
                else if (geometry.GetType() == typeof(Profile))
                {
                    foreach (Curve curve in ((Profile)geometry).Curves)
                    {
                        var pp = GetCurveMinMax(curve);
                    
                        xMin = new[] { xMin, pp.Item1.X, pp.Item2.X }.Min();
                        yMin = new[] { yMin, pp.Item1.Y, pp.Item2.Y }.Min();
                        zMin = new[] { zMin, pp.Item1.Z, pp.Item2.Z }.Min();
                        xMax = new[] { xMax, pp.Item1.X, pp.Item2.X }.Max();
                        yMax = new[] { yMax, pp.Item1.Y, pp.Item2.Y }.Max();
                        zMax = new[] { zMax, pp.Item1.Z, pp.Item2.Z }.Max();
                    }
                }
                else if (geometry.GetType() == typeof(Mesh))
                {
                    Mesh mesh = (Mesh)geometry;

                    for (int i = 0; i < mesh.NumTriangles; i++)
                    {
                        MeshTriangle triangle = mesh.get_Triangle(i);
                        for (int j = 0; j < 3; j++)
                        {
                            if (triangle.get_Vertex(j).X < xMin)
                            {
                                xMin = triangle.get_Vertex(j).X;
                            }
                            if (triangle.get_Vertex(j).X > xMax)
                            {
                                xMax = triangle.get_Vertex(j).X;
                            }
                            if (triangle.get_Vertex(j).Y < yMin)
                            {
                                yMin = triangle.get_Vertex(j).Y;
                            }
                            if (triangle.get_Vertex(j).Y > yMax)
                            {
                                yMax = triangle.get_Vertex(j).Y;
                            }
                            if (triangle.get_Vertex(j).Z < zMin)
                            {
                                zMin = triangle.get_Vertex(j).Z;
                            }
                            if (triangle.get_Vertex(j).Z > zMax)
                            {
                                zMax = triangle.get_Vertex(j).Z;
                            }
                        }
                    }
                }
            }

            if (xMin != int.MaxValue && yMin != int.MaxValue && zMin != int.MaxValue && xMax != int.MinValue )
            {
                var maxXYZ = new XYZ(xMax, yMax, zMax);
                return Tuple.Create(new XYZ(xMin, yMin, zMin), maxXYZ);
            }
            return null;
        }
    }
}
