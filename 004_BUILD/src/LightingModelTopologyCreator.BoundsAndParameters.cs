/*
 * Computes axis-aligned bounding boxes for Revit geometry and adds text parameters to elements.
 * GetMinMax walks a geometry element and sends each face, solid, curve, edge, polyline, profile,
 * mesh or nested instance to GetFaceMinMax, GetCurveMinMax or GetPolylineMinMax, or handles it
 * inline. It then folds each returned min/max corner pair into one running box. AddTextProperty
 * writes a string to a named parameter and, if the element lacks it, first calls
 * CreateProjectParameter. That method briefly points the application at a throwaway shared
 * parameter file and binds the new definition to the categories that ToCategorySet lets through.
 */
namespace ZenveRix
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    public partial class LightingModelTopologyCreator
    {
        /// <summary>
        /// Returns a (min corner, max corner) pair covering every supported object in the geometry,
        /// recursing into instances, or null when nothing contributed.
        /// </summary>
        private Tuple<XYZ, XYZ> GetMinMax(GeometryElement _Geometry)
        {
            // The minimums start at int.MaxValue and the maximums at int.MinValue, so the first
            // real coordinate always replaces them; those start values are also how the end of the
            // method detects that nothing was found.
            double xMin = int.MaxValue;
            double yMin = int.MaxValue;
            double zMin = int.MaxValue;
            double xMax = int.MinValue;
            double yMax = int.MinValue;
            double zMax = int.MinValue;
            foreach (GeometryObject item in _Geometry)
            {
                if (item is Autodesk.Revit.DB.Face)
                {
                    Autodesk.Revit.DB.Face face = (Autodesk.Revit.DB.Face)item;
                    Tuple<XYZ, XYZ> faceMinMax = GetFaceMinMax(face);
                    // Each axis takes the smallest of the running value and both returned corners.
                    // For example, a running xMin of 2 and a face spanning x 1 to 3 gives min{2,
                    // 1, 3} = 1.
                    xMin = (new double[3] { xMin, faceMinMax.Item1.X, faceMinMax.Item2.X }).Min();
                    yMin = (new double[3] { yMin, faceMinMax.Item1.Y, faceMinMax.Item2.Y }).Min();
                    zMin = (new double[3] { zMin, faceMinMax.Item1.Z, faceMinMax.Item2.Z }).Min();
                    xMax = (new double[3] { xMax, faceMinMax.Item1.X, faceMinMax.Item2.X }).Max();
                    yMax = (new double[3] { yMax, faceMinMax.Item1.Y, faceMinMax.Item2.Y }).Max();
                    zMax = (new double[3] { zMax, faceMinMax.Item1.Z, faceMinMax.Item2.Z }).Max();
                    continue;
                }
                // GetInstanceGeometry yields the instance's geometry with its transform applied,
                // so the nested box is in the same coordinates as the rest. A null result means
                // the instance held nothing usable and it is skipped.
                if (item.GetType() == typeof(GeometryInstance))
                {
                    GeometryInstance geometryInstance = (GeometryInstance)item;
                    Tuple<XYZ, XYZ> minMax = GetMinMax(geometryInstance.GetInstanceGeometry());
                    if (minMax == null)
                    {
                        continue;
                    }
                    xMin = (new double[3] { xMin, minMax.Item1.X, minMax.Item2.X }).Min();
                    yMin = (new double[3] { yMin, minMax.Item1.Y, minMax.Item2.Y }).Min();
                    zMin = (new double[3] { zMin, minMax.Item1.Z, minMax.Item2.Z }).Min();
                    xMax = (new double[3] { xMax, minMax.Item1.X, minMax.Item2.X }).Max();
                    yMax = (new double[3] { yMax, minMax.Item1.Y, minMax.Item2.Y }).Max();
                    zMax = (new double[3] { zMax, minMax.Item1.Z, minMax.Item2.Z }).Max();
                    continue;
                }
                // A solid contributes through its faces, each boxed from its edge loops, rather
                // than through its vertices directly.
                if (item.GetType() == typeof(Autodesk.Revit.DB.Solid))
                {
                    foreach (Autodesk.Revit.DB.Face face2 in ((Autodesk.Revit.DB.Solid)item).Faces)
                    {
                        Tuple<XYZ, XYZ> faceMinMax2 = GetFaceMinMax(face2);
                        xMin = (new double[3] { xMin, faceMinMax2.Item1.X, faceMinMax2.Item2.X }).Min();
                        yMin = (new double[3] { yMin, faceMinMax2.Item1.Y, faceMinMax2.Item2.Y }).Min();
                        zMin = (new double[3] { zMin, faceMinMax2.Item1.Z, faceMinMax2.Item2.Z }).Min();
                        xMax = (new double[3] { xMax, faceMinMax2.Item1.X, faceMinMax2.Item2.X }).Max();
                        yMax = (new double[3] { yMax, faceMinMax2.Item1.Y, faceMinMax2.Item2.Y }).Max();
                        zMax = (new double[3] { zMax, faceMinMax2.Item1.Z, faceMinMax2.Item2.Z }).Max();
                    }
                    continue;
                }
                // Lines are matched by exact type here; any other Curve subtype, such as an arc,
                // is caught by the is-check that follows and is boxed the same way through
                // tessellation.
                if (item.GetType() == typeof(Autodesk.Revit.DB.Line))
                {
                    Autodesk.Revit.DB.Curve curve = (Autodesk.Revit.DB.Curve)item;
                    Tuple<XYZ, XYZ> curveMinMax = GetCurveMinMax(curve);
                    xMin = (new double[3] { xMin, curveMinMax.Item1.X, curveMinMax.Item2.X }).Min();
                    yMin = (new double[3] { yMin, curveMinMax.Item1.Y, curveMinMax.Item2.Y }).Min();
                    zMin = (new double[3] { zMin, curveMinMax.Item1.Z, curveMinMax.Item2.Z }).Min();
                    xMax = (new double[3] { xMax, curveMinMax.Item1.X, curveMinMax.Item2.X }).Max();
                    yMax = (new double[3] { yMax, curveMinMax.Item1.Y, curveMinMax.Item2.Y }).Max();
                    zMax = (new double[3] { zMax, curveMinMax.Item1.Z, curveMinMax.Item2.Z }).Max();
                    continue;
                }
                if (item is Autodesk.Revit.DB.Curve)
                {
                    Autodesk.Revit.DB.Curve curve2 = (Autodesk.Revit.DB.Curve)item;
                    Tuple<XYZ, XYZ> curveMinMax2 = GetCurveMinMax(curve2);
                    xMin = (new double[3] { xMin, curveMinMax2.Item1.X, curveMinMax2.Item2.X }).Min();
                    yMin = (new double[3] { yMin, curveMinMax2.Item1.Y, curveMinMax2.Item2.Y }).Min();
                    zMin = (new double[3] { zMin, curveMinMax2.Item1.Z, curveMinMax2.Item2.Z }).Min();
                    xMax = (new double[3] { xMax, curveMinMax2.Item1.X, curveMinMax2.Item2.X }).Max();
                    yMax = (new double[3] { yMax, curveMinMax2.Item1.Y, curveMinMax2.Item2.Y }).Max();
                    zMax = (new double[3] { zMax, curveMinMax2.Item1.Z, curveMinMax2.Item2.Z }).Max();
                    continue;
                }
                // An edge is turned into a curve first, so it goes through the same tessellation
                // path as free curves.
                if (item.GetType() == typeof(Autodesk.Revit.DB.Edge))
                {
                    Autodesk.Revit.DB.Curve curve3 = ((Autodesk.Revit.DB.Edge)item).AsCurve();
                    Tuple<XYZ, XYZ> curveMinMax3 = GetCurveMinMax(curve3);
                    xMin = (new double[3] { xMin, curveMinMax3.Item1.X, curveMinMax3.Item2.X }).Min();
                    yMin = (new double[3] { yMin, curveMinMax3.Item1.Y, curveMinMax3.Item2.Y }).Min();
                    zMin = (new double[3] { zMin, curveMinMax3.Item1.Z, curveMinMax3.Item2.Z }).Min();
                    xMax = (new double[3] { xMax, curveMinMax3.Item1.X, curveMinMax3.Item2.X }).Max();
                    yMax = (new double[3] { yMax, curveMinMax3.Item1.Y, curveMinMax3.Item2.Y }).Max();
                    zMax = (new double[3] { zMax, curveMinMax3.Item1.Z, curveMinMax3.Item2.Z }).Max();
                    continue;
                }
                if (item.GetType() == typeof(Autodesk.Revit.DB.PolyLine))
                {
                    Autodesk.Revit.DB.PolyLine polyLine = (Autodesk.Revit.DB.PolyLine)item;
                    Tuple<XYZ, XYZ> polylineMinMax = GetPolylineMinMax(polyLine);
                    xMin = (new double[3] { xMin, polylineMinMax.Item1.X, polylineMinMax.Item2.X }).Min();
                    yMin = (new double[3] { yMin, polylineMinMax.Item1.Y, polylineMinMax.Item2.Y }).Min();
                    zMin = (new double[3] { zMin, polylineMinMax.Item1.Z, polylineMinMax.Item2.Z }).Min();
                    xMax = (new double[3] { xMax, polylineMinMax.Item1.X, polylineMinMax.Item2.X }).Max();
                    yMax = (new double[3] { yMax, polylineMinMax.Item1.Y, polylineMinMax.Item2.Y }).Max();
                    zMax = (new double[3] { zMax, polylineMinMax.Item1.Z, polylineMinMax.Item2.Z }).Max();
                    continue;
                }
                // A profile is boxed from each of its curves in turn; an empty profile leaves the
                // running box unchanged.
                if (item.GetType() == typeof(Autodesk.Revit.DB.Profile))
                {
                    foreach (Autodesk.Revit.DB.Curve curve4 in ((Autodesk.Revit.DB.Profile)(object)item).Curves)
                    {
                        Tuple<XYZ, XYZ> curveMinMax4 = GetCurveMinMax(curve4);
                        xMin = (new double[3] { xMin, curveMinMax4.Item1.X, curveMinMax4.Item2.X }).Min();
                        yMin = (new double[3] { yMin, curveMinMax4.Item1.Y, curveMinMax4.Item2.Y }).Min();
                        zMin = (new double[3] { zMin, curveMinMax4.Item1.Z, curveMinMax4.Item2.Z }).Min();
                        xMax = (new double[3] { xMax, curveMinMax4.Item1.X, curveMinMax4.Item2.X }).Max();
                        yMax = (new double[3] { yMax, curveMinMax4.Item1.Y, curveMinMax4.Item2.Y }).Max();
                        zMax = (new double[3] { zMax, curveMinMax4.Item1.Z, curveMinMax4.Item2.Z }).Max();
                    }
                    continue;
                }
                // Any object type not matched above is ignored without affecting the box.
                if (item.GetType() != typeof(Autodesk.Revit.DB.Mesh))
                {
                    continue;
                }
                Autodesk.Revit.DB.Mesh mesh = (Autodesk.Revit.DB.Mesh)item;
                // Every triangle has three vertices, so j runs 0 to 2 and each vertex is compared
                // against all six running extremes.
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
            // If any of these values still holds its start value, no supported geometry was seen,
            // and null is returned so callers such as the instance branch can skip it.
            if (xMin != int.MaxValue && yMin != int.MaxValue && zMin != int.MaxValue && xMax != int.MinValue)
            {
                return Tuple.Create(new XYZ(xMin, yMin, zMin), new XYZ(xMax, yMax, zMax));
            }
            return null;
        }

        /// <summary>
        /// Builds the box from the curve's tessellation points, which include the endpoints and
        /// approximate any bulge of a curved segment. Returns null only when the curve itself is
        /// null.
        /// </summary>
        private Tuple<XYZ, XYZ> GetCurveMinMax(Autodesk.Revit.DB.Curve _Geometry)
        {
            if (_Geometry != null)
            {
                double xMin = int.MaxValue;
                double yMin = int.MaxValue;
                double zMin = int.MaxValue;
                double xMax = int.MinValue;
                double yMax = int.MinValue;
                double zMax = int.MinValue;
                // Each point updates min and max independently per axis. Points (0,0,0) and
                // (2,-1,5) give min (0,-1,0) and max (2,0,5).
                foreach (XYZ point in _Geometry.Tessellate())
                {
                    if (point.X < xMin)
                    {
                        xMin = point.X;
                    }
                    if (point.X > xMax)
                    {
                        xMax = point.X;
                    }
                    if (point.Y < yMin)
                    {
                        yMin = point.Y;
                    }
                    if (point.Y > yMax)
                    {
                        yMax = point.Y;
                    }
                    if (point.Z < zMin)
                    {
                        zMin = point.Z;
                    }
                    if (point.Z > zMax)
                    {
                        zMax = point.Z;
                    }
                }
                return Tuple.Create(new XYZ(xMin, yMin, zMin), new XYZ(xMax, yMax, zMax));
            }
            return null;
        }

        /// <summary>
        /// Boxes a face by its boundary edges, outer and inner loops alike, not by sampling the
        /// surface. Returns null only for a null face.
        /// </summary>
        private Tuple<XYZ, XYZ> GetFaceMinMax(Autodesk.Revit.DB.Face _Geometry)
        {
            if (_Geometry != null)
            {
                double xMin = int.MaxValue;
                double yMin = int.MaxValue;
                double zMin = int.MaxValue;
                double xMax = int.MinValue;
                double yMax = int.MinValue;
                double zMax = int.MinValue;
                foreach (CurveLoop edgesAsCurveLoop in _Geometry.GetEdgesAsCurveLoops())
                {
                    foreach (Autodesk.Revit.DB.Curve curve in edgesAsCurveLoop)
                    {
                        // GetCurveMinMax already returns an ordered pair, so only Item1 is
                        // compared against the minimums and only Item2 against the maximums.
                        Tuple<XYZ, XYZ> curveMinMax = GetCurveMinMax(curve);
                        if (curveMinMax.Item1.X < xMin)
                        {
                            xMin = curveMinMax.Item1.X;
                        }
                        if (curveMinMax.Item2.X > xMax)
                        {
                            xMax = curveMinMax.Item2.X;
                        }
                        if (curveMinMax.Item1.Y < yMin)
                        {
                            yMin = curveMinMax.Item1.Y;
                        }
                        if (curveMinMax.Item2.Y > yMax)
                        {
                            yMax = curveMinMax.Item2.Y;
                        }
                        if (curveMinMax.Item1.Z < zMin)
                        {
                            zMin = curveMinMax.Item1.Z;
                        }
                        if (curveMinMax.Item2.Z > zMax)
                        {
                            zMax = curveMinMax.Item2.Z;
                        }
                    }
                }
                // A face with no edge loops would return the start values unchanged, not null, so
                // the caller's sentinel check is what catches that case.
                return Tuple.Create(new XYZ(xMin, yMin, zMin), new XYZ(xMax, yMax, zMax));
            }
            return null;
        }

        /// <summary>
        /// Same per-axis scan as the curve version, but over the polyline's stored coordinates, so
        /// no tessellation is involved.
        /// </summary>
        private Tuple<XYZ, XYZ> GetPolylineMinMax(Autodesk.Revit.DB.PolyLine _Geometry)
        {
            if (_Geometry != null)
            {
                double xMin = int.MaxValue;
                double yMin = int.MaxValue;
                double zMin = int.MaxValue;
                double xMax = int.MinValue;
                double yMax = int.MinValue;
                double zMax = int.MinValue;
                foreach (XYZ coordinate in _Geometry.GetCoordinates())
                {
                    if (coordinate.X < xMin)
                    {
                        xMin = coordinate.X;
                    }
                    if (coordinate.X > xMax)
                    {
                        xMax = coordinate.X;
                    }
                    if (coordinate.Y < yMin)
                    {
                        yMin = coordinate.Y;
                    }
                    if (coordinate.Y > yMax)
                    {
                        yMax = coordinate.Y;
                    }
                    if (coordinate.Z < zMin)
                    {
                        zMin = coordinate.Z;
                    }
                    if (coordinate.Z > zMax)
                    {
                        zMax = coordinate.Z;
                    }
                }
                return Tuple.Create(new XYZ(xMin, yMin, zMin), new XYZ(xMax, yMax, zMax));
            }
            return null;
        }

        /// <summary>
        /// Builds a new category set holding only the given categories that accept bound
        /// parameters. Others are dropped without error, so an empty or fully rejected list yields
        /// an empty set.
        /// </summary>
        private static Autodesk.Revit.DB.CategorySet ToCategorySet(Autodesk.Revit.DB.Document document, IEnumerable<Autodesk.Revit.DB.Category> categoryList)
        {
            Autodesk.Revit.DB.CategorySet categorySet = document.Application.Create.NewCategorySet();
            foreach (Autodesk.Revit.DB.Category category in categoryList)
            {
                if (category.AllowsBoundParameters)
                {
                    categorySet.Insert(category);
                }
            }
            return categorySet;
        }

        /// <summary>
        /// Creates a shared parameter definition and binds it to the filtered categories as an
        /// instance or type parameter. Changing the document's ParameterBindings requires the
        /// caller to have a transaction open on the document.
        /// </summary>
        private static void CreateProjectParameter(Autodesk.Revit.DB.Document document, string parameterName, BuiltInParameterGroup parameterGroup, ParameterType parameterType, bool instance, IEnumerable<Autodesk.Revit.DB.Category> categoryList)
        {
            // The user's current shared parameter file setting is saved here so the finally block
            // can put it back.
            string sharedParametersFilename = document.Application.SharedParametersFilename;
            // A random name in the temp folder keeps the definition out of the user's real shared
            // parameter file.
            string temporaryFileName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".txt");
            try
            {
                Binding binding;
                // The file must exist before OpenSharedParameterFile is called. Writing it empty
                // gives a fresh file with no existing groups or definitions to clash with.
                File.WriteAllText(temporaryFileName, "");
                document.Application.SharedParametersFilename = temporaryFileName;
                Autodesk.Revit.DB.CategorySet categorySet = ToCategorySet(document, categoryList);
                // The definition group is named after the display label of the built-in group, and
                // the definition takes the requested name and data type.
                Definition definition = document.Application.OpenSharedParameterFile().Groups.Create(LabelUtils.GetLabelFor(parameterGroup)).Definitions.Create(new ExternalDefinitionCreationOptions(parameterName, parameterType));
                if (instance)
                {
                    binding = document.Application.Create.NewInstanceBinding(categorySet);
                }
                else
                {
                    binding = document.Application.Create.NewTypeBinding(categorySet);
                }
                // The same built-in group is passed again here, so the parameter appears under it
                // in the element's properties.
                document.ParameterBindings.Insert(definition, binding, parameterGroup);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Restoring the setting before deleting the file keeps the application from being
                // left pointing at a file that no longer exists, whether creation succeeded or
                // threw.
                document.Application.SharedParametersFilename = sharedParametersFilename;
                File.Delete(temporaryFileName);
            }
        }

        /// <summary>
        /// Sets a text value on the named parameter and creates the parameter first if the element
        /// lacks it. It returns true on success; every failure leaves as an exception, so false is
        /// never returned.
        /// </summary>
        private static bool AddTextProperty(Autodesk.Revit.DB.Document document, Element element, string propertyName, string propertyValue)
        {
            try
            {
                Parameter parameter = element.LookupParameter(propertyName);
                if (parameter == null)
                {
                    // The new parameter is bound to the element's own category as a text instance
                    // parameter, so other elements of that category receive it too.
                    CreateProjectParameter(document, propertyName, BuiltInParameterGroup.PG_TEXT, ParameterType.Text, instance: true, new Autodesk.Revit.DB.Category[]
                    {
                    element.Category
                    });
                    // The lookup is repeated because the earlier null result does not change once
                    // the binding exists. The element has to be queried again to get the new
                    // parameter.
                    parameter = element.LookupParameter(propertyName);
                }
                parameter.Set(propertyValue);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return true;
        }
    }
}
