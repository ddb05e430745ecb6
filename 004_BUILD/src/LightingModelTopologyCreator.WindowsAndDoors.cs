/*
 * Builds analytical DirectShape elements for wall-hosted windows, curtain walls and doors, each
 * split into a glass or door-panel part and a frame part. Three of the four methods first search
 * the element's solids, including solids nested in geometry instances, for a face pointing along
 * the wall's orientation, and stop if none is found. Frame and panel geometry comes from helper
 * solids (GetWindowFrame, GetCurtainWallFrame, GetDoorPanel). Their faces are sorted by how each
 * normal relates to the wall orientation, then converted through FaceToValidDirectShapeGeometry
 * with a material taken from m_MaterialsMap. Shapes are created through AnalyticalObjectManager
 * and removed through AnalyticalObjectsDataBase when filling them throws.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ZenveRix.Analysis;

namespace ZenveRix
{
    public partial class LightingModelTopologyCreator
    {
        /// <summary>
        /// Creates a frame shape and a glass shape for a wall-hosted window. The frame gets the
        /// faces of the GetWindowFrame solid that do not point along the wall orientation, and the
        /// glass gets whatever GeometryAnalyzer returns for the window.
        /// </summary>
        private void CreateAnalyticalWindow(FamilyInstance parentWindow, View targetView)
        {
            if (parentWindow != null && parentWindow.Host != null)
            {
                // GetType() == typeof(Wall) matches only the exact Wall class, not a subclass. The
                // host's type element must also resolve in m_Document; otherwise nothing is
                // created.
                if (parentWindow.Host.GetType() == typeof(Wall) && m_Document.GetElement(parentWindow.Host.GetTypeId()) != null)
                {
                    // Acts as the gate at the check below: if no solid face points the same way as
                    // the wall, no shapes are created.
                    Face maxSizedFace = null; // take the biggest face
                    Options opti = new Options();
                    // Asks for geometry that is hidden in views as well, so hidden family solids
                    // are also searched.
                    opti.IncludeNonVisibleObjects = true;
                    foreach (GeometryObject geomObj in parentWindow.get_Geometry(opti))
                    {
                        Solid solid = null;
                        // Compares the exact runtime type name, so only objects whose class is
                        // named Solid take this branch; GeometryInstance objects are unpacked in
                        // the branch below.
                        if (geomObj.GetType().Name == "Solid")
                        {
                            solid = (Solid)geomObj;
                            foreach (Face face in solid.Faces)
                            {
                                // The normal is sampled at UV (0,0), which for a planar face is
                                // its single normal. IsAlmostEqualTo compares within a tolerance,
                                // so a face pointing opposite the wall (normal equal to the
                                // negated Orientation) is skipped.
                                XYZ faceNormal = face.ComputeNormal(new UV());
                                if (parentWindow.Host.GetType() == typeof(Wall))
                                {
                                    XYZ wallNormal = ((Wall)parentWindow.Host).Orientation;
                                    if (!faceNormal.IsAlmostEqualTo(wallNormal)) continue;
                                }
                                // The strict greater-than keeps the first of two faces with equal
                                // area.
                                if (maxSizedFace == null || face.Area > maxSizedFace.Area) maxSizedFace = face;
                            }
                        }
                        else if (geomObj.GetType().Name == "GeometryInstance")
                        {
                            GeometryInstance instance = (GeometryInstance)geomObj;
                            // GetInstanceGeometry returns the nested solids transformed into model
                            // coordinates, so their normals compare against the wall orientation
                            // in the same frame.
                            GeometryElement instanceGeometryElement = instance.GetInstanceGeometry();
                            foreach (GeometryObject geomeObj in instanceGeometryElement)
                                if (geomeObj.GetType().Name == "Solid")
                                {
                                    solid = (Solid)geomeObj;
                                    foreach (Face face in solid.Faces)
                                    {
                                        XYZ faceNormal = face.ComputeNormal(new UV());
                                        if (parentWindow.Host.GetType() == typeof(Wall))
                                        {
                                            XYZ wallNormal = ((Wall)parentWindow.Host).Orientation;
                                            if (!faceNormal.IsAlmostEqualTo(wallNormal)) continue;
                                        }
                                        if (maxSizedFace == null || face.Area > maxSizedFace.Area) maxSizedFace = face;
                                    }
                                }
                        }

                    }
                    if (maxSizedFace != null)
                    {
                        Solid frameSolid = GetWindowFrame(parentWindow);
                        // Both shapes are created before any geometry is built, and the rest runs
                        // only when both creation calls returned an element.
                        DirectShape frameDirectShape = AnalyticalObjectManager.CreateAnalyticalObject(m_Document, parentWindow, AnalyticalObjectType.AOT_WindowFrame, targetView);
                        DirectShape glassDirectShape = AnalyticalObjectManager.CreateAnalyticalObject(m_Document, parentWindow, AnalyticalObjectType.AOT_Window, targetView);
                        if (glassDirectShape != null && frameDirectShape != null)
                        {
                            try
                            {
                                var geometryElementResult = new List<GeometryObject>();
                                var geometryList = new List<GeometryObject>();
                                // Frame faces that do not point along the wall orientation become
                                // frame geometry with the frame material. For example, the frame's
                                // side faces and its face toward the other side of the wall
                                // (normal equal to the negated Orientation) land in
                                // geometryElementResult.
                                foreach (Face face in frameSolid.Faces)
                                {
                                    XYZ geomNormal = face.ComputeNormal(new UV());
                                    if (parentWindow.Host.GetType() == typeof(Wall))
                                    {
                                        XYZ wallNormal = ((Wall)parentWindow.Host).Orientation;
                                        if (!geomNormal.IsAlmostEqualTo(wallNormal))
                                            geometryElementResult.AddRange(FaceToValidDirectShapeGeometry(face, m_MaterialsMap[AnalyticalObjectType.AOT_WindowFrame].Id));
                                        else
                                            geometryList.AddRange(FaceToValidDirectShapeGeometry(face, m_MaterialsMap[AnalyticalObjectType.AOT_Window].Id));
                                    }
                                }
                                // geometryList is reassigned here, so the glass shape receives
                                // only what GeometryAnalyzer returns for the window; a null or
                                // empty result leaves the glass shape without a shape.
                                geometryList = Analysis.GeometryAnalyzer.GetGlassGeometryFromWindow(m_Document, parentWindow);
                                if (geometryList != null && geometryList.Count > 0)
                                    glassDirectShape.SetShape(geometryList);
                                // The frame shape is set even when no frame faces were collected.
                                frameDirectShape.SetShape(geometryElementResult);
                            }
                            catch (Exception)
                            {
                                // Any exception inside the try, whether from building face
                                // geometry or from SetShape, removes both shapes so no half-filled
                                // pair is left.
                                AnalyticalObjectsDataBase.Remove(m_Document, glassDirectShape.Id);
                                AnalyticalObjectsDataBase.Remove(m_Document, frameDirectShape.Id);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates glass and frame shapes for a curtain wall treated as a single window. The glass
        /// is the wall's largest face pointing along its orientation, and the frame is the side
        /// faces of the GetCurtainWallFrame solid.
        /// </summary>
        private void CreateAnalyticalWindowFromCurtainWall(Wall parentWall, View targetView)
        {
            if (parentWall != null)
            {
                Face maxSizedFace = null; // take the biggest face
                // Read once and used both in the face search and when sorting the frame faces.
                XYZ wallNormal = parentWall.Orientation;
                Options opti = new Options();
                opti.IncludeNonVisibleObjects = true;
                // The same largest-face search as for windows, but over the wall's own geometry.
                foreach (GeometryObject geomObj in parentWall.get_Geometry(opti))
                {
                    Solid solid = null;
                    if (geomObj.GetType().Name == "Solid")
                    {
                        solid = (Solid)geomObj;
                        foreach (Face face in solid.Faces)
                        {
                            XYZ faceNormal = face.ComputeNormal(new UV());
                            if (!faceNormal.IsAlmostEqualTo(wallNormal)) continue;
                            if (maxSizedFace == null || face.Area > maxSizedFace.Area) maxSizedFace = face;
                        }
                    }
                    else if (geomObj.GetType().Name == "GeometryInstance")
                    {
                        GeometryInstance instance = (GeometryInstance)geomObj;
                        GeometryElement instanceGeometryElement = instance.GetInstanceGeometry();
                        foreach (GeometryObject geomeObj in instanceGeometryElement)
                            if (geomeObj.GetType().Name == "Solid")
                            {
                                solid = (Solid)geomeObj;
                                foreach (Face face in solid.Faces)
                                {
                                    XYZ faceNormal = face.ComputeNormal(new UV());
                                    if (!faceNormal.IsAlmostEqualTo(wallNormal)) continue;
                                    if (maxSizedFace == null || face.Area > maxSizedFace.Area) maxSizedFace = face;
                                }
                            }
                    }

                }
                // Unlike the window method, here the largest face found becomes the glass geometry
                // itself.
                if (maxSizedFace != null)
                {
                    DirectShape glassDirectShape = AnalyticalObjectManager.CreateAnalyticalObject(m_Document, parentWall, AnalyticalObjectType.AOT_Window, targetView);
                    if (glassDirectShape != null)
                    {
                        // Glass and frame are filled in separate try blocks, so a failure in one
                        // removes only that shape and the other is still attempted.
                        try
                        {
                            glassDirectShape.SetShape(FaceToValidDirectShapeGeometry(maxSizedFace, m_MaterialsMap[AnalyticalObjectType.AOT_Window].Id));
                        }
                        catch (Exception)
                        {
                            // if get exception, remove the shape
                            ElementId idToRemove = glassDirectShape.Id;
                            AnalyticalObjectsDataBase.Remove(m_Document, idToRemove); 
                        }
                    }

                    DirectShape frameDirectShape = AnalyticalObjectManager.CreateAnalyticalObject(m_Document, parentWall, AnalyticalObjectType.AOT_WindowFrame, targetView);
                    if (frameDirectShape != null)
                    {
                        try
                        {
                            var geometryList = new List<GeometryObject>();
                            Solid frameSolid = GetCurtainWallFrame(parentWall);
                            foreach (Face face in frameSolid.Faces)
                            {
                                XYZ geomNormal = face.ComputeNormal(new UV());
                                // Keeps only faces whose normal is neither the wall orientation
                                // nor its negation. For a wall with orientation (0,1,0), faces
                                // with normals (0,1,0) or (0,-1,0) are skipped, while faces with
                                // (1,0,0) or (0,0,1) become frame geometry.
                                if (!geomNormal.IsAlmostEqualTo(wallNormal) && !geomNormal.IsAlmostEqualTo(wallNormal.Negate()))
                                {
                                    geometryList.AddRange(FaceToValidDirectShapeGeometry(face, m_MaterialsMap[AnalyticalObjectType.AOT_WindowFrame].Id));
                                }
                                else
                                    continue;
                                
                            }
                            // Set even when the list is empty; an exception from
                            // GetCurtainWallFrame, the face loop or SetShape removes only this
                            // frame shape.
                            frameDirectShape.SetShape(geometryList);
                        }
                        catch (Exception)
                        {
                            // if get exception, remove the shape
                            ElementId idToRemove = frameDirectShape.Id;
                            AnalyticalObjectsDataBase.Remove(m_Document, idToRemove);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates door panel and door frame shapes from a geometry list supplied by the caller.
        /// Unlike the other methods, it does no face search and creates each shape only once
        /// geometry exists for it. Both shapes are tagged with an IsExternal flag, and each panel
        /// created is counted in DoorsCount.
        /// </summary>
        private void CreateAnalyticalDoor(FamilyInstance parentDoor, List<GeometryObject> doorGeometry, View targetView)
        {
            if (parentDoor != null && parentDoor.Host != null)
            {
                // Besides the exact Wall host and the resolvable host type, the supplied
                // doorGeometry must be non-null.
                if (parentDoor.Host.GetType() == typeof(Wall) && doorGeometry != null && m_Document.GetElement(parentDoor.Host.GetTypeId()) != null)
                {                   
                    // Called before the try, so an exception thrown by GetWindowFrame itself
                    // reaches the caller instead of the catch below.
                    Solid doorFrame = GetWindowFrame(parentDoor);
                    // Both ids start as InvalidElementId and change only once the matching shape
                    // exists, so the catch can pass both to Remove whether or not each shape was
                    // created.
                    ElementId id = ElementId.InvalidElementId;
                    ElementId idDoorPanel = ElementId.InvalidElementId;

                    // Doors are treated as external unless both FromRoom and ToRoom are set.
                    bool doorIsExternal;
                    // FromRoom and ToRoom on a family instance refer to the rooms in the project's
                    // last phase.
                    if (parentDoor.FromRoom != null && parentDoor.ToRoom != null)
                        doorIsExternal = false;
                    else
                        doorIsExternal = true;

                    // Door frame geometry
                    try
                    {
                        var geometryList = new List<GeometryObject>();
                        // Frame faces are kept only when their normal is neither the wall
                        // orientation nor its negation, so the two faces lying in the wall's plane
                        // are dropped and the sides remain.
                        foreach (Face face in doorFrame.Faces)
                        {
                            XYZ geomNormal = face.ComputeNormal(new UV());
                            if (parentDoor.Host.GetType() == typeof(Wall))
                            {
                                XYZ wallNormal = ((Wall)parentDoor.Host).Orientation;
                                if (!geomNormal.IsAlmostEqualTo(wallNormal) && !geomNormal.Negate().IsAlmostEqualTo(wallNormal))
                                    geometryList.AddRange(FaceToValidDirectShapeGeometry(face, m_MaterialsMap[AnalyticalObjectType.AOT_DoorFrame].Id));
                            }
                        }

                        // Door panel geometry
                        var geomtryListResult = new List<GeometryObject>();
                        // GetDoorPanel works from the supplied doorGeometry; a null result leaves
                        // the panel list empty, so no panel shape is created.
                        Solid doorPanel = GetDoorPanel(parentDoor, doorGeometry);

                        if (doorPanel != null)
                        {
                            // Only panel faces pointing exactly along the wall orientation are
                            // kept; the face on the opposite side and the edge faces are ignored.
                            foreach (Face face in doorPanel.Faces)
                            {
                                XYZ geomNormal = face.ComputeNormal(new UV());
                                if (parentDoor.Host.GetType() == typeof(Wall))
                                {
                                    XYZ hostWallNormal = ((Wall)parentDoor.Host).Orientation;
                                    if (geomNormal.IsAlmostEqualTo(hostWallNormal))
                                        geomtryListResult.AddRange(FaceToValidDirectShapeGeometry(face, m_MaterialsMap[AnalyticalObjectType.AOT_Door].Id));
                                }
                            }
                        }

                        // Door panel
                        if (geomtryListResult != null && geomtryListResult.Count > 0)
                        {
                            DirectShape doorPanelShape = AnalyticalObjectManager.CreateAnalyticalObject(m_Document, parentDoor, AnalyticalObjectType.AOT_Door, targetView);
                            // The id is stored before SetShape, so that if SetShape or
                            // SetBoolProperty throws, the catch can still remove this shape.
                            idDoorPanel = doorPanelShape.Id;
                            doorPanelShape.SetShape(geomtryListResult);
                            AnalyticalObjectEntityManager.SetBoolProperty(doorPanelShape, "IsExternal", doorIsExternal);
                            // DoorsCount increases only after the panel's shape and flag were set
                            // without an exception.
                            DoorsCount++;
                        }

                        // Door Frame
                        if (geometryList != null && geometryList.Count > 0)
                        {
                            DirectShape frameDirectShape = AnalyticalObjectManager.CreateAnalyticalObject(m_Document, parentDoor, AnalyticalObjectType.AOT_DoorFrame, targetView);
                
                            id = frameDirectShape.Id;
                            frameDirectShape.SetShape(geometryList);
                            AnalyticalObjectEntityManager.SetBoolProperty(frameDirectShape, "IsExternal", doorIsExternal);
                        }


                    }
                    catch (Exception)
                    {
                        // if get exception remove the shapes
                        AnalyticalObjectsDataBase.Remove(m_Document, idDoorPanel);
                        // Removal runs for both ids; an id still at InvalidElementId belongs to a
                        // shape that was never created.
                        AnalyticalObjectsDataBase.Remove(m_Document, id);
                    }
                }
            }
        }

        /// <summary>
        /// Creates door and frame shapes for a wall-hosted door from its own geometry, using the
        /// GetWindowFrame solid for both parts. Faces along the wall orientation become the door,
        /// faces opposite to it are dropped, and the remaining faces form the frame.
        /// </summary>
        private void CreateAnalyticalDoor(FamilyInstance parentDoor, View targetView)
        {
            if (parentDoor != null && parentDoor.Host != null)
            {
                if (parentDoor.Host.GetType() == typeof(Wall) && m_Document.GetElement(parentDoor.Host.GetTypeId()) != null)
                {
                    Face maxSizedFace = null; // door will take biggest face
                    Options opti = new Options();
                    opti.IncludeNonVisibleObjects = true;
                    foreach (GeometryObject geomObj in parentDoor.get_Geometry(opti))
                    {
                        Solid solid = null;
                        if (geomObj.GetType().Name == "Solid")
                        {
                            solid = (Solid)geomObj;
                            foreach (Face face in solid.Faces)
                            {
                                XYZ faceNormal = face.ComputeNormal(new UV());
                                if (parentDoor.Host.GetType() == typeof(Wall))
                                {
                                    XYZ wallNormal = ((Wall)parentDoor.Host).Orientation;
                                    if (!faceNormal.IsAlmostEqualTo(wallNormal)) continue;
                                }
                                if (maxSizedFace == null || face.Area > maxSizedFace.Area) maxSizedFace = face;
                            }
                        }
                        else if (geomObj.GetType().Name == "GeometryInstance")
                        {
                            GeometryInstance instance = (GeometryInstance)geomObj;
                            GeometryElement instanceGeometryElement = instance.GetInstanceGeometry();
                            foreach (GeometryObject geomeObj in instanceGeometryElement)
                                if (geomeObj.GetType().Name == "Solid")
                                {
                                    solid = (Solid)geomeObj;
                                    foreach (Face face in solid.Faces)
                                    {
                                        XYZ faceNormal = face.ComputeNormal(new UV());
                                        if (parentDoor.Host.GetType() == typeof(Wall))
                                        {
                                            XYZ wallNormal = ((Wall)parentDoor.Host).Orientation;
                                            if (!faceNormal.IsAlmostEqualTo(wallNormal)) continue;
                                        }
                                        if (maxSizedFace == null || face.Area > maxSizedFace.Area) maxSizedFace = face;
                                    }
                                }
                        }

                    }
                    if (maxSizedFace != null)
                    {
                        // Both shapes are created after the face search succeeds and before any
                        // geometry is built.
                        DirectShape doorDirectShape = AnalyticalObjectManager.CreateAnalyticalObject(m_Document, parentDoor, AnalyticalObjectType.AOT_Door, targetView);
                        DirectShape frameDirectShape = AnalyticalObjectManager.CreateAnalyticalObject(m_Document, parentDoor, AnalyticalObjectType.AOT_DoorFrame, targetView);
                        // Geometry for the door shape is assigned only inside the frame loop, so
                        // it is filled only when the frame shape exists.
                        if (frameDirectShape != null)
                        {
                            try
                            {
                                var geometryList = new List<GeometryObject>();
                                Solid doorFrame = GetWindowFrame(parentDoor);
                                foreach (Face face in doorFrame.Faces)
                                {
                                    XYZ geomNormal = face.ComputeNormal(new UV());
                                    if (parentDoor.Host.GetType() == typeof(Wall))
                                    {
                                        XYZ wallNormal = ((Wall)parentDoor.Host).Orientation;
                                        // Each face pointing along the wall orientation replaces
                                        // the door shape set from an earlier such face, because
                                        // SetShape sets the whole shape, so the door ends up with
                                        // the last matching face.
                                        if (geomNormal.IsAlmostEqualTo(wallNormal))
                                        {
                                            if (doorDirectShape != null)
                                            {
                                                try
                                                {
                                                    // A failure here removes only the door shape; its
                                                    // own try keeps the frame loop running.
                                                    doorDirectShape.SetShape(FaceToValidDirectShapeGeometry(face, m_MaterialsMap[AnalyticalObjectType.AOT_Door].Id));
                                                }
                                                catch (Exception)
                                                {
                                                    // if get exeption remove the shape
                                                    ElementId idToRemove = doorDirectShape.Id;
                                                    AnalyticalObjectsDataBase.Remove(m_Document, idToRemove);
                                                }
                                                // This continue sits inside the null check, so when
                                                // doorDirectShape is null the matching face falls
                                                // through and is added to the frame geometry
                                                // instead.
                                                continue;
                                            }
                                        }
                                        else if (geomNormal.IsAlmostEqualTo(wallNormal.Negate()))
                                        {
                                            // Faces pointing opposite the wall orientation belong
                                            // to neither shape.
                                            continue;
                                        }                 
                                    }
                                    // Reached by faces across the door's thickness, and by faces
                                    // along the wall orientation when no door shape exists.
                                    geometryList.AddRange(FaceToValidDirectShapeGeometry(face, m_MaterialsMap[AnalyticalObjectType.AOT_DoorFrame].Id));
                                    
                                }
                                // Set even when the list is empty.
                                frameDirectShape.SetShape(geometryList);
                            }
                            catch (Exception)
                            {
                                // if get exeption remove the shape
                                ElementId idToRemove = frameDirectShape.Id;
                                // This catch removes only the frame shape; a door shape that was
                                // already filled stays in the document.
                                AnalyticalObjectsDataBase.Remove(m_Document, idToRemove);
                            }
                        }
                    }
                }
            }
        }
    }
}
