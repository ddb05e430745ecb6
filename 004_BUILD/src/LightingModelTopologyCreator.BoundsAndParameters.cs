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
        private Tuple<XYZ, XYZ> GetMinMax(GeometryElement _Geometry)
        {
            double num = 2147483647.0;
            double num2 = 2147483647.0;
            double num3 = 2147483647.0;
            double num4 = -2147483648.0;
            double num5 = -2147483648.0;
            double num6 = -2147483648.0;
            foreach (GeometryObject item in _Geometry)
            {
                if (item is Autodesk.Revit.DB.Face)
                {
                    Autodesk.Revit.DB.Face face = (Autodesk.Revit.DB.Face)item;
                    Tuple<XYZ, XYZ> faceMinMax = GetFaceMinMax(face);
                    num = (new double[3] { num, faceMinMax.Item1.X, faceMinMax.Item2.X }).Min();
                    num2 = (new double[3] { num2, faceMinMax.Item1.Y, faceMinMax.Item2.Y }).Min();
                    num3 = (new double[3] { num3, faceMinMax.Item1.Z, faceMinMax.Item2.Z }).Min();
                    num4 = (new double[3] { num4, faceMinMax.Item1.X, faceMinMax.Item2.X }).Max();
                    num5 = (new double[3] { num5, faceMinMax.Item1.Y, faceMinMax.Item2.Y }).Max();
                    num6 = (new double[3] { num6, faceMinMax.Item1.Z, faceMinMax.Item2.Z }).Max();
                    continue;
                }
                if (item.GetType() == typeof(GeometryInstance))
                {
                    GeometryInstance geometryInstance = (GeometryInstance)item;
                    Tuple<XYZ, XYZ> minMax = GetMinMax(geometryInstance.GetInstanceGeometry());
                    if (minMax == null)
                    {
                        continue;
                    }
                    num = (new double[3] { num, minMax.Item1.X, minMax.Item2.X }).Min();
                    num2 = (new double[3] { num2, minMax.Item1.Y, minMax.Item2.Y }).Min();
                    num3 = (new double[3] { num3, minMax.Item1.Z, minMax.Item2.Z }).Min();
                    num4 = (new double[3] { num4, minMax.Item1.X, minMax.Item2.X }).Max();
                    num5 = (new double[3] { num5, minMax.Item1.Y, minMax.Item2.Y }).Max();
                    num6 = (new double[3] { num6, minMax.Item1.Z, minMax.Item2.Z }).Max();
                    continue;
                }
                if (item.GetType() == typeof(Autodesk.Revit.DB.Solid))
                {
                    foreach (Autodesk.Revit.DB.Face face2 in ((Autodesk.Revit.DB.Solid)(object)item).Faces)
                    {
                        Tuple<XYZ, XYZ> faceMinMax2 = GetFaceMinMax(face2);
                        num = (new double[3] { num, faceMinMax2.Item1.X, faceMinMax2.Item2.X }).Min();
                        num2 = (new double[3] { num2, faceMinMax2.Item1.Y, faceMinMax2.Item2.Y }).Min();
                        num3 = (new double[3] { num3, faceMinMax2.Item1.Z, faceMinMax2.Item2.Z }).Min();
                        num4 = (new double[3] { num4, faceMinMax2.Item1.X, faceMinMax2.Item2.X }).Max();
                        num5 = (new double[3] { num5, faceMinMax2.Item1.Y, faceMinMax2.Item2.Y }).Max();
                        num6 = (new double[3] { num6, faceMinMax2.Item1.Z, faceMinMax2.Item2.Z }).Max();
                    }
                    continue;
                }
                if (item.GetType() == typeof(Autodesk.Revit.DB.Line))
                {
                    Autodesk.Revit.DB.Curve curve = (Autodesk.Revit.DB.Curve)(object)item;
                    Tuple<XYZ, XYZ> curveMinMax = GetCurveMinMax(curve);
                    num = (new double[3] { num, curveMinMax.Item1.X, curveMinMax.Item2.X }).Min();
                    num2 = (new double[3] { num2, curveMinMax.Item1.Y, curveMinMax.Item2.Y }).Min();
                    num3 = (new double[3] { num3, curveMinMax.Item1.Z, curveMinMax.Item2.Z }).Min();
                    num4 = (new double[3] { num4, curveMinMax.Item1.X, curveMinMax.Item2.X }).Max();
                    num5 = (new double[3] { num5, curveMinMax.Item1.Y, curveMinMax.Item2.Y }).Max();
                    num6 = (new double[3] { num6, curveMinMax.Item1.Z, curveMinMax.Item2.Z }).Max();
                    continue;
                }
                if (item is Autodesk.Revit.DB.Curve)
                {
                    Autodesk.Revit.DB.Curve curve2 = (Autodesk.Revit.DB.Curve)(object)item;
                    Tuple<XYZ, XYZ> curveMinMax2 = GetCurveMinMax(curve2);
                    num = (new double[3] { num, curveMinMax2.Item1.X, curveMinMax2.Item2.X }).Min();
                    num2 = (new double[3] { num2, curveMinMax2.Item1.Y, curveMinMax2.Item2.Y }).Min();
                    num3 = (new double[3] { num3, curveMinMax2.Item1.Z, curveMinMax2.Item2.Z }).Min();
                    num4 = (new double[3] { num4, curveMinMax2.Item1.X, curveMinMax2.Item2.X }).Max();
                    num5 = (new double[3] { num5, curveMinMax2.Item1.Y, curveMinMax2.Item2.Y }).Max();
                    num6 = (new double[3] { num6, curveMinMax2.Item1.Z, curveMinMax2.Item2.Z }).Max();
                    continue;
                }
                if (item.GetType() == typeof(Autodesk.Revit.DB.Edge))
                {
                    Autodesk.Revit.DB.Curve curve3 = ((Autodesk.Revit.DB.Edge)(object)item).AsCurve();
                    Tuple<XYZ, XYZ> curveMinMax3 = GetCurveMinMax(curve3);
                    num = (new double[3] { num, curveMinMax3.Item1.X, curveMinMax3.Item2.X }).Min();
                    num2 = (new double[3] { num2, curveMinMax3.Item1.Y, curveMinMax3.Item2.Y }).Min();
                    num3 = (new double[3] { num3, curveMinMax3.Item1.Z, curveMinMax3.Item2.Z }).Min();
                    num4 = (new double[3] { num4, curveMinMax3.Item1.X, curveMinMax3.Item2.X }).Max();
                    num5 = (new double[3] { num5, curveMinMax3.Item1.Y, curveMinMax3.Item2.Y }).Max();
                    num6 = (new double[3] { num6, curveMinMax3.Item1.Z, curveMinMax3.Item2.Z }).Max();
                    continue;
                }
                if (item.GetType() == typeof(Autodesk.Revit.DB.PolyLine))
                {
                    Autodesk.Revit.DB.PolyLine polyLine = (Autodesk.Revit.DB.PolyLine)(object)item;
                    Tuple<XYZ, XYZ> polylineMinMax = GetPolylineMinMax(polyLine);
                    num = (new double[3] { num, polylineMinMax.Item1.X, polylineMinMax.Item2.X }).Min();
                    num2 = (new double[3] { num2, polylineMinMax.Item1.Y, polylineMinMax.Item2.Y }).Min();
                    num3 = (new double[3] { num3, polylineMinMax.Item1.Z, polylineMinMax.Item2.Z }).Min();
                    num4 = (new double[3] { num4, polylineMinMax.Item1.X, polylineMinMax.Item2.X }).Max();
                    num5 = (new double[3] { num5, polylineMinMax.Item1.Y, polylineMinMax.Item2.Y }).Max();
                    num6 = (new double[3] { num6, polylineMinMax.Item1.Z, polylineMinMax.Item2.Z }).Max();
                    continue;
                }
                if (item.GetType() == typeof(Autodesk.Revit.DB.Profile))
                {
                    foreach (Autodesk.Revit.DB.Curve curve4 in ((Autodesk.Revit.DB.Profile)(object)item).Curves)
                    {
                        Tuple<XYZ, XYZ> curveMinMax4 = GetCurveMinMax(curve4);
                        num = (new double[3] { num, curveMinMax4.Item1.X, curveMinMax4.Item2.X }).Min();
                        num2 = (new double[3] { num2, curveMinMax4.Item1.Y, curveMinMax4.Item2.Y }).Min();
                        num3 = (new double[3] { num3, curveMinMax4.Item1.Z, curveMinMax4.Item2.Z }).Min();
                        num4 = (new double[3] { num4, curveMinMax4.Item1.X, curveMinMax4.Item2.X }).Max();
                        num5 = (new double[3] { num5, curveMinMax4.Item1.Y, curveMinMax4.Item2.Y }).Max();
                        num6 = (new double[3] { num6, curveMinMax4.Item1.Z, curveMinMax4.Item2.Z }).Max();
                    }
                    continue;
                }
                if (item.GetType() != typeof(Autodesk.Revit.DB.Mesh))
                {
                    continue;
                }
                Autodesk.Revit.DB.Mesh mesh = (Autodesk.Revit.DB.Mesh)(object)item;
                for (int i = 0; i < mesh.NumTriangles; i++)
                {
                    MeshTriangle triangle = mesh.get_Triangle(i);
                    for (int j = 0; j < 3; j++)
                    {
                        if (triangle.get_Vertex(j).X < num)
                        {
                            num = triangle.get_Vertex(j).X;
                        }
                        if (triangle.get_Vertex(j).X > num4)
                        {
                            num4 = triangle.get_Vertex(j).X;
                        }
                        if (triangle.get_Vertex(j).Y < num2)
                        {
                            num2 = triangle.get_Vertex(j).Y;
                        }
                        if (triangle.get_Vertex(j).Y > num5)
                        {
                            num5 = triangle.get_Vertex(j).Y;
                        }
                        if (triangle.get_Vertex(j).Z < num3)
                        {
                            num3 = triangle.get_Vertex(j).Z;
                        }
                        if (triangle.get_Vertex(j).Z > num6)
                        {
                            num6 = triangle.get_Vertex(j).Z;
                        }
                    }
                }
            }
            if (num != 2147483647.0 && num2 != 2147483647.0 && num3 != 2147483647.0 && num4 != -2147483648.0)
            {
                XYZ item2 = new XYZ(num4, num5, num6);
                return Tuple.Create(new XYZ(num, num2, num3), item2);
            }
            return null;
        }

        private Tuple<XYZ, XYZ> GetCurveMinMax(Autodesk.Revit.DB.Curve _Geometry)
        {
            if (_Geometry != null)
            {
                double num = 2147483647.0;
                double num2 = 2147483647.0;
                double num3 = 2147483647.0;
                double num4 = -2147483648.0;
                double num5 = -2147483648.0;
                double num6 = -2147483648.0;
                foreach (XYZ item2 in _Geometry.Tessellate())
                {
                    if (item2.X < num)
                    {
                        num = item2.X;
                    }
                    if (item2.X > num4)
                    {
                        num4 = item2.X;
                    }
                    if (item2.Y < num2)
                    {
                        num2 = item2.Y;
                    }
                    if (item2.Y > num5)
                    {
                        num5 = item2.Y;
                    }
                    if (item2.Z < num3)
                    {
                        num3 = item2.Z;
                    }
                    if (item2.Z > num6)
                    {
                        num6 = item2.Z;
                    }
                }
                XYZ item = new XYZ(num4, num5, num6);
                return Tuple.Create(new XYZ(num, num2, num3), item);
            }
            return null;
        }

        private Tuple<XYZ, XYZ> GetFaceMinMax(Autodesk.Revit.DB.Face _Geometry)
        {
            if (_Geometry != null)
            {
                double num = 2147483647.0;
                double num2 = 2147483647.0;
                double num3 = 2147483647.0;
                double num4 = -2147483648.0;
                double num5 = -2147483648.0;
                double num6 = -2147483648.0;
                foreach (CurveLoop edgesAsCurveLoop in _Geometry.GetEdgesAsCurveLoops())
                {
                    foreach (Autodesk.Revit.DB.Curve item2 in edgesAsCurveLoop)
                    {
                        Tuple<XYZ, XYZ> curveMinMax = GetCurveMinMax(item2);
                        if (curveMinMax.Item1.X < num)
                        {
                            num = curveMinMax.Item1.X;
                        }
                        if (curveMinMax.Item2.X > num4)
                        {
                            num4 = curveMinMax.Item2.X;
                        }
                        if (curveMinMax.Item1.Y < num2)
                        {
                            num2 = curveMinMax.Item1.Y;
                        }
                        if (curveMinMax.Item2.Y > num5)
                        {
                            num5 = curveMinMax.Item2.Y;
                        }
                        if (curveMinMax.Item1.Z < num3)
                        {
                            num3 = curveMinMax.Item1.Z;
                        }
                        if (curveMinMax.Item2.Z > num6)
                        {
                            num6 = curveMinMax.Item2.Z;
                        }
                    }
                }
                XYZ item = new XYZ(num4, num5, num6);
                return Tuple.Create(new XYZ(num, num2, num3), item);
            }
            return null;
        }

        private Tuple<XYZ, XYZ> GetPolylineMinMax(Autodesk.Revit.DB.PolyLine _Geometry)
        {
            if (_Geometry != null)
            {
                double num = 2147483647.0;
                double num2 = 2147483647.0;
                double num3 = 2147483647.0;
                double num4 = -2147483648.0;
                double num5 = -2147483648.0;
                double num6 = -2147483648.0;
                foreach (XYZ coordinate in _Geometry.GetCoordinates())
                {
                    if (coordinate.X < num)
                    {
                        num = coordinate.X;
                    }
                    if (coordinate.X > num4)
                    {
                        num4 = coordinate.X;
                    }
                    if (coordinate.Y < num2)
                    {
                        num2 = coordinate.Y;
                    }
                    if (coordinate.Y > num5)
                    {
                        num5 = coordinate.Y;
                    }
                    if (coordinate.Z < num3)
                    {
                        num3 = coordinate.Z;
                    }
                    if (coordinate.Z > num6)
                    {
                        num6 = coordinate.Z;
                    }
                }
                XYZ item = new XYZ(num4, num5, num6);
                return Tuple.Create(new XYZ(num, num2, num3), item);
            }
            return null;
        }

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

        private static void CreateProjectParameter(Autodesk.Revit.DB.Document document, string parameterName, BuiltInParameterGroup parameterGroup, ParameterType parameterType, bool instance, IEnumerable<Autodesk.Revit.DB.Category> categoryList)
        {
            string sharedParametersFilename = document.Application.SharedParametersFilename;
            string text = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".txt");
            try
            {
                Binding binding;
                File.WriteAllText(text, "");
                document.Application.SharedParametersFilename = text;
                Autodesk.Revit.DB.CategorySet categorySet = ToCategorySet(document, categoryList);
                Definition definition = document.Application.OpenSharedParameterFile().Groups.Create(LabelUtils.GetLabelFor(parameterGroup)).Definitions.Create(new ExternalDefinitionCreationOptions(parameterName, parameterType));
                if (instance)
                {
                    binding = document.Application.Create.NewInstanceBinding(categorySet);
                }
                else
                {
                    binding = document.Application.Create.NewTypeBinding(categorySet);
                }
                document.ParameterBindings.Insert(definition, binding, parameterGroup);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                document.Application.SharedParametersFilename = sharedParametersFilename;
                File.Delete(text);
            }
        }

        private static bool AddTextProperty(Autodesk.Revit.DB.Document document, Element element, string propertyName, string propertyValue)
        {
            try
            {
                Parameter parameter = element.LookupParameter(propertyName);
                if (parameter == null)
                {
                    CreateProjectParameter(document, propertyName, BuiltInParameterGroup.PG_TEXT, ParameterType.Text, instance: true, new Autodesk.Revit.DB.Category[]
                    {
                    element.Category
                    });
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
