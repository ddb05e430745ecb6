/*
 * Builds simplified solids for Revit windows and doors, and turns faces into geometry that a
 * TessellatedShapeBuilder can accept. GetWindowFrame and GetDoorPanel collect lines and solids,
 * merge the solids with Boolean unions, and move everything into the instance's own frame. They
 * then take the lower and upper corners from GetMinMax and extrude that rectangle back into model
 * space. FaceToValidDirectShapeGeometry tessellates a face through FaceToTesselatedFace, which
 * sorts edge loops by orientation and thins their points with OptimizeFaceLoops; the m_Type field
 * decides whether inner loops are kept as holes. GetGraphicSettingsForAnalyticalType builds view
 * overrides from the m_TypeColorsMap and m_SolidPatternId fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;

namespace ZenveRix
{
    public partial class LightingModelTopologyCreator
    {
        #region Public methods
        /// <summary>
        /// Returns null for a null window, for missing geometry, or when the collected extent has
        /// no positive height. The box is measured in the instance's local frame, so it follows the
        /// window's rotation instead of the model axes.
        /// </summary>
        public Solid GetWindowFrame(FamilyInstance window)
        {
            if (window == null)
            {
                return null;
            }

            // transfINV maps model-space geometry into the family's local frame for measuring;
            // transform maps the finished extrusion back.
            Transform transform = window.GetTransform();
            Transform transfINV = transform.Inverse;
            List<GeometryObject> Lines = new List<GeometryObject>();
            Options option = new Options();
            // With this option set, get_Geometry also returns objects that are not visible, so
            // they count toward the extent too.
            option.IncludeNonVisibleObjects = true;
            GeometryElement GeomElem = window.get_Geometry(option);
            if (null == GeomElem)
            {
                return null;
            }
            Solid unitedSolid = null;

            // A top-level object is handled either as a nested instance or as a loose solid, and
            // both paths feed the same unitedSolid.
            foreach (GeometryObject geomObj in GeomElem)
            {
                // first step retrieval the external frame instance
                if (geomObj.GetType() == typeof(GeometryInstance))
                {
                    // GetInstanceGeometry returns geometry already placed in model coordinates,
                    // which is why every line and failed solid below is mapped through transfINV.
                    foreach (GeometryObject insGeomObj in ((GeometryInstance)geomObj).GetInstanceGeometry())
                    {
                        // Lines are never unioned; they only widen the extent passed to GetMinMax.
                        if (insGeomObj.GetType() == typeof(Line))
                        {
                            Line line = (Line)insGeomObj;
                            XYZ startPoint = transfINV.OfPoint(line.GetEndPoint(0));
                            XYZ endPoint = transfINV.OfPoint(line.GetEndPoint(1));
                            Lines.Add(Line.CreateBound(startPoint, endPoint));
                        }
                        if (insGeomObj.GetType() == typeof(Solid))
                        {
                            Solid solid = (Solid)insGeomObj;

                            // Solids without faces are skipped, so an empty solid never becomes
                            // the seed of the union.
                            if (solid.Faces.Size > 0)
                            {
                                // The first solid with faces seeds the union, and each later one
                                // is merged into it.
                                if (null == unitedSolid)
                                {
                                    unitedSolid = solid;
                                }
                                else
                                {
                                    // When a union throws, unitedSolid keeps its previous value
                                    // and the loop goes on with the next object.
                                    try
                                    {
                                        unitedSolid = BooleanOperationsUtils.ExecuteBooleanOperation(unitedSolid, solid, BooleanOperationsType.Union);
                                    }
                                    catch (Exception)
                                    {
                                        // not united: the solid still counts by its own extent
                                        Lines.Add(SolidUtils.CreateTransformed(solid, transfINV));
                                    }
                                }
                            }
                        }
                    }
                }
                // add up the regular panel companents
                if (geomObj.GetType() == typeof(Solid))
                {
                    Solid solid = (Solid)geomObj;
                    if (solid.Faces.Size > 0)
                    {
                        if (null == unitedSolid)
                        {
                            unitedSolid = solid;
                        }
                        else
                        {
                            try
                            {
                                unitedSolid = BooleanOperationsUtils.ExecuteBooleanOperation(unitedSolid, solid, BooleanOperationsType.Union);
                            }
                            catch (Exception)
                            {
                                // not united: the solid still counts by its own extent
                                Lines.Add(SolidUtils.CreateTransformed(solid, transfINV));
                            }
                        }
                    }
                }
            }

            ///second step:extrude the rectangular framework
            if (unitedSolid != null)
            {
                // The merged solid is mapped into the local frame once, after the loop. Solids
                // that failed to merge were already mapped one at a time in their catch blocks.
                Lines.Add(SolidUtils.CreateTransformed(unitedSolid, transfINV));
            }

            // Item1 and Item2 are used as the lower and upper corners of everything collected, in
            // local coordinates.
            Tuple<XYZ, XYZ> min_max = GetMinMax(Lines);
            XYZ Min = min_max.Item1;
            XYZ Max = min_max.Item2;
            double height = Max.Z - Min.Z;

            // A flat or empty extent gives zero height, and no solid is built.
            if (height <= 0)
            {
                return null;
            }

            // The corners lie on the bottom plane Z = Min.Z, in order around the rectangle. For
            // example, Min (0,0,0) and Max (3,0.5,7) give p1 (0,0,0), p2 (3,0,0), p3 (3,0.5,0) and
            // p4 (0,0.5,0), and height 7.
            XYZ p1 = new XYZ(Min.X, Min.Y, Min.Z);
            XYZ p2 = new XYZ(Max.X, Min.Y, Min.Z);
            XYZ p3 = new XYZ(Max.X, Max.Y, Min.Z);
            XYZ p4 = new XYZ(Min.X, Max.Y, Min.Z);
            //for the rectangular outline
            Curve[] profile = new Curve[4];
            profile[0] = Line.CreateBound(p1, p2);
            profile[1] = Line.CreateBound(p2, p3);
            profile[2] = Line.CreateBound(p3, p4);
            profile[3] = Line.CreateBound(p4, p1);

            List<Curve> seg = new List<Curve>(profile);
            CurveLoop[] profileCurve = new CurveLoop[1];
            CurveLoop firstLoop = CurveLoop.Create(seg);
            profileCurve[0] = firstLoop;
            List<CurveLoop> lst = new List<CurveLoop>(profileCurve);

            // Invalid ids for material and graphics style leave the extrusion without either.
            SolidOptions solidOpt = new SolidOptions(ElementId.InvalidElementId, ElementId.InvalidElementId);
            // Extruding along local BasisZ by height spans Min.Z to Max.Z. The transform then
            // places the box in model space with the window's orientation.
            return SolidUtils.CreateTransformed(GeometryCreationUtilities.CreateExtrusionGeometry(lst, XYZ.BasisZ, height, solidOpt), transform);
        }

        /// <summary>
        /// Works like GetWindowFrame, but measures the geometry list the caller passes in; the door
        /// itself only supplies the transform. Returns null for a null door, an empty list, or zero
        /// height.
        /// </summary>
        public Solid GetDoorPanel(FamilyInstance door, List<GeometryObject> panelsGeometry)
        {
            if (door == null)
            {
                return null;
            }
            Transform transform = door.GetTransform();
            Transform transfINV = transform.Inverse;

            if (panelsGeometry.Count <= 0)
            {
                return null;
            }

            List<GeometryObject> Lines = new List<GeometryObject>();
            Solid unitedSolid = null;

            // Each entry is treated like a top-level geometry object: nested instances are opened,
            // and loose solids are unioned directly.
            foreach (GeometryObject geomObj in panelsGeometry)
            {

                // first step retrieval the external frame instance
                if (geomObj.GetType() == typeof(GeometryInstance))
                {
                    foreach (GeometryObject insGeomObj in ((GeometryInstance)geomObj).GetInstanceGeometry())
                    {

                        if (insGeomObj.GetType() == typeof(Line))
                        {
                            Line line = (Line)insGeomObj;
                            XYZ startPoint = transfINV.OfPoint(line.GetEndPoint(0));
                            XYZ endPoint = transfINV.OfPoint(line.GetEndPoint(1));
                            Lines.Add(Line.CreateBound(startPoint, endPoint));
                        }
                        if (insGeomObj.GetType() == typeof(Solid))
                        {
                            Solid solid = (Solid)insGeomObj;
                            if (solid.Faces.Size > 0)
                            {
                                if (null == unitedSolid)
                                {
                                    unitedSolid = solid;
                                }
                                else
                                {
                                    try
                                    {
                                        unitedSolid = BooleanOperationsUtils.ExecuteBooleanOperation(unitedSolid, solid, BooleanOperationsType.Union);
                                    }
                                    catch (Exception)
                                    {
                                        // not united: the solid still counts by its own extent
                                        Lines.Add(SolidUtils.CreateTransformed(solid, transfINV));
                                    }
                                }
                            }
                        }
                    }
                }
                // add up the regular panel companents
                if (geomObj.GetType() == typeof(Solid))
                {
                    Solid solid = (Solid)geomObj;
                    if (solid.Faces.Size > 0)
                    {
                        if (null == unitedSolid)
                        {
                            unitedSolid = solid;
                        }
                        else
                        {
                            try
                            {
                                unitedSolid = BooleanOperationsUtils.ExecuteBooleanOperation(unitedSolid, solid, BooleanOperationsType.Union);
                            }
                            catch (Exception)
                            {
                                // not united: the solid still counts by its own extent
                                Lines.Add(SolidUtils.CreateTransformed(solid, transfINV));
                            }
                        }
                    }
                }
            }

            ///second step:extrude the rectangular framework
            if (unitedSolid != null)
            {
                // Solids that failed to union were already mapped on their own, so only the merged
                // solid is mapped here.
                Lines.Add(SolidUtils.CreateTransformed(unitedSolid, transfINV));
            }

            Tuple<XYZ, XYZ> min_max = GetMinMax(Lines);
            XYZ Min = min_max.Item1;
            XYZ Max = min_max.Item2;
            // Height is measured along the door's local Z, which is also the extrusion direction
            // below.
            double height = Max.Z - Min.Z;

            if (height <= 0)
            {
                return null;
            }

            XYZ p1 = new XYZ(Min.X, Min.Y, Min.Z);
            XYZ p2 = new XYZ(Max.X, Min.Y, Min.Z);
            XYZ p3 = new XYZ(Max.X, Max.Y, Min.Z);
            XYZ p4 = new XYZ(Min.X, Max.Y, Min.Z);
            //for the rectangular outline
            Curve[] profile = new Curve[4];
            profile[0] = Line.CreateBound(p1, p2);
            profile[1] = Line.CreateBound(p2, p3);
            profile[2] = Line.CreateBound(p3, p4);
            profile[3] = Line.CreateBound(p4, p1);

            List<Curve> seg = new List<Curve>(profile);
            CurveLoop[] profileCurve = new CurveLoop[1];
            CurveLoop firstLoop = CurveLoop.Create(seg);
            profileCurve[0] = firstLoop;
            List<CurveLoop> lst = new List<CurveLoop>(profileCurve);

            SolidOptions solidOpt = new SolidOptions(ElementId.InvalidElementId, ElementId.InvalidElementId);
            // The box is built in the door's local frame and returned in model space, so it lines
            // up with the door's placement.
            return SolidUtils.CreateTransformed(GeometryCreationUtilities.CreateExtrusionGeometry(lst, XYZ.BasisZ, height, solidOpt), transform);
        }


        #endregion

        #region private methods
        /// <summary>
        /// Defaults are mid-grey fill, black edges and transparency 0x32, which is 50 on the 0 to
        /// 100 surface transparency scale.
        /// </summary>
        private OverrideGraphicSettings GetGraphicSettingsForAnalyticalType(AnalyticalObjectType _Type)
        {
            OverrideGraphicSettings gs = new OverrideGraphicSettings();
            Color color = new Color(0x80, 0x80, 0x80);
            Color color_border = new Color(0x00, 0x00, 0x00);
            int nTransparancy = 0x32;
            // A mapped type overrides the fill colour and transparency but not the black edge
            // colour.
            if (m_TypeColorsMap.ContainsKey(_Type))
            {
                Tuple<Color, int> item = m_TypeColorsMap[_Type];
                color = item.Item1;
                nTransparancy = item.Item2;
            }
            // The same pattern goes into all four surface and cut slots, so projected and cut
            // faces show the same flat fill colour.
            gs.SetSurfaceBackgroundPatternId(m_SolidPatternId);
            gs.SetSurfaceForegroundPatternId(m_SolidPatternId);
            gs.SetCutBackgroundPatternId(m_SolidPatternId);
            gs.SetCutForegroundPatternId(m_SolidPatternId);
            gs.SetSurfaceTransparency(nTransparancy);
            gs.SetSurfaceForegroundPatternColor(color);
            gs.SetSurfaceBackgroundPatternColor(color);
            gs.SetProjectionLineColor(color_border);
            gs.SetCutLineColor(color_border);
            gs.SetCutLineWeight(1);
            return gs;
        }

        /// <summary>
        /// Returns an empty list when tessellation yields no faces or when any builder call throws.
        /// The Salvage fallback lets Build return partial results when a solid can't be formed, and
        /// only Solid objects from the result are kept.
        /// </summary>
        private List<GeometryObject> FaceToValidDirectShapeGeometry(Face _InputFace, ElementId materialId)
        {
            List<GeometryObject> geoms = new List<GeometryObject>();

            try
            {
                TessellatedShapeBuilder shapeBuilder = new TessellatedShapeBuilder();
                List<TessellatedFace> tessellatedFaces = FaceToTesselatedFace(_InputFace, materialId);
                if (tessellatedFaces.Count <= 0)
                {
                    return geoms;
                }
                // Passing false means the face set is not required to form a closed shell.
                shapeBuilder.OpenConnectedFaceSet(false);
                foreach (TessellatedFace tessellatedFace in tessellatedFaces)
                {
                    // Faces that lack enough loops or vertices are skipped instead of being passed
                    // to AddFace.
                    if (!shapeBuilder.DoesFaceHaveEnoughLoopsAndVertices(tessellatedFace)) continue;
                    shapeBuilder.AddFace(tessellatedFace);
                }

                // The face set must be closed before the target, fallback and Build calls.
                shapeBuilder.CloseConnectedFaceSet();
                try
                {
                    shapeBuilder.Target = TessellatedShapeBuilderTarget.Solid;
                    shapeBuilder.Fallback = TessellatedShapeBuilderFallback.Salvage;
                    shapeBuilder.Build();
                    foreach (GeometryObject geomObj in shapeBuilder.GetBuildResult().GetGeometricalObjects())
                    {
                        if (geomObj.GetType() != typeof(Solid)) continue;
                        geoms.Add(geomObj);
                    }
                }
                catch (Exception)
                {
                }

            }
            catch (Exception)
            {
            }
            return geoms;
        }

        /// <summary>
        /// A loop that is counterclockwise about the face normal counts as an outer profile; any
        /// other loop counts as an opening. In space-planning mode, one outer profile becomes a
        /// single face with every opening as a hole. For example, a wall face with one outline and
        /// two window openings gives one face with three loops. Several outer profiles become
        /// separate faces, and the openings are dropped. In other modes openings are always
        /// ignored, and a face with no counterclockwise loop yields an empty list.
        /// </summary>
        private List<TessellatedFace> FaceToTesselatedFace(Face _InputFace, ElementId materialId)
        {
            List<TessellatedFace> faces = new List<TessellatedFace>();
            List<IList<XYZ>> profiles = new List<IList<XYZ>>();
            if (m_Type == AnalyticalModelType.AMT_SpacePlaning)
            {
                List<IList<XYZ>> myprofiles = new List<IList<XYZ>>();
                List<IList<XYZ>> transOpenings = new List<IList<XYZ>>();
                foreach (CurveLoop curveLoop in _InputFace.GetEdgesAsCurveLoops())
                {
                    // The orientation test uses a single normal, taken at surface parameter (0,0).
                    if (!curveLoop.IsCounterclockwise(_InputFace.ComputeNormal(new UV(0, 0))))
                    {
                        transOpenings.Add(OptimizeFaceLoops(curveLoop));
                    }
                    else
                    {
                        profiles.Add(OptimizeFaceLoops(curveLoop));
                    }
                }


                if (profiles.Count == 1)
                {
                    myprofiles.Add(profiles[0]);
                    myprofiles.AddRange(transOpenings);
                    faces.Add(new TessellatedFace(myprofiles, materialId));
                }
                else if (profiles.Count > 1)
                {
                    foreach (IList<XYZ> profile in profiles)
                    {
                        faces.Add(new TessellatedFace(profile, materialId));
                    }
                }
            }
            else
            {
                foreach (CurveLoop curveLoop in _InputFace.GetEdgesAsCurveLoops())
                {
                    if (curveLoop.IsCounterclockwise(_InputFace.ComputeNormal(new UV(0, 0))))
                    {
                        profiles.Add(OptimizeFaceLoops(curveLoop));
                    }
                }
                foreach (IList<XYZ> profile in profiles)
                {
                    faces.Add(new TessellatedFace(profile, materialId));
                }
            }
            return faces;
        }

        /// <summary>
        /// Turns a curve loop into an open polygon with redundant points removed. Each curve is
        /// tessellated, repeated consecutive points and a duplicate closing point are dropped, and
        /// then middle points collinear with their neighbours are removed. The wrap-around corners
        /// at the start and end are checked last.
        /// </summary>
        private List<XYZ> OptimizeFaceLoops(CurveLoop loop)
        {
            List<XYZ> points = new List<XYZ>();
            foreach (Curve curve in loop)
            {
                foreach (XYZ point in curve.Tessellate())
                {
                    // Tessellations of adjacent curves share their joining point, so this check
                    // keeps only one copy of it.
                    if (points.Count > 0 && points[points.Count - 1].IsAlmostEqualTo(point))
                    {
                        continue;
                    }
                    points.Add(point);
                }
            }

            if (points.Count > 1)
            {

                XYZ first_point = points[0];
                XYZ last_point = points[points.Count - 1];
                if (first_point.IsAlmostEqualTo(last_point))
                {
                    points.Remove(points[points.Count - 1]);
                }
            }

            // After a removal i stays the same, so the shifted triple is tested again. Example:
            // (0,0,0), (1,0,0), (2,0,0), (2,2,0) gives a zero cross product at i = 2, so (1,0,0)
            // is removed, and (0,0,0), (2,0,0), (2,2,0) is tested next.
            if (points.Count > 2)
            {
                int i = 2;
                do
                {
                    XYZ p1 = points[i - 2];
                    XYZ p2 = points[i - 1];
                    XYZ v1 = points[i].Subtract(p1);
                    XYZ v2 = p2.Subtract(p1);
                    XYZ cross_product = v1.CrossProduct(v2);
                    XYZ zero = new XYZ(0, 0, 0);
                    if (cross_product.IsAlmostEqualTo(zero))
                    {
                        points.RemoveAt(i - 1);
                    }
                    else
                    {
                        i++;
                    }
                } while (i < points.Count);
            }

            //first one
            XYZ initP = points[0];
            // Checks whether points[0] is collinear with its neighbours points[1] and the last
            // point across the wrap. If so it is removed, because it only splits the closing edge.
            XYZ nextP = points[1];
            XYZ v1f = initP.Subtract(nextP);
            XYZ initPp = points[0];
            XYZ lastP = points[points.Count - 1];
            XYZ v2f = initPp.Subtract(lastP);
            XYZ cross_productf = v1f.CrossProduct(v2f);
            XYZ zerof = new XYZ(0, 0, 0);
            if (cross_productf.IsAlmostEqualTo(zerof))
            {
                points.RemoveAt(0);
            }

            //the las one
            XYZ initPl = points[points.Count - 1];
            // The same test for the last point, against points[0] and the point before it. It runs
            // on the list as left by the first-point check.
            XYZ nextPl = points[0];
            XYZ v1l = initPl.Subtract(nextPl);
            XYZ finalPl = points[points.Count - 1];
            XYZ initialPl = points[points.Count - 2];
            XYZ v2l = finalPl.Subtract(initialPl);
            XYZ cross_productl = v1l.CrossProduct(v2l);
            XYZ zerol = new XYZ(0, 0, 0);
            if (cross_productl.IsAlmostEqualTo(zerol))
            {
                points.RemoveAt(points.Count - 1);
            }
            // The returned list is open: the edge from the last point back to the first is implied
            // rather than stored.
            return points;
        }
        #endregion
    }
}
