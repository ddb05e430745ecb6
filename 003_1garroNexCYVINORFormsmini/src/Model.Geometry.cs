using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Color = System.Windows.Media.Color;

public partial class Model : IDisposable
{
    private unsafe ColorScale createColorScaleAboutFile(string path1, string path2, string name)
    {
        SortedDictionary<double, Color> sd;
        string dllPath;
        ColorScale colorScale;
        double key;
        string MyFileName;
        Color color;
        dllPath = Path.GetDirectoryName(typeof(ZenveRix.garroNexCYVINORForms).Assembly.Location);
        var path11 = Path.Combine(dllPath, path1);
        MyFileName = Path.Combine(dllPath, path2);
        sd = Module1.createSpectrumFromFile(Module1.ToNativeString(path11));
        if (sd == null)
        {
            sd = new SortedDictionary<double, Color>();
        }

        colorScale = new ColorScale(Module1.createAnalizeValues(Module1.ToNativeString(MyFileName)), 
                                    default(FTypes), 
                                    new string(Module1.GetNativeChars(Module1.ToNativeString(name))));
        foreach (KeyValuePair<double, Color> current in sd)
        {
            color = current.Value;
            key = current.Key;
            colorScale.AddColor(key, color, "");
        }
        GC.KeepAlive(this);
        return colorScale;
    }

    private double getCoeffForPlanarFace(PlanarFace face, int coeff)
    {
        double num = 0.0;
        int num2 = 0;
        IList<PlanarFace> faces;
        if ((faces = FACES) != null)
        {
            if (faces.Contains(face))
            {
                num2 = FACES.IndexOf(face);
            }
            Element element = doc.GetElement(FACES_ID[num2]);
            if (coeff == 1)
            {
                num = element.LookupParameter("СитисСолярис.Диффузное отражение").AsDouble();
            }
            else if (coeff == 2)
            {
                num = element.LookupParameter("СитисСолярис.Направленное отражение").AsDouble();
            }
        }
        return num;
    }

    private void coordOfFaceBoundinBox(PlanarFace face, ref double bbMinV, ref double bbMaxV, ref double bbMinU, ref double bbMaxU)
    {
        BoundingBoxUV boundingBox = face.GetBoundingBox();
        XYZ xVector = face.XVector;
        XYZ yVector = face.YVector;
        double num;
        XYZ uVW;
        XYZ uVW2;
        Module1.ComputeRotationAngles(xVector, yVector);
        num = UnitUtils.ConvertToInternalUnits(stepGrid, DisplayUnitType.DUT_METERS) * 0.5;
        uVW = face.Evaluate(boundingBox.Min);
        uVW2 = face.Evaluate(boundingBox.Max);
        bbMinV = boundingBox.Min.V;
        bbMaxV = boundingBox.Max.V;
        bbMinU = boundingBox.Min.U;
        bbMaxU = boundingBox.Max.U;
        if (!(uVW.Z < Math.Pow(10.0, -10.0)) || !(uVW2.Z < Math.Pow(10.0, -10.0)))
        {
            if (uVW.Z < Math.Pow(10.0, -10.0))
            {
                bbMinV += num;
                bbMinU += num;
            }
            if (uVW2.Z < Math.Pow(10.0, -10.0))
            {
                bbMaxV -= num;
                bbMaxU -= num;
            }
        }
        GC.KeepAlive(this);
    }

