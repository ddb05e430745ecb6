/*
 * Builds the geometry of a rectangular opening on a planar face and computes a value for a point
 * seen through it. VALUE is the entry point: for typeOfSvetoproem below 2 it hands off to
 * VALUEForPoint. Otherwise it builds a local frame: ox is the face normal, oz is world up
 * projected onto the face (BasisY for horizontal faces), and oy = oz × ox. It then gets a
 * calculation point from calcCoordOfCalcPoint, the front corners from calcCoordOfSvetoproem, and a
 * back set of corners moved by D against ox. The visible outline from calcCoordOfVisibleSvetoproem
 * goes to calcValueForCalcPoint, or to RKEO.calcRKEO when val is 4. allPointInPolygon,
 * PointOnCurve, pointInPolygon and intersectRayWithWindowPlusD clip a polygon's vertices to a
 * quadrilateral, while other helpers build solids and test whether a ray crosses the opening.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Windows.Threading;
using Autodesk.Revit.DB.Visual;

    public partial class Model : IDisposable
    {
        /// <summary>
        /// Tests the ray against the four edges in the fixed order LDLT_D, RDRT_D, LDRD_D, LTRT_D
        /// and returns the first crossing that is not almost equal to either end of the ray. For
        /// each edge it reads result entry 0, and reads entry 1 only when entry 0 fell on an end
        /// point. A hit on the ray's own ends is the polygon vertex or its neighbour, not a real
        /// crossing. The method returns null when none of the four edges gives an inner crossing.
        /// </summary>
        private XYZ intersectRayWithWindowPlusD(Line ray, Curve LDLT_D, Curve RDRT_D, Curve LDRD_D, Curve LTRT_D)
        {
            IntersectionResultArray resultArr = null;
            IntersectionResultArray resultArr2 = null;
            IntersectionResultArray resultArr3 = null;
            IntersectionResultArray resultArr4 = null;

            XYZ RD_point = null;
            XYZ RT_point = null;
            XYZ RD_RT_point = null;
            XYZ LT_RT_point = null;
            XYZ returnPoint = null;



            resultArr = new IntersectionResultArray();
            ray.Intersect(LDLT_D, out resultArr);
            // Both end points are read once here and used for the end-point checks on all four
            // edges.
            XYZ start = ray.GetEndPoint(0);
            XYZ end = ray.GetEndPoint(1);


            returnPoint = getIntersectionResult(resultArr, 0);

            if (returnPoint != null)
            {
                // A hit at either end of the ray is skipped, so a ray that only starts or ends on
                // this edge falls through to the next test.
                if (!returnPoint.IsAlmostEqualTo(start) && !returnPoint.IsAlmostEqualTo(end))
                    return returnPoint;

                else
                {
                    // Entry 1 is tried because a ray can meet the edge line twice in the results,
                    // and the first entry may be the ray's own end.
                    returnPoint = getIntersectionResult(resultArr, 1);

                    if (returnPoint != null)
                    {

                        if (!returnPoint.IsAlmostEqualTo(start) && !returnPoint.IsAlmostEqualTo(end))
                            return returnPoint;

                    }
                    else
                    {
                        returnPoint = getIntersectionResult(resultArr, 0);
                    }
                }

            }
            // Reached only when LDLT_D gave no crossing away from the ray's ends.
            resultArr2 = new IntersectionResultArray();
            ray.Intersect(RDRT_D, out resultArr2);

            RD_point = getIntersectionResult(resultArr2, 0);
            if (RD_point != null)
            {
                if (!RD_point.IsAlmostEqualTo(start) && !RD_point.IsAlmostEqualTo(end))
                    return RD_point;
                else
                {
                    RD_point = getIntersectionResult(resultArr2, 1);

                    if (RD_point != null)
                    {

                        if (!RD_point.IsAlmostEqualTo(start) && !RD_point.IsAlmostEqualTo(end))
                            return RD_point;

                    }
                    else
                    {
                        returnPoint = getIntersectionResult(resultArr, 0);
                    }

                }
            }

            // Third edge, built in allPointInPolygon from tt2[2] to tt2[3].
            resultArr3 = new IntersectionResultArray();
            ray.Intersect(LDRD_D, out resultArr3);

            RD_RT_point = getIntersectionResult(resultArr3, 0);
            if (RD_RT_point != null)
            {
                if (!RD_RT_point.IsAlmostEqualTo(start) && !RD_RT_point.IsAlmostEqualTo(end))
                    return RD_RT_point;
                else
                {
                    RD_RT_point = getIntersectionResult(resultArr3, 1);

                    if (RD_RT_point != null)
                    {

                        if (!RD_RT_point.IsAlmostEqualTo(start) && !RD_RT_point.IsAlmostEqualTo(end))
                            return RD_RT_point;

                    }
                    else
                    {
                        returnPoint = getIntersectionResult(resultArr, 0);
                    }

                }
            }

            // Last edge, closing the quadrilateral from tt2[3] back to tt2[0].
            resultArr4 = new IntersectionResultArray();
            ray.Intersect(LTRT_D, out resultArr4);

            LT_RT_point = getIntersectionResult(resultArr4, 0);
            if (LT_RT_point != null)
            {
                if (!LT_RT_point.IsAlmostEqualTo(start) && !LT_RT_point.IsAlmostEqualTo(end))
                    return LT_RT_point;
                else
                {
                    LT_RT_point = getIntersectionResult(resultArr4, 1);

                    if (LT_RT_point != null)
                    {

                        if (!LT_RT_point.IsAlmostEqualTo(start) && !LT_RT_point.IsAlmostEqualTo(ray.GetEndPoint(1)))
                            return LT_RT_point;

                    }
                    else
                    {
                        returnPoint = getIntersectionResult(resultArr, 0);

                    }

                }
            }
            // No edge gave a crossing strictly between the ray's ends.
            return null;
        }

        /// <summary>
        /// Checks the edges in list order and snaps the point to the nearer end of the first edge
        /// whose infinite line contains it. If no edge line contains it, the point is returned
        /// unchanged. The test is on the line, not the segment, so a point on an edge's extension
        /// also snaps. On a tie the method picks end point 1. Example: edge (0,0,0)–(2,2,2) and
        /// point (1,1,1) give dx = dy = dz = 2 and r = 0.5, so all three ratios match. Both
        /// distances are √3, so distance1 &lt; distance2 is false and (2,2,2) is returned.
        /// </summary>
        private XYZ PointOnCurve(XYZ point, Curve LDLT_D, Curve RDRT_D, Curve LDRD_D, Curve LTRT_D)
        {
            List<Curve> list = new List<Curve>();
            list.Add(LDLT_D);
            list.Add(RDRT_D);
            list.Add(LDRD_D);
            list.Add(LTRT_D);
            double x1, y1, z1, x2, y2, z2;

            double px = point.X;
            double py = point.Y;
            double pz = point.Z;

            foreach (var item in list)
            {

                x1 = item.GetEndPoint(0).X;
                x2 = item.GetEndPoint(1).X;
                y1 = item.GetEndPoint(0).Y;
                y2 = item.GetEndPoint(1).Y;
                z1 = item.GetEndPoint(0).Z;
                z2 = item.GetEndPoint(1).Z;
                // Нашел расстояние от точки до начала и конца Curve
                double distance1 = point.DistanceTo(item.GetEndPoint(0));
                double distance2 = point.DistanceTo(item.GetEndPoint(1));
                // Расписываем 
                // (L.X-K.X)/(L.X-M.X)=(L.Y-K.Y)/(L.Y-M.Y)=(L.Z-K.Z)/(L.Z-M.Z)

                double dx = x2 - x1;
                double dy = y2 - y1;
                double dz = z2 - z1;

                // The ratio test divides by every component delta, so it runs only when none of
                // them is zero. Each ratio must agree within an absolute 1e-9.
                if (dx != 0 && dy != 0 && dz != 0)
                {
                    double r = (py - y1) / dy;
                    if ((Math.Abs((px - x1) / dx - r) < 1e-9) && (Math.Abs(r - (pz - z1) / dz) < 1e-9))
                    {
                        if (distance1 < distance2)
                            return item.GetEndPoint(0);
                        else
                            return item.GetEndPoint(1);
                    }
                    else
                        continue;
                }
                else
                {
                    // When a component delta is zero, collinearity is tested instead. The cross
                    // product of (point − start) with the edge direction must be almost zero,
                    // using the API's default tolerance.
                    if (new XYZ(px - x1, py - y1, pz - z1).CrossProduct(new XYZ(dx, dy, dz)).IsAlmostEqualTo(XYZ.Zero))     // точка на прямой ребра
                    {
                        if (distance1 < distance2)
                            return item.GetEndPoint(0);
                        else
                            return item.GetEndPoint(1);
                    }
                    else
                        continue;
                }
            }
            // Not on any edge line, so the caller gets the original point back.
            return point;
        }

        /// <summary>
        /// Maps each vertex of polygon tt to a point on or inside the quadrilateral tt2. tt2 must
        /// hold four corners in winding order, since edges run 0–1, 1–2, 2–3 and 3–0. Every branch
        /// adds exactly one point, so the result has as many points as tt, in the same order.
        /// Vertices inside are kept; a vertex outside is replaced by its snapped edge end point, by
        /// the crossing of an edge to a neighbour vertex, or by the nearest corner.
        /// </summary>
        private List<XYZ> allPointInPolygon(List<XYZ> tt, List<XYZ> tt2, Plane plane0)
        {

            Curve LDLT_D = Line.CreateBound(tt2[(0)], tt2[(1)]);
            Curve LDRD_D = Line.CreateBound(tt2[(2)], tt2[(3)]);
            Curve RDRT_D = Line.CreateBound(tt2[(1)], tt2[(2)]);
            Curve LTRT_D = Line.CreateBound(tt2[(3)], tt2[(0)]);

            List<XYZ> result = new List<XYZ>();
            // i must equal the index of item in tt for the neighbour lookups, so it is also
            // increased on the early continue path below.
            int i = 0;
            foreach (var item in tt)
            {

                if (pointInPolygon(item, tt2[0], tt2[1], tt2[2], tt2[3], plane0))
                    result.Add(item);
                else
                {
                    // First tries snapping to an edge end point; if that end point is inside, it
                    // stands in for the vertex.
                    XYZ onCurve = PointOnCurve(item, LDLT_D, RDRT_D, LDRD_D, LTRT_D);
                    if (pointInPolygon(onCurve, tt2[0], tt2[1], tt2[2], tt2[3], plane0))
                    {

                        result.Add(onCurve);
                        i++;
                        continue;

                    }

                    XYZ secondPoint;
                    XYZ firstPoint;

                    // Wraps around, so the next neighbour of the last vertex is tt[0].
                    if (i == tt.Count - 1)
                    {
                        secondPoint = tt[0];
                    }
                    else
                    {
                        secondPoint = tt[i + 1];
                    }

                    Line ray = Line.CreateBound(item, secondPoint);

                    // Clips along the polygon edge towards the next vertex.
                    XYZ intersect = intersectRayWithWindowPlusD(ray, LDLT_D, RDRT_D, LDRD_D, LTRT_D);



                    if (intersect == null)
                    {

                        // No crossing towards the next vertex, so the edge to the previous vertex
                        // is tried, wrapping to the last vertex when i is 0.
                        if (i == 0)
                        {
                            firstPoint = tt[tt.Count - 1];
                        }

                        else
                        {
                            firstPoint = tt[i - 1];
                        }

                        Line ray2 = Line.CreateBound(item, firstPoint);

                        XYZ intersect2 = intersectRayWithWindowPlusD(ray2, LDLT_D, RDRT_D, LDRD_D, LTRT_D);
                        if (intersect2 != null)
                        {
                            result.Add(intersect2);
                        }
                        else
                        {
                            // Neither neighbouring edge crosses the quadrilateral, so the nearest
                            // of its four corners is used. The strict < keeps the lower index on
                            // ties.
                            double minDistance = double.MaxValue;
                            int index = 0;
                            for (int j = (0); j < 4; j++)
                            {

                                double distance = item.DistanceTo(tt2[(j)]);
                                if (distance < minDistance)
                                {
                                    minDistance = distance;
                                    index = j;
                                }

                            }
                            result.Add(tt2[(index)]);
                        }
                    }
                    else
                    {
                        // If the crossing matches any vertex of tt to 7 decimals, it is treated as
                        // a vertex and the other neighbour edge is tried. If that also fails, the
                        // outside vertex itself is kept.
                        if (equalsAnyPoint(intersect, tt))
                        {
                            if (i == 0)
                            {
                                firstPoint = tt[tt.Count - 1];
                            }

                            else
                            {
                                firstPoint = tt[i - 1];
                            }

                            Line ray2 = Line.CreateBound(item, firstPoint);

                            XYZ intersect2 = intersectRayWithWindowPlusD(ray2, LDLT_D, RDRT_D, LDRD_D, LTRT_D);
                            if (intersect2 != null)
                            {
                                result.Add(intersect2);
                            }
                            else
                            {
                                result.Add(item);
                            }
                        }
                        else
                        {
                            result.Add(intersect);
                        }
                    }

                }

                i++;
            }

            return result;
        }

        /// <summary>
        /// Forms vectors from the point to each corner and measures the four successive angles
        /// LT→LD→RD→RT→LT about the negated plane normal. AngleOnPlaneTo gives values in [0, 2π).
        /// For a point inside a convex quadrilateral wound the right way, every step is at most π.
        /// For a point outside, the corners lie within a half-plane as seen from the point, so some
        /// step must wrap by more than π. The corner order must match the normal: the centre of a
        /// square gives four steps of π/2 (true), but with the winding reversed each step is 3π/2
        /// (false).
        /// </summary>
        bool pointInPolygon(XYZ point, XYZ LD, XYZ RD, XYZ RT, XYZ LT, Plane plane)
        {

            XYZ LD_n = LD - point;
            XYZ RD_n = RD - point;
            XYZ RT_n = RT - point;
            XYZ LT_n = LT - point;

            double a, b, c, d;

            a = LT_n.AngleOnPlaneTo(LD_n, plane.Normal.Negate());
            b = LD_n.AngleOnPlaneTo(RD_n, plane.Normal.Negate());
            c = RD_n.AngleOnPlaneTo(RT_n, plane.Normal.Negate());
            d = RT_n.AngleOnPlaneTo(LT_n, plane.Normal.Negate());

            if (a <= Math.PI && b <= Math.PI && c <= Math.PI && d <= Math.PI)
                return true;
            else
                return false;

        }


        /// <summary>
        /// Returns the four corners through ref parameters. The opening is param.B wide along oy
        /// and param.H high along oz, centred on win_center. L corners lie on the +oy side and T
        /// corners on the +oz side. Example: centre at the origin, oy = Y, oz = Z, B = 2 and H = 1
        /// give LT (0,1,0.5), LD (0,1,−0.5), RT (0,−1,0.5) and RD (0,−1,−0.5).
        /// </summary>
        private void calcCoordOfSvetoproem(XYZ win_center, DataOfCalcPoint param, XYZ ox, XYZ oy, XYZ oz, ref XYZ LD, ref XYZ RD, ref XYZ RT, ref XYZ LT)
        {
            double b = param.B;
            double h = param.H;

            XYZ temp = oz * h / 2;
            LT = win_center + oy * b / 2 + temp;

            temp = oz * -1 * h / 2;
            LD = win_center + oy * b / 2 + temp;

            temp = oz * h / 2;
            RT = win_center + oy * -1 * b / 2 + temp;

            temp = oz * -1 * h / 2;
            RD = win_center + oy * -1 * b / 2 + temp;
        }

        /// <summary>
        /// Types 0 and 1, and any case where B or H is zero, return win_center unchanged and leave
        /// the ref axes untouched. Otherwise the method rebuilds ox, oy and oz from the face,
        /// writes them back to the caller, and moves from the opening by the X, Y, Z and Tw
        /// parameters.
        /// </summary>
        private XYZ calcCoordOfCalcPoint(DataOfCalcPoint param, XYZ win_center, PlanarFace face, ref XYZ ox, ref XYZ oy, ref XYZ oz)
        {
            XYZ CalcPoint;
            Plane plane;
            UV Intesect = null;
            XYZ RD_rayLev;
            double Uv;
            double Vv;
            double h = param.H;

            switch (param.typeOfSvetoproem)
            {
                case 0:
                    CalcPoint = win_center;
                    break;
                case 1:
                    CalcPoint = win_center;
                    break;
                default:
                    if (param.B != 0 && param.H != 0)
                    {
                        ox = face.FaceNormal;
                        // World up cannot be projected onto a horizontal face, so BasisY is used
                        // as the up direction there.
                        if ((face.FaceNormal.IsAlmostEqualTo(XYZ.BasisZ)) || (face.FaceNormal.IsAlmostEqualTo(XYZ.BasisZ.Negate())))
                        {
                            oz = XYZ.BasisY;
                        }
                        else
                        {
                            // The plane's origin is win_center, so the UV of the point one unit
                            // above maps back through XVec and YVec to the part of world up lying
                            // in the face. Example: normal (1,0,0) gives oz = (0,0,1), and then oy
                            // = oz × ox = (0,1,0).
                            plane = Autodesk.Revit.DB.Plane.CreateByNormalAndOrigin(face.FaceNormal, win_center);

                            Intesect = new UV();
                            double distance;
                            plane.Project(win_center + XYZ.BasisZ, out Intesect, out distance);
                            Vv = Intesect.V;
                            RD_rayLev = plane.YVec * Vv;
                            Uv = Intesect.U;
                            XYZ LD_rayLev = plane.XVec * Uv;

                            oz = (LD_rayLev + RD_rayLev);

                        }
                        oy = oz.CrossProduct(ox);

                        // The projected oz is shorter than one unit on sloped faces, so all three
                        // axes are normalized only after oy is built.
                        ox = ox.Normalize();
                        oy = oy.Normalize();
                        oz = oz.Normalize();

                        double temp2 = h;
                        double sillHeight;

                        temp2 = param.H;
                        sillHeight = param.Tw;

                        double Xnew = param.X;
                        double Ynew = param.Y;
                        double Znew = param.Z;

                        double d_new = param.D;

                        // XVect is the horizontal part of the face normal, so the X offset on a
                        // non-horizontal face stays level.
                        XYZ XVect = new XYZ(ox.X, ox.Y, 0);
                        XVect = XVect.Normalize();

                        // For an upward-facing face, the sill and Z offsets run along the normal.
                        if (ox.IsAlmostEqualTo(XYZ.BasisZ))
                        {
                            XYZ temp10 = ox * Znew;
                            XYZ temp5 = oy * Ynew;
                            XYZ temp6 = oz * Xnew;
                            CalcPoint = win_center - ox * sillHeight + temp6 + temp5 + temp10;
                        }
                        else
                        {
                            // Starts at the bottom edge centre (win_center − oz·H/2), drops by Tw,
                            // moves back along XVect by X, along oy by Y and up by Z. Example:
                            // centre (0,0,3), ox = X, oy = Y, oz = Z, H = 2, Tw = 0.5, X = 1 and Y
                            // = Z = 0 give (−1,0,1.5).
                            XYZ temp9 = XYZ.BasisZ * Znew;
                            XYZ temp5 = oy * Ynew;
                            XYZ temp6 = XVect * Xnew;
                            XYZ temp8 = XYZ.BasisZ * sillHeight;
                            CalcPoint = win_center - oz * temp2 / 2 - temp8 - temp6 + temp5 + temp9;
                        }

                        // A point that ends above the opening centre is brought down to the
                        // centre's height. On horizontal faces it is lowered further by D plus 0.1
                        // m, converted to internal units.
                        if (CalcPoint.Z > win_center.Z)
                        {
                            double xx = CalcPoint.X;
                            double yy = CalcPoint.Y;
                            double zz = win_center.Z;
                            if (ox.IsAlmostEqualTo(XYZ.BasisZ) || ox.IsAlmostEqualTo(XYZ.BasisZ.Negate()))
                                zz = zz - d_new - UnitUtils.ConvertToInternalUnits(0.1, DisplayUnitType.DUT_METERS);

                            CalcPoint = new XYZ(xx, yy, zz);
                        }

                    }
                    else
                        CalcPoint = win_center;

                    break;

            }


            return CalcPoint;
        }

        /// <summary>
        /// Writes solids through ref parameters and leaves them unchanged for types below 3. Type 3
        /// and above gets the visor: the top edge is raised by Th, widened by Bl on the +oy side
        /// and Br on the −oy side, and pushed out along ox by Tl and Tr. Types 3 and 4 add ogr1,
        /// ogr2 and ogr3, which start below the bottom edge by Tw, rise by TwBalcone and reach out
        /// by Tl and Tr. Type 4 also adds pan1 and pan2, which join visor corners to the tops of
        /// the ogr solids at depths Pl and Pr.
        /// </summary>
        private void calcCoordOfBalconeLoggiaVisor(XYZ win_center, int typeOfSvetoproem, XYZ ox, XYZ oy, XYZ oz, DataOfCalcPoint paramCP,
           ref Solid visor, ref Solid ogr1, ref Solid ogr2, ref Solid ogr3,
           ref Solid pan1, ref Solid pan2)
        {
            double b = paramCP.B;
            double h = paramCP.H;

            XYZ LT = win_center + oy * b / 2 + oz * h / 2;
            XYZ LD = win_center + oy * b / 2 + oz * -1 * h / 2;
            XYZ RT = win_center + oy * -1 * b / 2 + oz * h / 2;
            XYZ RD = win_center + oy * -1 * b / 2 + oz * -1 * h / 2;


            double Th = paramCP.Th;
            double Bl = paramCP.Bl;
            double Br = paramCP.Br;
            double Tl = paramCP.Tl;
            double Tr = paramCP.Tr;
            double TwBalcone = paramCP.TwBalcone;
            double Pl = paramCP.Pl;
            double Pr = paramCP.Pr;
            double Tw = paramCP.Tw;

            if (typeOfSvetoproem >= 3)
            {


                XYZ sideOffset = oy * Bl;

                XYZ visorLD = LT + oz * Th + sideOffset;
                sideOffset = oy * -1 * Br;
                XYZ visorRD = RT + oz * Th + sideOffset;

                XYZ visorRT = visorLD + ox * Tl;
                XYZ visorLT = visorRD + ox * Tr;

                visor = createSolidAboutPoint(visorLD, visorRT, visorLT, visorRD);

                if (typeOfSvetoproem == 3 || typeOfSvetoproem == 4)
                {

                    sideOffset = oy * Bl;
                    XYZ ogr3LD = LD + oz * -1 * Tw + sideOffset;
                    XYZ ogr3LT = ogr3LD + oz * TwBalcone;
                    XYZ ogr1LT = ogr3LD + ox * Tl;
                    XYZ ogr1RT = ogr3LT + ox * Tl;
                    sideOffset = oy * -1 * Br;
                    XYZ ogr2LD = RD + oz * -1 * Tw + sideOffset;
                    XYZ ogr2LT = ogr2LD + oz * TwBalcone;
                    XYZ ogr2RD = ogr2LD + ox * Tr;
                    XYZ ogr2RT = ogr2LT + ox * Tr;

                    ogr1 = createSolidAboutPoint(ogr3LD, ogr3LT, ogr1RT, ogr1LT);
                    ogr2 = createSolidAboutPoint(ogr2LD, ogr2LT, ogr2RT, ogr2RD);
                    // ogr3 joins the outer ends of ogr1 and ogr2, closing the front across the
                    // full width.
                    ogr3 = createSolidAboutPoint(ogr2RD, ogr2RT, ogr1RT, ogr1LT);

                    if (typeOfSvetoproem == 4)
                    {

                        XYZ pan1LD = visorLD + ox * Pl;
                        XYZ pan1LT = ogr3LT + ox * Pl;
                        XYZ pan2RD = visorRD + ox * Pr;
                        XYZ pan2RT = ogr2LT + ox * Pr;

                        pan1 = createSolidAboutPoint(visorLD, pan1LD, pan1LT, ogr3LT);
                        pan2 = createSolidAboutPoint(visorRD, pan2RD, pan2RT, ogr2LT);

                    }
                }

            }

        }

        /// <summary>
        /// Builds one solid from the opening outline and a second from the same outline moved by D
        /// against ox, each through CreateSolidFromBoundingBox with 0.001. It returns true only
        /// when the ray from coordCell to CalcPoint overlaps a face of both solids.
        /// </summary>
        bool isIntersectionWithSvetoproem(XYZ win_center, XYZ CalcPoint, XYZ coordCell, XYZ ox, XYZ oy, XYZ oz, DataOfCalcPoint param)
        {
            double b = param.B;
            double h = param.H;
            double d = param.D;
            XYZ LT = win_center + oy * b / 2 + oz * h / 2;
            XYZ LD = win_center + oy * b / 2 + oz * -1 * h / 2;
            XYZ RT = win_center + oy * -1 * b / 2 + oz * h / 2;
            XYZ RD = win_center + oy * -1 * b / 2 + oz * -1 * h / 2;

            List<Curve> tt = new List<Curve>();
            tt.Add(Line.CreateBound(LD, RD));
            tt.Add(Line.CreateBound(RD, RT));
            tt.Add(Line.CreateBound(RT, LT));
            tt.Add(Line.CreateBound(LT, LD));

            Solid solid1 = CreateSolidFromBoundingBox(tt, 0.001);

            List<Curve> tt2 = new List<Curve>();

            XYZ tmp = RD - ox * d;
            XYZ tmp2 = LD - ox * d;

            tt2.Add(Line.CreateBound(tmp2, tmp));

            XYZ tmp3 = RT - ox * d;
            XYZ tmp4 = RD - ox * d;

            tt2.Add(Line.CreateBound(tmp4, tmp3));

            XYZ tmp5 = LT - ox * d;
            XYZ tmp6 = RT - ox * d;

            tt2.Add(Line.CreateBound(tmp6, tmp5));

            XYZ tmp7 = LD - ox * d;
            XYZ tmp8 = LT - ox * d;

            tt2.Add(Line.CreateBound(tmp8, tmp7));

            Solid solid2 = CreateSolidFromBoundingBox(tt2, 0.001);
            Curve ray = Line.CreateBound(coordCell, CalcPoint);

            bool flagFirst = false;
            bool flagSecond = false;
            // The loop keeps going after a hit; only whether any face overlaps matters.
            foreach (Face face in solid1.Faces)
            {
                if (face.Intersect(ray) == SetComparisonResult.Overlap)
                {
                    flagFirst = true;
                }
            }

            foreach (Face face in solid2.Faces)
            {
                if (face.Intersect(ray) == SetComparisonResult.Overlap)
                {
                    flagSecond = true;
                }
            }
            if (flagFirst && flagSecond)
                return true;
            return false;
        }


        /// <summary>
        /// Compares each coordinate after rounding to 7 decimals, so values a hair apart can still
        /// differ if they round to opposite sides.
        /// </summary>
        bool equalsAnyPoint(XYZ intersect, List<XYZ> tt)
        {
            foreach (var item in tt)
            {
                if ((Math.Round(intersect.X, 7) == (Math.Round(item.X, 7))) && (Math.Round(intersect.Y, 7) == (Math.Round(item.Y, 7))) && (Math.Round(intersect.Z, 7) == (Math.Round(item.Z, 7))))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Q0 is reset first, so it stays 0 on every early return and whenever the opening is not
        /// visible. It is set only on the visible path, to windowModel1²·windowModel2²; for
        /// example, 2 and 3 give 36. The type and room size come from currentParamsOfCalc.
        /// </summary>
        private double VALUE(int val, PlanarFace face, XYZ point, ref int Q0,
                 Dictionary<Solid, Dictionary<PlanarFace, Dictionary<Cell, double>>> dictOfNKEO, double brOfSky)
        {
            Q0 = 0;
            PARAM_OF_PANEL param = currentParamsOfCalc;

            if (param.typeOfSvetoproem < 2)
            {
                // For types below 2, val 4 yields 0 without calling VALUEForPoint.
                if (val == 4)
                    return 0;
                return VALUEForPoint(val, face, point, ref Q0, dictOfNKEO, brOfSky);
            }
            else
            {
                // A room depth or width that is zero or negative gives 0 before any geometry is
                // built.
                if (param.depthRoom <= 0 || param.widthRoom <= 0)


                    return 0;

                XYZ ox = null, oy = null, oz = null;

                bool flag = false;

                oz = null;

                // Builds the same frame as calcCoordOfCalcPoint, anchored at point. flag records a
                // horizontal face and is later passed on as isOpenedAngular.
                ox = face.FaceNormal;
                if ((face.FaceNormal.IsAlmostEqualTo(XYZ.BasisZ)) || (face.FaceNormal.IsAlmostEqualTo(XYZ.BasisZ.Negate())))
                {
                    oz = XYZ.BasisY;
                    flag = true;
                }
                else
                {
                    Plane plane = Autodesk.Revit.DB.Plane.CreateByNormalAndOrigin(face.FaceNormal, point);

                    UV Intesect = new UV();
                    double distance;
                    plane.Project(point + XYZ.BasisZ, out Intesect, out distance);
                    double Vv = Intesect.V;
                    XYZ RD_rayLev = plane.YVec * Vv;
                    double Uv = Intesect.U;
                    XYZ LD_rayLev = plane.XVec * Uv;

                    oz = (LD_rayLev + RD_rayLev);

                }


                oy = oz.CrossProduct(ox);

                ox = ox.Normalize();
                oy = oy.Normalize();
                oz = oz.Normalize();

                XYZ XVect = new XYZ(ox.X, ox.Y, 0);
                XVect.Normalize();


                DataOfCalcPoint paramCP = currentParamsOfCalc.paramCP;

                double D = paramCP.D;
                // May overwrite ox, oy and oz through ref with the frame it builds. For types 0
                // and 1, or when B or H is zero, the axes built here stay in place.
                XYZ CalcPoint = calcCoordOfCalcPoint(paramCP, point, face, ref ox, ref oy, ref oz);

                XYZ LD = null, RD = null, RT = null, LT = null;

                calcCoordOfSvetoproem(point, paramCP, ox, oy, oz, ref LD, ref RD, ref RT, ref LT);


                List<XYZ> point_list = new List<XYZ>();
                point_list.Add(LT);
                point_list.Add(LD);
                point_list.Add(RD);
                point_list.Add(RT);

                List<XYZ> point_list2 = new List<XYZ>();

                // The back corners are the front corners moved by D against ox, kept in the same
                // LT, LD, RD, RT order as point_list.
                point_list2.Add(LT + (-1 * ox * D));
                point_list2.Add(LD + (-1 * ox * D));
                point_list2.Add(RD + (-1 * ox * D));
                point_list2.Add(RT + (-1 * ox * D));

                Plane visorPlane = null;

                int windowModel1 = param.windowModel1;
                int windowModel2 = param.windowModel2;
                // visorPlane is filled through ref. A null list means nothing of the opening is
                // visible, and the result stays 0.
                List<XYZ> list = calcCoordOfVisibleSvetoproem(point, CalcPoint, point_list, point_list2, ref visorPlane);

                bool isOpenedAngular = flag;

                double result = 0;
                if (list != null)//visible
                {

                    if (val == 4)
                    {
                        // For val 4, calcValueForCalcPoint is run in modes 5 and 4, and both
                        // results go to RKEO.calcRKEO. Longitude and latitude come from the active
                        // view's sun and shadow settings, so doc must have an active view.
                        double value1 = calcValueForCalcPoint(list, CalcPoint, windowModel1, windowModel2, visorPlane, point, ox, oy, oz, paramCP, isOpenedAngular, 5, brOfSky);

                        double value2 = calcValueForCalcPoint(list, CalcPoint, windowModel1, windowModel2, visorPlane, point, ox, oy, oz, paramCP, isOpenedAngular, 4, brOfSky);

                        SunAndShadowSettings settings = doc.ActiveView.SunAndShadowSettings;
                        double longitude = settings.Longitude;
                        double latitude = settings.Latitude;


                        param = currentParamsOfCalc;
                        double depthRoom = param.depthRoom;
                        double widthRoom = param.widthRoom;
                        // Height is measured from the calculation point up to the top corner LT.
                        double height = LT.Z - CalcPoint.Z;
                        double roomCoord_X = paramCP.X;
                        XYZ roomCoord2 = point - CalcPoint;
                        XYZ j = XYZ.BasisY;
                        XYZ k = XYZ.BasisZ;
                        // AngleOnPlaneTo returns a value in [0, 2π), so ksi lies in (0, 2π].
                        // Example: point − CalcPoint along +X is 3π/2 counter-clockwise from
                        // BasisY about Z, so ksi = π/2.
                        double roomCoord_ksi = 2 * Math.PI - j.AngleOnPlaneTo(roomCoord2, k);
                        double diffuseReflection = getCoeffForPlanarFace(face, 1);
                        double d = paramCP.Z;
                        result = RKEO.calcRKEO(depthRoom, height, roomCoord_X, widthRoom, d, value1, value2, roomCoord_ksi, longitude, latitude, diffuseReflection);
                    }
                    else
                    {
                        // Any val other than 4 is passed straight through as the mode of
                        // calcValueForCalcPoint.
                        result = calcValueForCalcPoint(list, CalcPoint, windowModel1, windowModel2, visorPlane, point, ox, oy, oz, paramCP, isOpenedAngular, val, brOfSky);
                    }

                    Q0 = windowModel2 * windowModel2 * windowModel1 * windowModel1;

                }
                return result;
            }

        }
    }
