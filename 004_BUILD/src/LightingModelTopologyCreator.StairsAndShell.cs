/*
 * Turns Revit elements into analytical objects for the lighting model: stair runs and landings,
 * shading objects and external shell objects, plus a box solid built from a wall's geometry
 * extents. Each creator gathers faces from the element's geometry and converts them through
 * FaceToValidDirectShapeGeometry, using the material id that m_MaterialsMap holds for the object
 * type. It then asks AnalyticalObjectManager to create an object in m_Document for the target view
 * and calls SetShape; when SetShape throws, the new object is removed again through
 * AnalyticalObjectsDataBase. Walls of curtain kind are handed to
 * CreateAnalyticalWindowFromCurtainWall instead of being built as shells, and successful shading
 * and shell shapes raise FormsCount or ShellObjectsCount.
 */
#region Namespaces
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Architecture;

#endregion // Namespaces

namespace ZenveRix
{
    public partial class LightingModelTopologyCreator
    {
        /// <summary>
        /// Creates one AOT_Stair analytical object per stair run and one per landing of
        /// parentStair, each shaped only from upward-facing faces, so the result is tread and
        /// landing tops rather than risers, sides or undersides. A null parentStair does nothing.
        /// The outer try swallows any exception, so an error in one run or landing ends the method
        /// quietly and the runs and landings after it get no object.
        /// </summary>
        private void CreateAnalyticalStair(Stairs parentStair, View targetView)
        {
            try
            {
                if (parentStair != null)
                {
                    // IncludeNonVisibleObjects makes get_Geometry also return geometry that is
                    // hidden in normal display, so faces of such solids are tested too.
                    Options geomOptions = new Autodesk.Revit.DB.Options();
                    geomOptions.IncludeNonVisibleObjects = true;

                    // Runs are handled before landings; both loops share geomOptions, but each
                    // element starts with its own empty geomShape.
                    foreach (ElementId idStairRun in parentStair.GetStairsRuns())
                    {
                        List<GeometryObject> geomShape = new List<GeometryObject>();

                        StairsRun e = (StairsRun)m_Document.GetElement(idStairRun);
                        GeometryElement geomElement = e.get_Geometry(geomOptions);
                        foreach (var item in geomElement)
                        {
                            // The exact type test reads only objects whose runtime type is Solid;
                            // curves, meshes and other geometry at this level are ignored.
                            if (item.GetType() == typeof(Solid))
                            {
                                Solid s = item as Solid;
                                foreach (Face face in s.Faces)
                                {
                                    // The normal is sampled at UV (0,0), which for a planar face
                                    // is its single normal; IsAlmostEqualTo with BasisZ keeps only
                                    // faces pointing straight up within the API tolerance, e.g. a
                                    // tread with normal (0,0,1) is kept while a riser with (1,0,0)
                                    // or a soffit with (0,0,-1) is skipped.
                                    XYZ NormalVec = face.ComputeNormal(new UV(0D, 0D));

                                    if (NormalVec.IsAlmostEqualTo(XYZ.BasisZ))
                                    {
                                        geomShape.AddRange(FaceToValidDirectShapeGeometry(face, m_MaterialsMap[AnalyticalObjectType.AOT_Stair].Id));
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                            }

                            else if (item.GetType() == typeof(GeometryInstance))
                            {
                                // Family-based geometry arrives as an instance;
                                // GetInstanceGeometry returns its solids placed in model
                                // coordinates, so their faces can be mixed with direct solids in
                                // one shape. Only this one nesting level is searched.
                                GeometryInstance geometryInstance = (GeometryInstance)item;
                                GeometryElement geometryElement = geometryInstance.GetInstanceGeometry();

                                foreach (var geometryObject in geometryElement)
                                {
                                    if (geometryObject.GetType() == typeof(Solid))
                                    {
                                        Solid s = geometryObject as Solid;
                                        foreach (Face face in s.Faces)
                                        {
                                            XYZ NormalVec = face.ComputeNormal(new UV(0D, 0D));

                                            if (NormalVec.IsAlmostEqualTo(XYZ.BasisZ))
                                            {
                                                geomShape.AddRange(FaceToValidDirectShapeGeometry(face, m_MaterialsMap[AnalyticalObjectType.AOT_Stair].Id));
                                            }
                                            else
                                            {
                                                continue;
                                            }
                                        }
                                    }

                                }
                            }
                        }
                        // The object is created whether or not any upward face was found; if
                        // SetShape then throws, the catch below removes it.
                        var newAnalyticalObject = AnalyticalObjectManager.CreateAnalyticalObject(m_Document, e, AnalyticalObjectType.AOT_Stair, targetView);
                        if (newAnalyticalObject != null)
                        {
                            try
                            {
                                newAnalyticalObject.SetShape(geomShape);
                            }
                            catch (Exception)
                            {
                                // Removing by id undoes the creation above, so a run whose faces
                                // could not be set does not keep an analytical object without a
                                // shape.
                                ElementId idAnalitycalObject = newAnalyticalObject.Id;
                                AnalyticalObjectsDataBase.Remove(m_Document, idAnalitycalObject);
                            }
                        }
                    }
                    // Landings repeat the run steps exactly, including the upward-face filter and
                    // the stair material, so they end up as the same object type as runs.
                    foreach (var idStairLanding in parentStair.GetStairsLandings())
                    {
                        List<GeometryObject> geomShape = new List<GeometryObject>();

                        StairsLanding e = (StairsLanding)m_Document.GetElement(idStairLanding);
                        GeometryElement geomElement = e.get_Geometry(geomOptions);
                        foreach (var item in geomElement)
                        {
                            if (item.GetType() == typeof(Solid))
                            {
                                Solid s = item as Solid;
                                foreach (Face face in s.Faces)
                                {
                                    XYZ NormalVec = face.ComputeNormal(new UV(0D, 0D));

                                    if (NormalVec.IsAlmostEqualTo(XYZ.BasisZ))
                                    {
                                        geomShape.AddRange(FaceToValidDirectShapeGeometry(face, m_MaterialsMap[AnalyticalObjectType.AOT_Stair].Id));
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                            }


                            else if (item.GetType() == typeof(GeometryInstance))
                            {
                                GeometryInstance geometryInstance = (GeometryInstance)item;
                                GeometryElement geometryElement = geometryInstance.GetInstanceGeometry();
                                foreach (var geometryObject in geometryElement)
                                {
                                    if (geometryObject.GetType() == typeof(Solid))
                                    {
                                        Solid s = geometryObject as Solid;
                                        foreach (Face face in s.Faces)
                                        {
                                            XYZ NormalVec = face.ComputeNormal(new UV(0D, 0D));

                                            if (NormalVec.IsAlmostEqualTo(XYZ.BasisZ))
                                            {
                                                geomShape.AddRange(FaceToValidDirectShapeGeometry(face, m_MaterialsMap[AnalyticalObjectType.AOT_Stair].Id));
                                            }
                                            else
                                            {
                                                continue;
                                            }
                                        }
                                    }

                                }
                            }
                        }
                        // Same create, set and remove-on-failure sequence as for runs, one object
                        // per landing.
                        var newAnalyticalObject = AnalyticalObjectManager.CreateAnalyticalObject(m_Document, e, AnalyticalObjectType.AOT_Stair, targetView);
                        if (newAnalyticalObject != null)
                        {
                            try
                            {
                                newAnalyticalObject.SetShape(geomShape);
                            }
                            catch (Exception)
                            {
                                ElementId idAnalitycalObject = newAnalyticalObject.Id;
                                AnalyticalObjectsDataBase.Remove(m_Document, idAnalitycalObject);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds the analytical geometry of one element seen from outside. Curtain walls go to the
        /// window path in both branches. With no references the whole element becomes an
        /// AOT_ShadingObject from all its solid faces; with references only the referenced planar
        /// faces become an AOT_ExternalShellObject, unless a reference matches none of the
        /// element's top-level geometry, in which case the element's full geometry is used for the
        /// shell and the method ends.
        /// </summary>
        private void CreateAnalyticalExternalShellObject(Element parentElement,
                    HashSet<Reference> geometryReferences, View targetView)
        {
            // The exact type match limits this early exit to objects whose type is Wall; a curtain
            // wall returns here before any shape is built.
            if (typeof(Wall) == (parentElement.GetType()))
            {
                Wall localParentWall = parentElement as Wall;
                if (localParentWall.WallType.Kind == WallKind.Curtain)
                {
                    CreateAnalyticalWindowFromCurtainWall(localParentWall,targetView);
                    return;
                }
            }
            // With no references, every face of every solid counts; unlike stairs there is no
            // normal filter, so sides and bottoms are included too.
            if (geometryReferences == null)
            {
                List<GeometryObject> geomShape = new List<GeometryObject>();
                Options geomOptions = new Options();
                // ComputeReferences asks Revit to attach references to the returned geometry; the
                // faces are then converted with the shading material.
                geomOptions.ComputeReferences = true;
                foreach (var item in parentElement.get_Geometry(geomOptions))
                {
                    if (item.GetType() == typeof(Solid))
                    {
                        Solid s = item as Solid;
                        foreach (Face face in s.Faces)
                        {
                            geomShape.AddRange(FaceToValidDirectShapeGeometry(face, m_MaterialsMap[AnalyticalObjectType.AOT_ShadingObject].Id));
                        }
                    }
                    else if (item.GetType() == typeof(GeometryInstance))
                    {
                        GeometryInstance geometryInstance = (GeometryInstance)item;
                        GeometryElement geometryElement = geometryInstance.GetInstanceGeometry();

                        foreach (var geometryObject in geometryElement)
                        {
                            if (geometryObject.GetType() == typeof(Solid))
                            {
                                Solid s = geometryObject as Solid;
                                foreach (Face face in s.Faces)
                                {
                                    geomShape.AddRange(FaceToValidDirectShapeGeometry(face, m_MaterialsMap[AnalyticalObjectType.AOT_ShadingObject].Id));
                                }
                            }
                        }
                    }
                }
                // A null result ends the method with FormsCount unchanged.
                var newAnalyticalObject = AnalyticalObjectManager.CreateAnalyticalObject(m_Document,
                    parentElement, AnalyticalObjectType.AOT_ShadingObject, targetView);

                if (newAnalyticalObject == null)
                {
                    return;
                }

                // FormsCount grows only when SetShape succeeds; on failure the new object is
                // removed and not counted.
                try
                {
                    newAnalyticalObject.SetShape(geomShape);

                    FormsCount++;
                }
                catch (Exception)
                {
                    ElementId idAnalitycalObject = newAnalyticalObject.Id;
                    AnalyticalObjectsDataBase.Remove(m_Document, idAnalitycalObject);                    
                }
            }
            else
            {
                // The curtain check repeated for the reference branch; the as cast also accepts
                // types derived from Wall.
                var CurtainWallTest = parentElement as Wall;
                if (CurtainWallTest != null)
                {
                    var wallTypeKind = CurtainWallTest.WallType.Kind;
                    if (wallTypeKind == WallKind.Curtain)
                    {
                        CreateAnalyticalWindowFromCurtainWall(CurtainWallTest,targetView);
                        return;
                    }
                }

                // A HashSet, so two references resolving to the same face object add it only once.
                HashSet<GeometryObject> geomObjects = new HashSet<GeometryObject>();
                foreach (var item in geometryReferences)
                {
                    // Only surface references are used; edge, point and other reference kinds are
                    // ignored.
                    if (item.ElementReferenceType == ElementReferenceType.REFERENCE_TYPE_SURFACE)
                    {
                        GeometryObject geoObject = parentElement.GetGeometryObjectFromReference(item);
                        // Faces that are not planar, such as cylindrical faces of a curved wall,
                        // are skipped entirely and never enter the shell.
                        if (geoObject.GetType() == typeof(PlanarFace))
                        {
                            GeometryObject geoObjectToCompare = null;
                            // Looks for the referenced face among the element's top-level
                            // geometry, read with default options: a top-level PlanarFace is
                            // matched directly, while a face inside a top-level Solid records the
                            // solid itself. Matching uses the == operator on the geometry objects.
                            foreach (var element in parentElement.get_Geometry(new Options()))
                            {
                                if (element.GetType() == typeof(PlanarFace))
                                {
                                    if (element == geoObject)
                                    {
                                        geoObjectToCompare = element;
                                        break;
                                    }
                                }
                                else if (element.GetType() == typeof(Solid))
                                {
                                    foreach (Face face in ((Solid)element).Faces)
                                    {
                                        if (face == geoObject)
                                        {
                                            geoObjectToCompare = element;
                                            break;
                                        }
                                    }
                                    if (geoObjectToCompare != null) { break; }
                                }

                                // While nothing has matched, continue moves on to the next
                                // top-level object.
                                if (geoObjectToCompare == null)
                                {
                                    continue;
                                }
                            }
                            // Here no top-level face or solid matched the reference, such as a
                            // face lying only inside a GeometryInstance, which this search does
                            // not enter. The fallback builds one shell object from every top-level
                            // object of the element, unconverted and without the shell material,
                            // and then returns, so references not yet visited are not processed
                            // and faces already gathered in geomObjects are dropped.
                            if (geoObjectToCompare == null)
                            {
                                List<GeometryObject> geomObjectsList = new List<GeometryObject>();
                                // Add geometry objects of parent.
                                foreach (var element in parentElement.get_Geometry(new Options()))
                                {
                                    geomObjectsList.Add(element);
                                }
                                // Create shape

                                var newAnalytialObject = AnalyticalObjectManager.CreateAnalyticalObject(m_Document, parentElement,
                                    AnalyticalObjectType.AOT_ExternalShellObject, targetView);
                                // A null object also returns, so the remaining references are
                                // skipped here as well.
                                if (newAnalytialObject == null)
                                {
                                    return;
                                }
                                else
                                {
                                    try
                                    {
                                        newAnalytialObject.SetShape(geomObjectsList);
                                        ShellObjectsCount++;
                                    }
                                    catch (Exception)
                                    {
                                        ElementId idAnalitycalObject = newAnalytialObject.Id;
                                        AnalyticalObjectsDataBase.Remove(m_Document, idAnalitycalObject);
                                    }
                                    // The return runs after success and after removal alike,
                                    // ending the method with this single fallback object.
                                    return;
                                }
                            }

                            // Reached only for matched references; the face stored is the one
                            // obtained from the reference, not the matched solid.
                            if (geoObject != null)
                            {
                                if (geoObject.GetType() == typeof(PlanarFace))
                                {
                                    geomObjects.Add(geoObject);
                                }
                            }
                        }
                    }
                }
                // With no usable planar faces, no shell object is created and no counter changes.
                if (geomObjects.Count > 0)
                {
                    List<GeometryObject> geomShape = new List<GeometryObject>();
                    // The try covers the whole loop, so if converting one face throws, the faces
                    // after it are skipped while those already converted stay in geomShape.
                    try
                    {
                        foreach (Face face in geomObjects)
                        {
                            geomShape.AddRange(FaceToValidDirectShapeGeometry(face, m_MaterialsMap[AnalyticalObjectType.AOT_ExternalShellObject].Id));
                        }
                    }
                    catch (Exception)
                    {
                    }
                    
                    // Checking the converted list rather than geomObjects avoids creating an
                    // object when every conversion failed or produced nothing.
                    if (geomShape.Count > 0)
                    {
                        var newAnalyticalObject = AnalyticalObjectManager.CreateAnalyticalObject(m_Document, parentElement, AnalyticalObjectType.AOT_ExternalShellObject, targetView);
                        if (newAnalyticalObject != null)
                        {
                            try
                            {
                                newAnalyticalObject.SetShape(geomShape);
                                ShellObjectsCount++;
                            }
                            catch (Exception)
                            {
                                ElementId idAnalitycalObject = newAnalyticalObject.Id;
                                AnalyticalObjectsDataBase.Remove(m_Document, idAnalitycalObject);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a box solid spanning the wall's geometry extents: the corners from GetMinMax
        /// give a rectangle at the lowest Z, which is extruded upward by the height. For min
        /// (0,0,0) and max (10,0.5,4) the base is a 10 by 0.5 rectangle at Z 0, extruded 4 upward.
        /// A null wall, null geometry, null extents or a height of zero or less give null.
        /// </summary>
        private Solid GetCurtainWallFrame(Wall wall)
        {
            if (wall == null) return null;
            
            var opt = new Options();
            var geo = wall.get_Geometry(opt);
            if (geo == null) return null;

            // The tuple is read with Item1 as the lower corner and Item2 as the upper one; the
            // height and the rectangle both rely on that order.
            var t_minmax = GetMinMax(geo);
            if (t_minmax == null) return null;
            var t = t_minmax.Item1;
            var t2 = t_minmax.Item2;
            var wallHeight = t2.Z-t.Z;
            
            if (wallHeight <= 0) return null;
            
            // The four corners run counterclockwise seen from above when Item2 exceeds Item1 in X
            // and Y, and all sit at the lowest Z so the extrusion covers the full height. Each
            // side needs a nonzero length, since Line.CreateBound rejects points closer than the
            // tolerance.
            var point1 = new XYZ(t.X, t.Y, t.Z);
            var point2 = new XYZ(t2.X, t.Y, t.Z);
            var point3 = new XYZ(t2.X, t2.Y, t.Z);
            var point4 = new XYZ(t.X, t2.Y, t.Z);

            var frame = new Curve[] { Line.CreateBound(point1, point2),
                Line.CreateBound(point2, point3),
                Line.CreateBound(point3, point4),
                Line.CreateBound(point4, point1) };
            
            // CurveLoop.Create needs the curves joined end to start in order, which the array
            // keeps, closing back at point1.
            var frameLoopList = new List<Curve>(frame);

            var frameLoop = new CurveLoop[]{
                CurveLoop.Create(frameLoopList) };

            // Extruding along BasisZ by wallHeight turns the closed base loop into a solid
            // reaching from the lowest to the highest Z of the wall geometry; since the box is
            // axis-aligned, a wall at an angle to X and Y yields a box larger than the wall
            // itself.
            return Autodesk.Revit.DB.GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop>(frameLoop), XYZ.BasisZ, wallHeight);


        }
    }
}