    private Dictionary<Solid, Dictionary<PlanarFace, Dictionary<Cell, double>>> createDictOfNKEO(IList<PlanarFace> selectFace, double dist)
    {
        double halfDist = dist * 0.5;
        IEnumerator<PlanarFace> enumerator;
        Dictionary<PlanarFace, Dictionary<Cell, double>> cellsAboutPlanarFace;
        double dX;
        double dY;
        PARAM_OF_PANEL pARAM_OF_PANEL;
        int num;
        Solid solid2;
        int num3;
        double plSkyIllumination;
        double bbMinV = 0.0;
        double bbMaxV = 0.0;
        double bbMinU = 0.0;
        double bbMaxU = 0.0;
        Dictionary<Solid, Dictionary<PlanarFace, Dictionary<Cell, double>>> dictionary3;
        cellsAboutPlanarFace = new Dictionary<PlanarFace, Dictionary<Cell, double>>();
        dictionary3 = new Dictionary<Solid, Dictionary<PlanarFace, Dictionary<Cell, double>>>();
        solid2 = getSolidForPlanarFace(selectFace[0]);
        ElementId solid2Id = getSolid_ElementIdForPlanarFace(selectFace[0]);     // геометрия читается каждый раз заново: грани - по элементу
        int num2 = selectFace.Count;
        num = 0;
        plSkyIllumination = 0.0;
        pARAM_OF_PANEL = currentParamsOfCalc;
        num3 = pARAM_OF_PANEL.typeOfMKO;
        if (num3 > 0)
        {
            double hor = pARAM_OF_PANEL.hor;
            double vert = pARAM_OF_PANEL.vert;
            SkyBrightnessParams model = SkyBrightnessParamsDictionary[num3];
            double radius = UnitUtils.ConvertToInternalUnits(R_model, DisplayUnitType.DUT_METERS);
            double num6 = ZenveRix.garroNexCYVINORForms.LightPanel.getStep();
            XYZ zero = new XYZ(0.0, 0.0, 0.0);
            plSkyIllumination = BrightnessOfSky(zero, num6, radius, vert, hor, model);
        }
        using (enumerator = selectFace.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                PlanarFace current = enumerator.Current;
                Solid solid3 = getSolidForPlanarFace(current);
                if (getSolid_ElementIdForPlanarFace(current) != solid2Id)
                {
                    dictionary3.Add(solid2, cellsAboutPlanarFace);
                    solid2 = solid3;
                    solid2Id = getSolid_ElementIdForPlanarFace(current);
                    cellsAboutPlanarFace = new Dictionary<PlanarFace, Dictionary<Cell, double>>();
                }
                int index = FACES.IndexOf(current);
                ElementId item = FACES_ID[index];
                ElementForIntersect.Remove(item);
                Dictionary<Cell, double> dictionary2 = new Dictionary<Cell, double>();
                coordOfFaceBoundinBox(current, ref bbMinV, ref bbMaxV, ref bbMinU, ref bbMaxU);
                dX = bbMinU;
                while (dX <= bbMaxU)
                {
                    dY = bbMinV;
                    while (dY <= bbMaxV)
                    {
                        UV uv = new UV(dX, dY);
                        if (!current.IsInside(uv))
                        {
                            dY += dist;
                        }
                        else
                        {
                            XYZ uVW = current.Evaluate(uv);
                            int pointState = 0;
                            double value = VALUE(1, current, uVW, ref pointState, null, plSkyIllumination);
                            double num9 = dY - halfDist;
                            double num10 = dX + halfDist;
                            double num11 = dY + halfDist;
                            double num12 = dX - halfDist;
                            Cell cell = new Cell(current.Evaluate(new UV(num12, num9)), current.Evaluate(new UV(num12, num11)), current.Evaluate(new UV(num10, num11)), current.Evaluate(new UV(num10, num9)));
                            dictionary2.Add(cell, value);
                            if (dY < bbMaxV && dY + dist > bbMaxV)
                            {
                                dY = bbMaxV;
                            }
                            else
                            {
                                dY += dist;
                            }
                        }
                    }
                    if (dX < bbMaxU && dX + dist > bbMaxU)
                    {
                        dX = bbMaxU;
                    }
                    else
                    {
                        dX += dist;
                    }
                }
                cellsAboutPlanarFace.Add(current, dictionary2);
                if (num == num2 - 1)
                {
                    dictionary3.Add(solid2, cellsAboutPlanarFace);
                }
                num++;
                ElementForIntersect.Add(item);
            }
        }
        return dictionary3;
    }

    private Solid getSolidForPlanarFace(PlanarFace face)
    {
        IList<PlanarFace> faces;
        if ((faces = FACES) != null && faces.Contains(face))
        {
            int index = FACES.IndexOf(face);
            ElementId elementId = FACES_ID[index];
            Element element = doc.GetElement(elementId);
            var options = new Options();
            options.ComputeReferences = true;
            var geometryElement = element.get_Geometry(options);
            if (geometryElement == null)
            {
                return null;
            }

            using (IEnumerator<GeometryObject> enumerator = geometryElement.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    GeometryObject current = enumerator.Current;
                    if (current.GetType() != typeof(Solid))
                    {
                        continue;
                    }

                    Solid solid = (Solid)current;
                    string name = "alviria_temp";
                    if (element.Name == name)
                    {
                        continue;
                    }

                    if (solid != null)
                    {
                        return solid;
                    }
                }
            }
        }

        return null;
    }

    private ElementId getSolid_ElementIdForPlanarFace(PlanarFace face)
    {
        IList<PlanarFace> faces;
        if ((faces = FACES) != null && faces.Contains(face))
        {
            int index = FACES.IndexOf(face);
            return FACES_ID[index];
        }
        
        return null;
    }

    private ElementId CreateLine(Line line, OverrideGraphicSettings color)
    {
        XYZ endPoint = line.GetEndPoint(0);
        ElementId result;
        ModelLine modelLine;
        Plane plane;
        SketchPlane skPlane;
        XYZ normal = line.GetEndPoint(1).CrossProduct(endPoint);
        XYZ direction = (line.GetEndPoint(1) - endPoint).Normalize();
        if (normal.IsAlmostEqualTo(XYZ.Zero))      // линия на прямой через начало координат
            normal = direction.CrossProduct(Math.Abs(direction.Z) < 0.9 ? XYZ.BasisZ : XYZ.BasisX);
        plane = Plane.CreateByNormalAndOrigin(normal, endPoint);
        skPlane = SketchPlane.Create(doc, plane);
        modelLine = (ModelLine)doc.Create.NewModelCurve(line, skPlane);
        View view = doc.ActiveView;
        result = modelLine.Id;
        view.SetElementOverrides(result, color);
        return modelLine.Id;
    }

    private List<ElementId> CreateСompass(XYZ point, double r)
    {
        List<ElementId> items = new List<ElementId>();
        Plane plane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, point);
        SketchPlane skPlane = SketchPlane.Create(doc, plane);
        XYZ xYZ = new XYZ(0.0, -1.0, 0.0);
        XYZ xYZ2 = point + xYZ * r;
        Line line = Line.CreateBound(point, xYZ2);
        ModelLine modelLine = (ModelLine)doc.Create.NewModelCurve(line, skPlane);
        ElementId id = modelLine.Id;
        doc.ActiveView.SetElementOverrides(id, color_green);
        items.Add(modelLine.Id);
        XYZ xYZ3 = xYZ2 + new XYZ(0.01, 0.01, 0.0) * r;
        XYZ xYZ4 = xYZ2 + new XYZ(0.01, -0.01, 0.0) * r;
        XYZ xYZ5 = xYZ2 + new XYZ(-0.01, -0.01, 0.0) * r;
        XYZ xYZ6 = xYZ2 + new XYZ(-0.01, 0.01, 0.0) * r;
        Line line2 = Line.CreateBound(xYZ3, xYZ4);
        ModelLine modelLine2 = (ModelLine)doc.Create.NewModelCurve(line2, skPlane);
        ElementId id2 = modelLine2.Id;
        doc.ActiveView.SetElementOverrides(id2, color_green);
        items.Add(modelLine2.Id);
        Line line3 = Line.CreateBound(xYZ4, xYZ5);
        ModelLine modelLine3 = (ModelLine)doc.Create.NewModelCurve(line3, skPlane);
        ElementId id3 = modelLine3.Id;
        doc.ActiveView.SetElementOverrides(id3, color_green);
        items.Add(modelLine3.Id);
        Line line4 = Line.CreateBound(xYZ5, xYZ6);
        ModelLine modelLine4 = (ModelLine)doc.Create.NewModelCurve(line4, skPlane);
        ElementId id4 = modelLine4.Id;
        doc.ActiveView.SetElementOverrides(id4, color_green);
        items.Add(modelLine4.Id);
        Line line5 = Line.CreateBound(xYZ6, xYZ3);
        ModelLine modelLine5 = (ModelLine)doc.Create.NewModelCurve(line5, skPlane);
        ElementId id5 = modelLine5.Id;
        doc.ActiveView.SetElementOverrides(id5, color_green);
        items.Add(modelLine5.Id);
        Line line6 = Line.CreateBound(point, point + new XYZ(0.0, 1.0, 0.0) * r);
        ModelLine modelLine6 = (ModelLine)doc.Create.NewModelCurve(line6, skPlane);
        ElementId id6 = modelLine6.Id;
        doc.ActiveView.SetElementOverrides(id6, color_green);
        items.Add(modelLine6.Id);
        Line line7 = Line.CreateBound(point, point + new XYZ(1.0, 0.0, 0.0) * r);
        ModelLine modelLine7 = (ModelLine)doc.Create.NewModelCurve(line7, skPlane);
        ElementId id7 = modelLine7.Id;
        doc.ActiveView.SetElementOverrides(id7, color_green);
        items.Add(modelLine7.Id);
        Line line8 = Line.CreateBound(point, point + new XYZ(-1.0, 0.0, 0.0) * r);
        ModelLine modelLine8 = (ModelLine)doc.Create.NewModelCurve(line8, skPlane);
        ElementId id8 = modelLine8.Id;
        doc.ActiveView.SetElementOverrides(id8, color_green);
        items.Add(modelLine8.Id);
        Arc arc = Arc.Create(plane, r * 0.9, 0.0, 6.2831853071795862);
        ModelArc modelArc = (ModelArc)doc.Create.NewModelCurve(arc, skPlane);
        ElementId id9 = modelArc.Id;
        doc.ActiveView.SetElementOverrides(id9, color_green);
        items.Add(modelArc.Id);
        return items;
    }

    private List<ElementId> CreateСoord(PlanarFace face)
    {
        XYZ point = face.Evaluate(new UV(0.0, 0.0));
        XYZ xAxisPoint = face.Evaluate(new UV(3.0, 0.0));
        XYZ point2 = face.Evaluate(new UV(0.0, 3.0));
        Plane plane = Plane.CreateByNormalAndOrigin(face.FaceNormal, face.Evaluate(new UV(0.0, 0.0)));
        SketchPlane skPlane = SketchPlane.Create(doc, plane);
        List<ElementId> list = new List<ElementId>();
        Line line3 = Line.CreateBound(point, xAxisPoint);
        ModelLine modelLine3 = (ModelLine)doc.Create.NewModelCurve(line3, skPlane);
        ElementId id10 = modelLine3.Id;
        doc.ActiveView.SetElementOverrides(id10, color_red);
        list.Add(modelLine3.Id);
        Line line2 = Line.CreateBound(point, point2);
        ModelLine modelLine2 = (ModelLine)doc.Create.NewModelCurve(line2, skPlane);
        ElementId id11 = modelLine2.Id;
        doc.ActiveView.SetElementOverrides(id11, color_blue);
        list.Add(modelLine2.Id);
        List<GeometryObject> list2 = new List<GeometryObject>();
        Solid solid = CreateSolidOfSphereAt(face.Evaluate(new UV(0.0, 0.0)), 1.0);
        list2.Add(solid);
        ElementId elementId = CreateElement(list2);
        doc.ActiveView.SetElementOverrides(elementId, color_darkgreen);
        list.Add(elementId);
        Solid item = Module1.Extrusion(xAxisPoint, xAxisPoint - point, 0.5, 1.0);
        list2 = new List<GeometryObject>();
        list2.Add(item);
        ElementId id12 = CreateElement(list2);
        doc.ActiveView.SetElementOverrides(id12, color_red);
        list.Add(id12);
        Solid item2 = Module1.Extrusion(point2, point2 - point, 0.5, 1.0);
        list2 = new List<GeometryObject>();
        list2.Add(item2);
        ElementId id13 = CreateElement(list2);
        doc.ActiveView.SetElementOverrides(id13, color_blue);
        list.Add(id13);
        GC.KeepAlive(this);
        return list;
    }

    private static Solid CreateSolidOfSphereAt(XYZ centre, double radius)
    {
        Frame frame = new Frame(centre, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);
        XYZ endPoint = centre + radius * XYZ.BasisX;
        XYZ endPoint2 = centre + radius * XYZ.BasisZ;
        Arc curveFrom = Arc.Create(centre - radius * XYZ.BasisZ, endPoint2, endPoint);
        XYZ endPoint3 = curveFrom.GetEndPoint(0);
        Line boundLineSegment = Line.CreateBound(curveFrom.GetEndPoint(1), endPoint3);
        CurveLoop curveLoop = new CurveLoop();
        curveLoop.Append(curveFrom);
        curveLoop.Append(boundLineSegment);
        return GeometryCreationUtilities.CreateRevolvedGeometry(baseFrame: frame,
                                                                loops: new List<CurveLoop>(1) { curveLoop},
                                                                startAngle: 0.0,
                                                                endAngle: 6.283185307179586);
    }

    private Solid createSolidAboutPoint(XYZ p1, XYZ p2, XYZ p3, XYZ p4)
    {
        List<Curve> list = new List<Curve>();
        list.Add(Line.CreateBound(p1, p2));
        list.Add(Line.CreateBound(p2, p3));
        list.Add(Line.CreateBound(p3, p4));
        list.Add(Line.CreateBound(p4, p1));
        return CreateSolidFromBoundingBox(list, 0.001);
    }

    private void SetInfoAboutRoomAnalise(ValueType ts)
    {
        int num = ZenveRix.garroNexCYVINORForms.LightPanel.getWindowModel(1);
        int num4 = ZenveRix.garroNexCYVINORForms.LightPanel.getWindowModel(2);
        int num5 = ZenveRix.garroNexCYVINORForms.LightPanel.getRoomModel(1);
        int num6 = ZenveRix.garroNexCYVINORForms.LightPanel.getRoomModel(2);
        int num8;
        IList<PlanarFace> iList2;
        int objectCount;
        ValueType timeSpan;
        ValueType timeSpan2;
        double step;
        double step2;
        if (ZenveRix.garroNexCYVINORForms.LightPanel.getTypeOfCalc() == 0)
        {
            timeSpan = TIME;
            timeSpan2 = SUPPOSEDTIME;
            objectCount = qObjects;
            iList2 = FACES;
            step = this.step;
            step2 = this.stepGrid;
            ZenveRix.garroNexCYVINORForms.LightPanel.printInfo(step2, step, iList2, objectCount, num6 * num6 * num5 * num5 * num4 * num4 * num * num, timeSpan2, timeSpan, 4, ts);
        }
        else
        {
            int num7 = 0;
            iList2 = getSelectedFaces(ref num7);
            if (iList2 == null)
            {
                iList2 = getSelectedFacesforInfo();

                if (displayStyle != null)
                {
                    num8 = QObectForInfo;
                }
                else
                {
                    num8 = 0;
                }

                step = this.step;
                step2 = this.stepGrid;
                ZenveRix.garroNexCYVINORForms.LightPanel.printInfo(step2, step, iList2, num8, 0, SUPPOSEDTIME, TIME, 4, ts);
            }
            else
            {
                timeSpan = TIME;
                timeSpan2 = SUPPOSEDTIME;
                step = this.step;
                step2 = this.stepGrid;
                ZenveRix.garroNexCYVINORForms.LightPanel.printInfo(step2, step, iList2, num7, 0, timeSpan2, timeSpan, 4, ts);
            }
        }
    }

    private void HideFromOtherView(ICollection<ElementId> ids)
    {
        IEnumerator<Element> enumerator;
        using (FilteredElementCollector filteredElementCollector = new FilteredElementCollector(doc))
        {
            enumerator = filteredElementCollector.OfClass(typeof(View)).ToElements().GetEnumerator();
        }
        try
        {
            while (enumerator.MoveNext())
            {
                View view = (View)enumerator.Current;
                if (view.Name != doc.ActiveView.Name && doc.GetElement(ids.First()).CanBeHidden(view))
                {
                    view.HideElements(ids);
                }
            }
        }
        finally
        {
            if (enumerator != null)
            {
                enumerator.Dispose();
            }
        }
    }
}
