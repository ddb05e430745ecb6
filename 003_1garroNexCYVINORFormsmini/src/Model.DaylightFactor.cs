/*
 * Sky brightness is summed over a mesh of hemisphere points, and each planar face is sampled on a
 * UV grid whose values are passed to drawing code. BrightnessOfSky produces the whole-sky sum.
 * CalculateDaylightFactor scales one sky direction's brightness by brOfSky, or, when that
 * direction is blocked, adds light reflected off the blocking element. calcIntersects fills the
 * shared intersects list of hemisphere offsets, which CreateRays then casts from a point, storing
 * ray counts and the centre for the getters. The constructor sets defaults and reads the site
 * location, and SelectOnlyFace picks a face, possibly in a linked document, and leaves a
 * transaction running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using RE = Autodesk.Revit.DB;
using ZenveRix;
using static ZenveRix.garroNexCYVINORForms;

public partial class Model : IDisposable
    {
        /// <summary>
        /// Sums brightness times patch area over the points from createCoordOfSemosphere, indexed
        /// as rings of N points with the last element used as an apex. Before index cut, each step
        /// forms a quad from two neighbours in a ring and the matching pair N further on. From cut
        /// onward, triangles fan to the last point. Example: step 10 gives N = 36, Nr = 9, cut =
        /// 288, so quads start at indices 0 to 287 and triangles run from 288 to the next-to-last
        /// index.
        /// </summary>
        private double BrightnessOfSky(XYZ point, double step, double r, double vert, double hor, SkyBrightnessParams type)
        {
            // The mesh is placed around point's position dropped to z = 0, whatever point's height
            // is.
            XYZ origin = new XYZ(point.X, point.Y, 0);
            List<XYZ> listXYZ;

            int i;
            int s, ind;
            double result = 0;

            List<Curve> listCurves;
            List<Curve> listCurves3;
            double res_b;
            XYZ P4, P3, P2, P1, P0, P_0, P_1;
            int cut;
            bool reachedCap = false;

            IntersectionResultArray arrayOfIntersectionResults = null;         
            int N, Nr;
            // Ceiling keeps a partial last step: step 7 gives N = 52 and Nr = 13.
            N = (int)(Math.Ceiling(360 / step));
            Nr = (int)(Math.Ceiling(90 / step));
            listXYZ = createCoordOfSemosphere(r, step);
            if (0 < listXYZ.Count)
            {
                cut = (Nr - 1) * N;
                i = 1;
                // With ind = -2N, ind + i + N equals i - N, the first point of the current ring,
                // used when i closes a ring.
                ind = N * (-2);
                while (i - 1 < listXYZ.Count)
                {
                    // Reaching cut ends the quad pass and enables the cap; if the list runs out
                    // first, reachedCap stays false and no triangles are added.
                    if (i - 1 >= cut)
                    {
                        reachedCap = true;
                        break;
                    }

                    // When i is a multiple of N, index i - 1 is the last point of its ring, so the
                    // quad wraps to that ring's first point. Example with N = 36 and i = 36: P1 =
                    // 35, P2 = 0, P3 = 36, P4 = 71.
                    if (i % N == 0)
                    {
                        P1 = listXYZ[i - 1];
                        P2 = listXYZ[ind + i + N];
                        P3 = listXYZ[i];
                        P4 = listXYZ[N - 1 + i];
                    }
                    else
                    {
                        // Regular quad: neighbours i - 1 and i in one ring, and positions i + N
                        // and i + N - 1 one ring up, kept in loop order. Example: i = 1 uses 0, 1,
                        // 37, 36.
                        P1 = listXYZ[i - 1];
                        P2 = listXYZ[i];
                        P3 = listXYZ[i + N];
                        P4 = listXYZ[N - 1 + i];
                    }
                    // The diagonals P1–P3 and P2–P4 are intersected to give an interior point, and
                    // that point's brightness stands for the whole quad.
                    Line l2 = Line.CreateBound(origin + P1, origin + P3);
                    Line l4 = Line.CreateBound(origin + P2, origin + P4);
                    arrayOfIntersectionResults = new IntersectionResultArray();
                    l2.Intersect(l4, out arrayOfIntersectionResults);
                    XYZ P00_ = getIntersectionResult(arrayOfIntersectionResults, 0);
                    listCurves3 = new List<Curve>();

                    listCurves3.Add(Line.CreateBound(origin + P1, origin + P2));

                    listCurves3.Add(Line.CreateBound(origin + P2, origin + P3));

                    listCurves3.Add(Line.CreateBound(origin + P3, origin + P4));

                    listCurves3.Add(Line.CreateBound(origin + P4, origin + P1));

                    // Brightness is halved here, and the cap halves its product too, so both patch
                    // kinds are weighted by half the surface area of the thin solid built from
                    // their outline.
                    res_b = Module1.ComputeSkyBrightness(P00_, point, vert, hor, type) / 2;
                    Solid solid = CreateSolidFromBoundingBox(listCurves3, 0.001);                
                    result += solid.SurfaceArea * res_b;
                    i += 1;
                }

                if (reachedCap)
                {
                    // Each triangle joins two neighbouring points to the last point; at s = Count
                    // - 2 the second point wraps back to listXYZ[cut] to close the ring.
                    s = cut;
                    while (s < listXYZ.Count - 1)
                    {
                        if (s == listXYZ.Count - 2)
                        {
                            P_1 = listXYZ[s];
                            P_0 = listXYZ[cut];
                            P0 = listXYZ[listXYZ.Count - 1];
                        }
                        else
                        {
                            P_1 = listXYZ[s];
                            P_0 = listXYZ[s + 1];
                            P0 = listXYZ[listXYZ.Count - 1];
                        }
                        XYZ shiftedP_1 = origin + P_1;
                        XYZ shiftedP_0 = origin + P_0;
                        XYZ shiftedP0 = origin + P0;
                        // Pb is the centroid of the three shifted vertices, used as the triangle's
                        // sample point.
                        double P_1X = shiftedP_0.X + shiftedP_1.X;
                        double pbX = (shiftedP0.X + P_1X) / 3;
                        double P_1Y = shiftedP_0.Y + shiftedP_1.Y;
                        double pbY = (shiftedP0.Y + P_1Y) / 3;
                        double P_1Z = shiftedP_0.Z + shiftedP_1.Z;
                        double pbZ = (shiftedP0.Z + P_1Z) / 3;
                        XYZ Pb = new XYZ(pbX, pbY, pbZ);

                        listCurves = new List<Curve>();

                        listCurves.Add(Line.CreateBound(origin + P_1, origin + P_0));

                        listCurves.Add(Line.CreateBound(origin + P_0, origin + P0));

                        listCurves.Add(Line.CreateBound(origin + P0, origin + P_1));

                        res_b = Module1.ComputeSkyBrightness(Pb, point, vert, hor, type);

                        Solid solid = CreateSolidFromBoundingBox(listCurves, 0.001);
                        result += solid.SurfaceArea * res_b / 2;
                        s += 1;
                    }
                }
            }
            GC.KeepAlive(this);
            return result;

        }

        /// <summary>
        /// Returns where the ray from CalcPoint toward win_center leaves a sphere solid of radius r
        /// centred at CalcPoint's X and Y on z = 0. The probe line is 2r long so that it reaches
        /// past the sphere. The inside part must be a single segment with one end at CalcPoint, and
        /// its other end is returned. Any other outcome, such as no segment, several segments or
        /// neither end at CalcPoint, gives null.
        /// </summary>
        private XYZ calcCoordOfProjCenter(XYZ CalcPoint, XYZ win_center, double r)
        {
            XYZ P;
            Curve planLine;
            SolidCurveIntersection curveIntersection;
            SolidCurveIntersectionOptions scio1;
            Curve curve1;
            XYZ P1, P2;
            XYZ orient = win_center + -1 * CalcPoint;
            Solid solid = CreateSolidOfSphereAt(new XYZ(CalcPoint.X, CalcPoint.Y, 0), r);

            scio1 = new SolidCurveIntersectionOptions();
            scio1.ResultType = SolidCurveIntersectionMode.CurveSegmentsInside;

            P2 = CalcPoint + orient.Normalize() * 2 * r;

            curve1 = Line.CreateBound(CalcPoint, P2);
            curveIntersection = solid.IntersectWithCurve(curve1, scio1);

            if (curveIntersection.SegmentCount == 1)
            {
                planLine = curveIntersection.GetCurveSegment(0);
                P1 = planLine.GetEndPoint(0);
                P = planLine.GetEndPoint(1);
                if (CalcPoint.IsAlmostEqualTo(P1))
                {
                    return P;
                }
                else if (CalcPoint.IsAlmostEqualTo(P))
                {
                    return P1;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns one sky direction's contribution at point0 toward pFind. A clear line gives the
        /// brightness at pFind times half the area of the solid built from edgesSky, divided by
        /// brOfSky. A blocked line gives reflected light from the blocking element instead. That
        /// light has a diffuse part from its stored cell values in dictOfNKEO and a directional
        /// part if the mirrored ray reaches the sky sphere unblocked. ts below 1 gives 0.
        /// </summary>
        private double CalculateDaylightFactor(XYZ point0, PlanarFace face, XYZ pFind, List<Curve> edgesSky, IList<PlanarFace> selectedFaces, int ts, double brOfSky, double vert, double hor, Dictionary<Solid, Dictionary<PlanarFace, Dictionary<Cell, double>>> dictOfNKEO)
        {
            Solid solidOfElement = null;
            double result = 0;
            PlanarFace tFace = null;

            Curve l1;

            if (ts < 1)
            {
                return 0;
            }

            // The ray starts 0.001 off the face along its normal. If it runs inside the face's own
            // solid, pFind lies behind the face and contributes nothing.
            Curve ray00 = Line.CreateBound(point0 + face.FaceNormal * 0.001, pFind);
            Solid solidForPlanarFace = getSolidForPlanarFace(face);
            var scio3 = new SolidCurveIntersectionOptions();
            scio3.ResultType = SolidCurveIntersectionMode.CurveSegmentsInside;

            SolidCurveIntersection sci3 = solidForPlanarFace.IntersectWithCurve(ray00, scio3);
            if (sci3.SegmentCount > 0)
            {
                return 0;
            }

            result = 0.0;
            solidOfElement = null;
            tFace = null;
            // The unshifted line is the one tested for obstruction; isXSelectedFace fills
            // solidOfElement and tFace with what blocks it.
            l1 = Line.CreateBound(point0, pFind);

            bool isXResult1;

            isXResult1 = isXSelectedFace(l1, point0, ref solidOfElement, ref tFace, FACES);            
            // R_model is in metres; the sphere of that radius is centred below point0 at z = 0,
            // matching the mesh placement in BrightnessOfSky.
            double solarisRadius = UnitUtils.ConvertToInternalUnits(R_model, DisplayUnitType.DUT_METERS);            
            Solid sphereSolid = CreateSolidOfSphereAt(new XYZ(point0.X, point0.Y, 0), solarisRadius);
            if (isXResult1)
            {                               
                var scio2 = new SolidCurveIntersectionOptions();
                scio2.ResultType = SolidCurveIntersectionMode.CurveSegmentsOutside;
                // Of the segments of l1 outside the blocking solid, the one touching point0 ends
                // where the line first enters the solid, and that end becomes qPoint. If none
                // touches point0, qPoint stays null and nothing is added.
                SolidCurveIntersection sci2 = solidOfElement.IntersectWithCurve(l1, scio2);
                XYZ qPoint = null;
                for (int i = 0; i < sci2.SegmentCount; i++)
                {
                    Curve curve = sci2.GetCurveSegment(i);
                    if (curve.GetEndPoint(0).IsAlmostEqualTo(point0))
                    {
                        qPoint = curve.GetEndPoint(1);
                        break;
                    }

                    if (curve.GetEndPoint(1).IsAlmostEqualTo(point0))
                    {
                        qPoint = curve.GetEndPoint(0);
                        break;
                    }
                }                    

                if (qPoint != null)
                {                    
                    // Reflection needs the solid to map to an element id. The two reflection
                    // factors are read as doubles from parameters looked up by name, and each is
                    // used only when above zero.
                    if (SolidsElementIdDictionary.ContainsKey(solidOfElement))
                    {
                        ElementId id = SolidsElementIdDictionary[solidOfElement];
                        Element element1 = doc.GetElement(id);
                        double valDiffusReflValue = element1.LookupParameter("СитисСолярис.Диффузное отражение").AsDouble();
                        double valDirectReflValue = element1.LookupParameter("СитисСолярис.Направленное отражение").AsDouble();                        
                        if (valDiffusReflValue > 0)
                        {
                            double valCYVINOR = 0;
                            // Once solidOfElement is present, its entry must also hold tFace. The
                            // first cell whose outline contains qPoint, tested in tFace's plane
                            // through the cell's p0, supplies the value; no match leaves 0.
                            if (dictOfNKEO.ContainsKey(solidOfElement))
                            {
                                Dictionary<Cell, double> dictOfNKEOFace = dictOfNKEO[solidOfElement][tFace];
                                foreach (Cell cell in dictOfNKEOFace.Keys)
                                {
                                    XYZ pointOfCell = cell.p0;
                                    Plane plane1 = Plane.CreateByNormalAndOrigin(tFace.FaceNormal, pointOfCell);
                                    bool isPointInCell = pointInPolygon(qPoint, cell.p0, cell.p1, cell.p2, cell.p3, plane1);
                                    if (isPointInCell)
                                    {
                                        valCYVINOR = dictOfNKEOFace[cell];
                                        break;
                                    }
                                }
                            }

                            // The diffuse part sets result, and the directional part below is
                            // added to it.
                            result = valCYVINOR * valDiffusReflValue + 0.0;
                        }
                        
                        if (valDirectReflValue > 0)
                        {
                            // Mirror construction: the point 10 units toward point0 is projected
                            // onto the plane at qPoint, giving in-plane offset qPoint1 and
                            // distance d4. Reflecting qPoint1 through qPoint gives p1, and adding
                            // d4 along the normal keeps the normal part while reversing the
                            // in-plane part. Example with normal (0,0,1) and view (0.6,0,0.8):
                            // (6,0,8) projects to (6,0,0) with d4 = 8, so dir1 is (-0.6,0,0.8)
                            // normalised.
                            Plane plane = Plane.CreateByNormalAndOrigin(tFace.FaceNormal, qPoint);
                            XYZ orientOfView = (point0 + -1 * qPoint).Normalize();
                            UV uV = new UV();
                            double d4 = 0;
                            plane.Project(qPoint + orientOfView * 10, out uV, out d4);
                            double dV = uV.V;
                            XYZ d22 = plane.YVec * dV;
                            double dU = uV.U;
                            XYZ d21 = plane.XVec;
                            XYZ qPoint1 = qPoint + d21 * dU + d22;
                            double d1 = Line.CreateBound(orientOfView, qPoint1).Length;
                            XYZ orientOfq1 = (qPoint + -1 * qPoint1).Normalize();
                            double lenPoint = Line.CreateBound(qPoint, qPoint1).Length;
                            XYZ p1 = qPoint + orientOfq1 * lenPoint;
                            double zCoord = d4;
                            XYZ f2 = tFace.FaceNormal;
                            XYZ dir1 = (p1 + f2 * zCoord - qPoint).Normalize();

                            Solid solidOfElement2 = null;
                            PlanarFace tFace1 = null;
                            double solarisRadius2 = UnitUtils.ConvertToInternalUnits(R_model, DisplayUnitType.DUT_METERS);
                            // The reflected ray is 2 R long so it passes beyond the sky sphere,
                            // and it counts only if isXSelectedFace finds nothing in its way.
                            Curve line21 = Line.CreateBound(qPoint, qPoint + dir1 * solarisRadius2 * 2);

                            bool isXResult2 = isXSelectedFace(line21, qPoint, ref solidOfElement2, ref tFace1, FACES);
                            if (!isXResult2)
                            {
                                XYZ pointR = null;
                                SolidCurveIntersectionOptions scio4 = new SolidCurveIntersectionOptions();
                                scio4.ResultType = SolidCurveIntersectionMode.CurveSegmentsInside;

                                // pointR is the far end of the single inside segment starting at
                                // qPoint, where the reflected ray meets the sphere; sky brightness
                                // is sampled there.
                                SolidCurveIntersection curveIntersection2 = sphereSolid.IntersectWithCurve(line21, scio4);
                                if (curveIntersection2.SegmentCount == 1)
                                {
                                    Curve curve1 = curveIntersection2.GetCurveSegment(0);
                                    XYZ p4 = curve1.GetEndPoint(0);
                                    XYZ p3 = curve1.GetEndPoint(1);

                                    if (qPoint.IsAlmostEqualTo(p4))
                                    {
                                        pointR = p3;
                                    }
                                    else if (qPoint.IsAlmostEqualTo(p3))
                                    {
                                        pointR = p4;
                                    }
                                }
                                
                                double d8 = CreateSolidFromBoundingBox(edgesSky, 0.001).SurfaceArea / 2;

                                System.Collections.Generic.Dictionary<int, SkyBrightnessParams> dictionaryOfSKyBrightnessParams = SkyBrightnessParamsDictionary;
                                // This branch takes the sky type from the panel setting, while the
                                // clear branch below uses ts as the key.
                                int typeOfSKyMKO = ZenveRix.garroNexCYVINORForms.LightPanel.getTypeOfSKyMKO();
                                SkyBrightnessParams paramsOfSKyMKO = dictionaryOfSKyBrightnessParams[typeOfSKyMKO];
                                double d9 = Module1.ComputeSkyBrightness(pointR, point0, vert, hor, paramsOfSKyMKO);
                                // Same normalisation as the clear branch, then scaled by the
                                // directional factor.
                                double d7 = (d9 * d8) / brOfSky;
                                double d6 = 0 + d7 * valDirectReflValue;
                                result = d6 + result;
                            }
                        }
                    }
                }
            }
            else
            {
                // Example: brightness 2, half-area 0.5 and brOfSky 100 give 2 × 0.5 / 100 = 0.01.
                double d2 = CreateSolidFromBoundingBox(edgesSky, 0.001).SurfaceArea / 2;
                SkyBrightnessParams paramsOfSKyMKO = SkyBrightnessParamsDictionary[ts];
                double d3 = Module1.ComputeSkyBrightness(pFind, point0, vert, hor, paramsOfSKyMKO);

                double d6 = 0 + ((d3 * d2) / brOfSky);
                result = 0 + d6;
            }

            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Samples the face on a UV grid spaced stepGrid metres apart and evaluates each inside
        /// point with VALUE, adding VALUE's t output to QR. It then passes the map of samples to
        /// DrawInsol with index i. Returns the number of samples, or 0 when FACES is null. The face
        /// must be in FACES, since its index selects the element id from FACES_ID.
        /// </summary>
        private int DrawInsolFaceGrid(PlanarFace face, int i, ref int QR, int TypeOfValue, Dictionary<Solid, Dictionary<PlanarFace, Dictionary<Cell, double>>> dictOfNKEO)
        {                      
            if (FACES == null)
            {
                return 0;
            }            
            double v, n;
            double step_, f, b, min_V, max_V, min_U, max_U;
            UV uv;
            int t;
            BoundingBoxUV bounding = face.GetBoundingBox();
            XYZ x = face.XVector;
            XYZ y = face.YVector;
            Module1.ComputeRotationAngles(x, y);
            XYZ v_, RG, p1;
            PARAM_OF_PANEL currentParams;
            Dictionary<UV, double> uvOfCenterOfCells;
            double val1;
            ElementId id;
            // step_ and f hold the same converted grid step, and b is half of it, used to inset
            // grid edges.
            step_ = UnitUtils.ConvertToInternalUnits(stepGrid, DisplayUnitType.DUT_METERS);
            uvOfCenterOfCells = new Dictionary<UV, double>();
            t = 0;
            f = UnitUtils.ConvertToInternalUnits(stepGrid, DisplayUnitType.DUT_METERS);
            b = f * 0.5;
            // v_ and RG are the 3D points at the UV box corners, and their heights decide which
            // edges are inset.
            v_ = face.Evaluate(bounding.Min);
            RG = face.Evaluate(bounding.Max);            
            min_V = bounding.Min.V;
            max_V = bounding.Max.V;
            min_U = bounding.Min.U;
            max_U = bounding.Max.U;
            int index = FACES.IndexOf(face);
            id = FACES_ID[index];
            // The face's own element is taken out of ElementForIntersect while its samples are
            // evaluated and added back after the loop.
            ElementForIntersect.Remove(id);
            // Inset applies only when at least one corner is above about 1e-10. A corner at ground
            // level then has its U and V limits pulled in by half a step, so with both corners at
            // ground level the full box is sampled. Example: stepGrid 3 gives b equal to 1.5 m in
            // internal units.
            if (!(v_.Z < Math.Pow(10, -10)) || !(RG.Z < Math.Pow(10, -10)))
            {

                if (v_.Z < Math.Pow(10, -10))
                {
                    min_V += b;
                    min_U += b;

                }

                if (RG.Z < Math.Pow(10, -10))
                {
                    max_V -= b;
                    max_U -= b;
                }                                                    
            }
            
            double valueOfSkyExt = 0;

            // For TypeOfValue 1 with a positive sky type, the whole-sky sum is computed once per
            // face from the origin and passed to every VALUE call; otherwise VALUE gets 0.
            if (TypeOfValue == 1)
            {
                currentParams = currentParamsOfCalc;
                int typeOfMKO = currentParams.typeOfMKO;
                if (typeOfMKO > 0)
                {
                    double d24 = currentParams.hor;
                    double d23 = currentParams.vert;
                    SkyBrightnessParams spettr = SkyBrightnessParamsDictionary[typeOfMKO];
                    double d30 = UnitUtils.ConvertToInternalUnits(R_model, DisplayUnitType.DUT_METERS);
                    double stepOfGrid = ZenveRix.garroNexCYVINORForms.LightPanel.getStep();
                    XYZ r2 = new XYZ(0, 0, 0);
                    valueOfSkyExt = BrightnessOfSky(r2, stepOfGrid, d30, d23, d24, spettr);
                }
            }

            // Both loops clamp the last step to the upper limit so the far edge is sampled.
            // Example: min 0, max 10, step 3 visits 0, 3, 6, 9, 10, and from 10 the next step goes
            // to 13 and ends the loop.
            for (v = min_U; v <= max_U; v = ((!(v < max_U) || !(v + step_ > max_U)) ? (v + step_) : max_U))
            {
                n = min_V;
                while (n <= max_V)
                {
                    uv =  new UV(v, n); 
                    // Points outside the face advance by a plain step without the clamp and get no
                    // value.
                    if (!face.IsInside(uv))
                    {
                        n += step_;
                        continue;
                    }

                    p1 = face.Evaluate(uv);                    
                    val1 = VALUE(TypeOfValue, face, p1, ref t, dictOfNKEO, valueOfSkyExt);
                    QR += t;
                    uvOfCenterOfCells.Add(uv, val1);
                    n = ((!(n < max_V) || !(n + step_ > max_V)) ? (n + step_) : max_V);
                }
            }

            ElementForIntersect.Add(id);
            int count = uvOfCenterOfCells.Count;
            DrawInsol(face, uvOfCenterOfCells, i);
            
            GC.KeepAlive(this);
            return count;
        }

        /// <summary>
        /// Casts one ray from point along each offset in intersects, which calcIntersects must fill
        /// first. Every ray is counted into *all, and each ray that isX reports as not blocked is
        /// counted into *sh. Statistics are then printed through LightPanel, and the centre and
        /// both counts are stored for getCENTER and getInfoRays. ids is returned as passed.
        /// </summary>
        private unsafe List<ElementId> CreateRays(XYZ point, double r, List<ElementId> ids, int* sh, int* all, ValueType ts)
        {
            Solid solid = null;
            int sumSelected = intersects.Count;
            foreach (var point1 in intersects)
            {
                XYZ ph = point + point1;
                Line l4 = Line.CreateBound(point, ph);

                // The tested segment starts 5 units along the direction, leaving out the part next
                // to point, and ends at point plus the offset.
                XYZ P1 = point + l4.Direction * 5;
                Line line1 = Line.CreateBound(P1, ph);
                *all += 1;
                XYZ d1 = line1.Direction;
                double x = d1.X;
                double y = d1.Y;
                double z = d1.Z;
                // n1 is perpendicular to d1, since their dot product is zero, so the plane through
                // point contains the ray; a sketch plane on it is created in doc for each ray.
                XYZ n1 = new XYZ(z - y, x - z, y - x);
                Plane plan3 = Plane.CreateByNormalAndOrigin(n1, point);
                SketchPlane sp_temp = SketchPlane.Create(doc, plan3);
                solid = null;
                if (!isX(line1, point, ref solid))
                {
                    *sh += 1;
                }
            }
            // Calculation type 0 reports FACES with qObjects and the ray count. Other types report
            // the current selection, or else the faces kept for info, counting objects only when
            // displayStyle is set, both with a ray count of 0.
            if (LightPanel.getTypeOfCalc() == 0)
            {
                ValueType timeForPrint;
                ValueType suppTimeForPrint;
                timeForPrint = TIME;
                suppTimeForPrint = SUPPOSEDTIME;
                int objectsCount = this.qObjects;
                IList<PlanarFace> selFaces = FACES;
                double stepDgrm = this.step;
                double stepGridDgrm = this.stepGrid;
                int typeofAuto = 4;
                ZenveRix.garroNexCYVINORForms.LightPanel.printInfo(stepGridDgrm, stepDgrm, selFaces, objectsCount, sumSelected, suppTimeForPrint, timeForPrint, typeofAuto, ts);
            }
            else
            {
                int countObj = 0;
                IList<PlanarFace> faces = getSelectedFaces(ref countObj);

                if (faces != null)
                {
                    ValueType timeForPrint;
                    ValueType suppTimeForPrint;
                    int objectsCount = countObj;
                    IList<PlanarFace> selFaces = faces;
                    double stepDgrm = this.step;
                    double stepGridDgrm = this.stepGrid;
                    int typeofAuto = 4;
                    timeForPrint = TIME;

                    suppTimeForPrint = SUPPOSEDTIME;

                    ZenveRix.garroNexCYVINORForms.LightPanel.printInfo(stepGridDgrm, stepDgrm, selFaces, objectsCount, 0, suppTimeForPrint, timeForPrint, typeofAuto, ts);
                }
                else
                {
                    faces = getSelectedFacesforInfo();
                    ValueType timeForPrint;
                    ValueType suppTimeForPrint;
                    IList<PlanarFace> selFaces = faces;                    
                    int countOfObj;
                    if (displayStyle != null)
                    {
                        countOfObj = QObectForInfo;

                    }
                    else
                    {
                        countOfObj = 0;

                    }              

                    timeForPrint = TIME;

                    suppTimeForPrint = SUPPOSEDTIME;
                    
                    double stepDgrm = this.step;
                    double stepGridDgrm = this.stepGrid;

                    int typeofAuto = 4;
                    ZenveRix.garroNexCYVINORForms.LightPanel.printInfo(stepGridDgrm, stepDgrm, selFaces, countOfObj, 0, suppTimeForPrint, timeForPrint, typeofAuto, ts);
                }
            }
            // CENTER gets a new XYZ with point's coordinates, and the counts are copied out of the
            // pointers.
            CENTER = new XYZ(point.X, point.Y, point.Z);
            SHADOW_RAYS = *sh;
            ALL_RAYS = *all;
            return ids;

        }

        /// <summary>
        /// Rebuilds intersects as offsets on a hemisphere of radius r. Rings sit at elevations 0,
        /// angle, 2·angle and so on below 90 degrees, each ring takes azimuths from 0 to under 360
        /// in steps of angle, and the zenith (0, 0, r) comes last. Example: angle 10 gives 9 rings
        /// of 36 plus the zenith, 325 offsets. Offsets do not depend on point. Each loop runs at
        /// least once, and angle must be positive for them to end.
        /// </summary>
        private void calcIntersects(double angle, XYZ point, double r)
        {
            this.intersects.Clear();
            double di, vert = 0;
            double ba, cos, vertRad;
            XYZ CreatedPoint, centerPoint;
            do
            {
                vertRad = (vert * Math.PI / 180);
                cos = (Math.Cos(vertRad)) * r;
                CreatedPoint = new XYZ(point.X, point.Y, Math.Sin(vertRad) * r);

                di = 0;
                do
                {
                    ba = (di * Math.PI / 180);
                    this.intersects.Add(new XYZ(Math.Cos(ba) * cos, Math.Sin(ba) * cos, CreatedPoint.Z));

                    di += angle;
                }
                while (di < 360);
                vert += angle;
            }
            while (vert < 90);
            
                
            centerPoint = new XYZ(0, 0, r); 
            this.intersects.Add(centerPoint);
        }

        /// <summary>
        /// Sets defaults (R_model 1000 and stepGrid 3, both converted from metres where used, and
        /// step 10), colours, palette and isoline settings, the intersects list and the
        /// sky-parameter table. It then reads the site location from the active view. doc is
        /// assigned before the first use of doc in the shown code.
        /// </summary>
        public Model(Document document)
        {
            this.R_model = 1000;
            stepGrid = 3; 
            operation = true;
            RayTrace2IsDone = false;
            diagrammDATA = null;
            FacesSetsDictionary = null;
            this.step = 10.0;
            QObectForInfo = 0;
            qObjects = 0;
            qFaces = 0;
            qPoints = 0;
            SquareOfSky = 0;
            savecalcinentity = false;
            // DGRM_DH holds 1.5 m in internal units.
            DGRM_DH = UnitUtils.ConvertToInternalUnits(1.5, DisplayUnitType.DUT_METERS);
            executionOfOperations = false;

            selectobjects = false;
            doc = document;            

            color_red = createColor(255, 0, 0, 0);
            color_green = createColor(0, 255, 0, 50);
            color_darkgreen = createColor(0, 100, 0, 0);
            color_blue = createColor(0, 0, 255, 0);
            color_pink = createColor(255, 0, 255, 0);
            color_black = createColor(0, 0, 0, 100);

            LoadPallete();

            LoadIsolineTunes();

            intersects = new System.Collections.Generic.List<XYZ>();
            fillFaces();
            statisticsDGRM = new System.Collections.Generic.List<TIMEstructNew>();

            CreateDictionaryOfSkyBrightnessParams();
            double d1 = RE.UnitUtils.ConvertToInternalUnits(R_model, DisplayUnitType.DUT_METERS);
            // SquareOfSky = 2πR², the area of a hemisphere of radius R_model in internal units.
            SquareOfSky = d1*2*Math.PI*d1;
            // The document needs an active view. Its sun settings hold latitude and longitude in
            // radians, and dividing by 0.017453293 (π/180) gives degrees for NumberOfAdmReg.
            SunAndShadowSettings ssas = doc.ActiveView.SunAndShadowSettings;
            double longitude = ssas.Longitude;
            double latitude = ssas.Latitude;
            double latitudeDeg = latitude / 0.017453293;
            double longitudeDeg = longitude / 0.017453293;
            NumberOfAdmReg(latitudeDeg, longitudeDeg);            
        }

        private void DeleteQuery()
        {
            ZenveRix.garroNexCYVINORForms.LightPanel.deleteQuery();
        }

        public ValueType getTIME()
        {
            return this.TIME;
        }

        public ValueType getSupposedTIME()
        {
            return this.SUPPOSEDTIME;
        }

        public XYZ getCENTER()
        {
            return this.CENTER;
        }

        /// <summary>
        /// Returns the counts stored by the last CreateRays call.
        /// </summary>
        public void getInfoRays(ref int sh, ref int all)
        {
            sh = this.SHADOW_RAYS;
            all = this.ALL_RAYS;
        }

        /// <summary>
        /// Lets the user pick a face and resolves it to a PlanarFace in the host or a linked
        /// document, recording it as currentFace. resISolid and resIFace report where it sits in
        /// the element's geometry, or -1 if it is not found. It then starts a transaction, kept in
        /// this.transaction and not ended here, that sets the active view's work plane to the
        /// face's plane. Returns null if the pick is empty, the element has the refused name, or
        /// the geometry is not exactly a PlanarFace.
        /// </summary>
        public PlanarFace SelectOnlyFace (ref Element elem, ref int resISolid, ref int resIFace)
        {
            PlanarFace qFace;
            
            ElementId ID;
            GeometryObject geometriObject;
            Element element1;
            Reference refer;
            Element orgEl = null;

            IEnumerator facesEnumerator;
            IEnumerator<GeometryObject> enumOfGeom;
            IEnumerator<Document> linkedDocumentsEnumerator;

            int iofSolid, iofFace;

            Type elemType, geometryType;
            Transaction pickTransaction;

            Solid qSolid;

            GeometryObject geomObj;

            Reference linkReference;

            Document activeDocument2;

            IEnumerable<Document> linkedDocuments = GetLinkedDocuments();
            UIDocument uIDoc = uiapp.ActiveUIDocument;
            Selection sel = uIDoc.Selection;
            string promt = "Выберите грань";
            NoTempPickObjectFilter fil2 = new NoTempPickObjectFilter();

            refer = sel.PickObject(ObjectType.Face, fil2, promt);
            if (refer == null)
            {
                return null;
            }

            Document doc1 = this.doc;
            ElementId id1 = refer.ElementId;
            element1 = doc1.GetElement(id1);
            elem = element1;
            // An element with this exact Name is refused.
            if (element1.Name == "alviria_temp")
            {
                return null;
            }

            elemType = elem.GetType();
            orgEl = null;
            geometriObject = null;

            // Ordinary elements are read directly, while link types, link instances and instances
            // go through the linked documents.
            if (!(typeof(RevitLinkType) == elemType || (typeof(RevitLinkInstance) == elemType || typeof(RE.Instance) == elemType)))
            {
                Document doc2 = this.doc;
                ID = refer.ElementId;
                orgEl = doc2.GetElement(ID);
                geometriObject = orgEl.GetGeometryObjectFromReference(refer);
            }
            else
            {
                linkedDocumentsEnumerator = linkedDocuments.GetEnumerator();

                try
                {
                    while (linkedDocumentsEnumerator.MoveNext())
                    {
                        activeDocument2 = linkedDocumentsEnumerator.Current;                        
                        string s1 = elem.Name;
                        string s2 = activeDocument2.Title;
                        // The first linked document whose Title appears in the picked element's
                        // Name is used, with the reference converted into that document before
                        // reading geometry. No match leaves geometriObject null, so null is
                        // returned.
                        if (s1.Contains(s2))
                        {
                            linkReference = refer.CreateReferenceInLink();
                            orgEl = activeDocument2.GetElement(linkReference.ElementId);
                            geometriObject = orgEl.GetGeometryObjectFromReference(linkReference);
                            break;
                        }
                    }
                }
                finally
                {
                    if (linkedDocumentsEnumerator != null)
                    {
                        linkedDocumentsEnumerator.Dispose();
                    }
                }
            }
            if (!(geometriObject == null))
            {
                geometryType = geometriObject.GetType();
                // Exact type check: only PlanarFace itself passes.
                if (!(typeof(PlanarFace) != geometryType))
                {
                    qFace = (PlanarFace)geometriObject;
                    if (qFace == null)
                    {
                        return null;
                    }
                    currentFace = qFace;
                    listOfCurrentFace = new List<PlanarFace> { qFace };

                    // iofFace is not reset per solid, so resIFace counts the faces of earlier
                    // solids too; non-solid objects advance neither counter. Example: a first
                    // solid with 6 faces and a match at the second face of the next solid give
                    // resISolid 1 and resIFace 7.
                    GeometryElement geometryElement = orgEl.get_Geometry(new Options());
                    iofSolid = 0;
                    iofFace = 0;
                    resISolid = -1;
                    resIFace = -1;
                    enumOfGeom = geometryElement.GetEnumerator();

                    try
                    {
                        while (enumOfGeom.MoveNext())
                        {
                            geomObj = enumOfGeom.Current;

                            if (geomObj.GetType() != typeof(Solid))
                            {
                                continue;
                            }

                            qSolid = (Solid)geomObj;

                            if (null == qSolid)
                            {
                                continue;
                            }

                            facesEnumerator = qSolid.Faces.GetEnumerator();
                            try
                            {
                                while (facesEnumerator.MoveNext())
                                {
                                    if (((Face)facesEnumerator.Current) == qFace)
                                    {
                                        resISolid = iofSolid;
                                        resIFace = iofFace;                                        
                                        break;
                                    }
                                    iofFace += 1;
                                }
                            }
                            finally
                            {                                
                                if (facesEnumerator is IDisposable)
                                {
                                    (facesEnumerator as IDisposable).Dispose();
                                }
                            }


                            if (resISolid >= 0)
                            {
                                break;
                            }
                            iofSolid += 1;

                        }
                    }
                    finally
                    {
                        if (enumOfGeom != null)
                        {
                            enumOfGeom.Dispose();
                        }
                    }


                    // The sketch plane through the face origin with the face normal becomes the
                    // active view's work plane, and the transaction stays running after return.
                    XYZ origin = qFace.Origin;
                    Plane plane1 = Plane.CreateByNormalAndOrigin(qFace.FaceNormal, origin);

                    pickTransaction = new Transaction(this.doc);
                    this.transaction = pickTransaction;
                    pickTransaction.Start("Temporarily set work plane to pick point in 3D");
                    SketchPlane sketchPlane1 = SketchPlane.Create(this.doc, plane1);
                    this.uiapp.ActiveUIDocument.ActiveView.SketchPlane = sketchPlane1;
                    this.uiapp.ActiveUIDocument.ActiveView.ShowActiveWorkPlane();

                    return qFace;
                }
            }
            return null;
        }

        /// <summary>
        /// Stores the selection and its object count for later info output, then draws only when at
        /// least one face was selected.
        /// </summary>
        public void SelectAndDrawAnyObject()
        {
            int countq = 0;
            IList<PlanarFace> listOfFaces = this.getSelectedFaces(ref countq);
            this.selectedFacesForInfo = listOfFaces;
            this.QObectForInfo = countq;
            if (listOfFaces.Count != 0)
            {
                DrawInsolFaces(this.selectedFacesForInfo, countq);
            }
        }

        /// <summary>
        /// Same flow as SelectAndDrawAnyObject, but draws coefficient faces.
        /// </summary>
        public void SelectAndDrawAnyObjectForCoeffDgrm()
        {
            int countq = 0;
            IList<PlanarFace> listOfFaces = this.getSelectedFaces(ref countq);
            this.selectedFacesForInfo = listOfFaces;
            this.QObectForInfo = countq;
            if (listOfFaces.Count != 0)
            {
                DrawCoefficientFaces(this.selectedFacesForInfo);
            }
        }
    }
