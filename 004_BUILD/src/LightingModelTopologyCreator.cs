using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using System.Collections.Generic;
using System.IO;
using System;
using System.Linq;

namespace ZenveRix
{
    /// <summary>
    /// Creates the lighting model analytical topology based on the arquitectural elements Revit's model
    /// </summary>
    public partial class LightingModelTopologyCreator
    {

        private int m_MaxRoomsCount;
        private int m_MaxDoorsCount;
        private int m_MaxWindowsCount;
        private int m_MaxShellObjectsCount;
        private int m_MaxFormsCount;
        private int m_RoomsCount;
        private int m_DoorsCount;
        private int m_WindowsCount;
        private int m_ShellObjectsCount;
        private int m_FormsCount;


        /// <summary>
        /// Maximum number of rooms to be created. Less than 0 to create all possible instances
        /// </summary>
        public int MaxRoomsCount
        {
            get { return m_MaxRoomsCount; }
            set { m_MaxRoomsCount = value; }
        }

        /// <summary>
        /// Maximum number of doors to be created. Less than 0 to create all possible instances
        /// </summary>
        public int MaxDoorsCount
        {
            get { return m_MaxDoorsCount; }
            set { m_MaxDoorsCount = value; }
        }

        /// <summary>
        /// Maximum number of windows to be created. Less than 0 to create all possible instances
        /// </summary>
        public int MaxWindowsCount
        {
            get { return m_MaxWindowsCount; }
            set { m_MaxWindowsCount = value; }
        }

        /// <summary>
        /// Maximum number of shell object to be created. Less than 0 to create all possible instances
        /// </summary>
        public int MaxShellObjectsCount
        {
            get { return m_MaxShellObjectsCount; }
            set { m_MaxShellObjectsCount = value; }
        }

        /// <summary>
        /// Maximum number of forms objects to be created. Less than 0 to create all possible instances
        /// </summary>
        public int MaxFormsCount
        {
            get { return m_MaxFormsCount; }
            set { m_MaxFormsCount = value; }
        }

        /// <summary>
        /// Number of created room shapes
        /// </summary>
        private int RoomsCount
        {
            get { return m_RoomsCount; }
            set { m_RoomsCount = value; }
        }

        /// <summary>
        /// Number of created door shapes
        /// </summary>
        private int DoorsCount
        {
            get { return m_DoorsCount; }
            set { m_DoorsCount = value; }
        }

        /// <summary>
        /// Number of created windows shapes
        /// </summary>
        private int WindowsCount
        {
            get { return m_WindowsCount; }
            set { m_WindowsCount = value; }
        }

        /// <summary>
        /// Number of created luminaries shapes
        /// </summary>
        private int ShellObjectsCount
        {
            get { return m_ShellObjectsCount; }
            set { m_ShellObjectsCount = value; }
        }

        /// <summary>
        /// Number of created forms shapes
        /// </summary>
        private int FormsCount
        {
            get { return m_FormsCount; }
            set { m_FormsCount = value; }
        }

        private Document m_Document;
        private List<SpatialElement> m_Rooms;
        private List<FamilyInstance> m_Doors;
        private List<FamilyInstance> m_Windows;
        private List<Stairs> m_Stairs;
        private ElementId m_SolidPatternId;

        private Dictionary<ElementId, HashSet<Reference>> m_ExternalShellObjects;
        private Dictionary<AnalyticalObjectType,Autodesk.Revit.DB.Material> m_MaterialsMap;
        private Dictionary<string ,ElementId> m_ExistingAbstractMaterials;
        private Dictionary<AnalyticalObjectType, Tuple<Autodesk.Revit.DB.Color, int>> m_TypeColorsMap;
        private bool m_OpenShellAsSolid;
        private AnalyticalModelType m_Type;

        /// <summary>
        /// Indicates if the windows for the solar model should be created as solids (for shading calculations) or only the window panes.
        /// </summary>
        public bool OpenShellAsSolid
        {
            set { m_OpenShellAsSolid = value; }
            get { return m_OpenShellAsSolid; }
        }

        /// <summary>
        /// Type of signature of the created geometry instances
        /// </summary>
        public AnalyticalModelType Type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        /// <summary>
        /// Constructor of the creator
        /// </summary>
        /// <param name="document"></param>
        public LightingModelTopologyCreator(Document document)
        {
            this.m_Document = document;
            m_Rooms = null;
            m_Doors = null;
            m_Windows = null;
            m_Stairs = null;
            m_SolidPatternId = null;
            m_ExternalShellObjects = null;
            m_MaterialsMap = null;
            m_ExistingAbstractMaterials = null;
            m_TypeColorsMap = null;

            m_Type = AnalyticalModelType.AMT_SpacePlaning;

            m_RoomsCount = 0;
            m_DoorsCount = 0;
            m_WindowsCount = 0;
            m_ShellObjectsCount = 0;
            m_FormsCount = 0;
            // A negative maximum means no limit on the number of instances created.
            m_MaxRoomsCount = -1;
            m_MaxDoorsCount = -1;
            m_MaxWindowsCount = -1;
            m_MaxShellObjectsCount = -1;
            m_MaxFormsCount = -1;
            m_OpenShellAsSolid = true;

            // Set initial topology creation parameters
            CreateTypeColorsMap();

            // Create an internal database of materials to be used when creating the topology
            CreateMaterialsMap();

            this.m_SolidPatternId = ElementId.InvalidElementId;

            // The first solid fill pattern found is kept. If the document has none,
            // m_SolidPatternId stays InvalidElementId.
            foreach(FillPatternElement fillPattern in new FilteredElementCollector(m_Document).OfClass(typeof(FillPatternElement)).ToElements())
            {
                if (fillPattern.GetFillPattern().IsSolidFill == true)
                {
                    m_SolidPatternId = fillPattern.Id;
                    break;
                }
            }
            
        }

        /// <summary>
        /// Applies a material to one element
        /// </summary>
        /// <param name="element"></param>
        public void ApplyMaterial(Element element)
        {
            Autodesk.Revit.DB.Options options = new Autodesk.Revit.DB.Options();
            GeometryElement geometry = element.get_Geometry(options);

            if (geometry != null)
            {
                ApplyMaterialToGeometry(element, geometry);
            }
        }

        /// <summary>
        /// Recursive geometry material application.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="geometry"></param>
        private void ApplyMaterialToGeometry(Element element, GeometryElement geometry)
        {

            // The element must be a DirectShape, or the cast throws. Its stored object type
            // selects which material from m_MaterialsMap is painted.
            AnalyticalObjectType type = (AnalyticalObjectType)AnalyticalObjectEntityManager.GetObjectType((DirectShape)element);

            foreach(GeometryObject geometryObject in geometry)
            {
                if (geometryObject.GetType() == typeof(Solid))
                {
                    foreach (Autodesk.Revit.DB.Face face in ((Solid)geometryObject).Faces)
                    {
                        // render face
                        try
                        {
                            // A face that cannot be painted, or a type with no material, is
                            // skipped so the remaining faces are still painted.
                            m_Document.Paint(element.Id, face, m_MaterialsMap[type].Id);
                        }
                        catch (Exception)
                        { }
                    }
                }
                else if (geometryObject.GetType() == typeof(Autodesk.Revit.DB.Face) || geometryObject.GetType().BaseType == typeof(Autodesk.Revit.DB.Face))
                {
                    // render face
                    try
                    {
                        m_Document.Paint(element.Id, (Autodesk.Revit.DB.Face)geometryObject, m_MaterialsMap[type].Id);
                    }
                    catch (Exception)
                    { }
                }
                else if (geometryObject.GetType() == typeof(GeometryInstance))
                {
                    GeometryInstance instance = (GeometryInstance)geometryObject;
                    // Nested instance geometry is painted recursively, using the same element id
                    // and the same material.
                    ApplyMaterialToGeometry(element, instance.GetInstanceGeometry());
                }
                else
                {
                    // Curves, points, meshes and other non-face geometry are left unpainted.
                    continue;
                }
               
            }
        }

        /// <summary>
        /// Creates a dictionary with the colors to be associated to the created materials
        /// for the lighting analysis.
        /// </summary>
        private void CreateTypeColorsMap()
        {
            m_TypeColorsMap = new Dictionary<AnalyticalObjectType, Tuple<Autodesk.Revit.DB.Color, int>>();

            // Each entry holds the material color and its transparency percentage. Rooms use 20 so
            // the floor shape stays more opaque than the 50 used for every other type.
            m_TypeColorsMap.Add(AnalyticalObjectType.AOT_None, Tuple.Create(new Autodesk.Revit.DB.Color(0x80, 0x80, 0x80), 50));
            m_TypeColorsMap.Add(AnalyticalObjectType.AOT_Room, Tuple.Create(new Autodesk.Revit.DB.Color(0xFF, 0x00, 0x00), 20));
            m_TypeColorsMap.Add(AnalyticalObjectType.AOT_RoomShell, Tuple.Create(new Autodesk.Revit.DB.Color(0xFF, 0xc8, 0xc8), 50));
            m_TypeColorsMap.Add(AnalyticalObjectType.AOT_Door, Tuple.Create(new Autodesk.Revit.DB.Color(0x00, 0xc8, 0x00), 50));

            m_TypeColorsMap.Add(AnalyticalObjectType.AOT_Window, Tuple.Create(new Autodesk.Revit.DB.Color(0x00, 0x64, 0xc8), 50));
            m_TypeColorsMap.Add(AnalyticalObjectType.AOT_DoorFrame, Tuple.Create(new Autodesk.Revit.DB.Color(0xFF, 0xFF, 0x00), 50));
            m_TypeColorsMap.Add(AnalyticalObjectType.AOT_WindowFrame, Tuple.Create(new Autodesk.Revit.DB.Color(0xFF, 0xFF, 0x00), 50));

            m_TypeColorsMap.Add(AnalyticalObjectType.AOT_Stair, Tuple.Create(new Autodesk.Revit.DB.Color(0xFF, 0x80, 0xFF), 50));

            m_TypeColorsMap.Add(AnalyticalObjectType.AOT_ExternalShellObject, Tuple.Create(new Autodesk.Revit.DB.Color(0x8B, 0x45, 0x13), 50));
            m_TypeColorsMap.Add(AnalyticalObjectType.AOT_ShadingObject, Tuple.Create(new Autodesk.Revit.DB.Color(0x80, 0x80, 0x80), 50));
            m_TypeColorsMap.Add(AnalyticalObjectType.AOT_Other, Tuple.Create(new Autodesk.Revit.DB.Color(0x80, 0x80, 0x80), 50));
        }

        /// <summary>
        /// Creates a database of materials to be used when rendering the lighting topology model
        /// </summary>
        private void CreateMaterialsMap()
        {
            m_MaterialsMap = new Dictionary<AnalyticalObjectType, Autodesk.Revit.DB.Material>();
            m_ExistingAbstractMaterials = new Dictionary<string, ElementId>();

            foreach (Element element in new FilteredElementCollector(m_Document).OfClass(typeof(Autodesk.Revit.DB.Material)).WhereElementIsNotElementType().ToElements())
            {
                // Abstract materials that already exist are collected so CreateMaterial reuses
                // them by exact name. Repeated runs on the same document therefore do not create a
                // new copy of each material.
                if (element.Name.Contains("Alviria.Abstract"))
                {
                    m_ExistingAbstractMaterials.Add(element.Name, element.Id);
                }
            }

            // Material creation needs an open transaction. Because this one is started here from
            // the constructor, the creator cannot be built while another transaction is active on
            // the document.
            using (Transaction trans = new Transaction(m_Document, "ALVIRIA:Material creation"))
            {
                trans.Start();

                CreateMaterial(AnalyticalObjectType.AOT_None, "Alviria.Abstract.None");
                CreateMaterial(AnalyticalObjectType.AOT_Room, "Alviria.Abstract.Room");
                CreateMaterial(AnalyticalObjectType.AOT_RoomShell, "Alviria.Abstract.RoomShell");
                CreateMaterial(AnalyticalObjectType.AOT_Door, "Alviria.Abstract.Door");
                CreateMaterial(AnalyticalObjectType.AOT_Window, "Alviria.Abstract.Window");
                CreateMaterial(AnalyticalObjectType.AOT_DoorFrame, "Alviria.Abstract.DoorFrame");
                CreateMaterial(AnalyticalObjectType.AOT_WindowFrame, "Alviria.Abstract.WindowFrame");
                CreateMaterial(AnalyticalObjectType.AOT_Stair, "Alviria.Abstract.Stair");
                CreateMaterial(AnalyticalObjectType.AOT_Other, "Alviria.Abstract.Other");
                CreateMaterial(AnalyticalObjectType.AOT_ExternalShellObject, "Alviria.Abstract.ExternalShellObject");
                CreateMaterial(AnalyticalObjectType.AOT_ShadingObject, "Alviria.Abstract.ShadingObject");

                trans.Commit();
            }
        }

        /// <summary>
        /// Creates an overwriting <<-only for rendering purposes->> material instance
        /// for the indicated internal analytical type
        /// </summary>
        /// <param name="type"></param>
        /// <param name="materialName"></param>
        private void CreateMaterial(AnalyticalObjectType type, String materialName)
        {
            ElementId id = ElementId.InvalidElementId;
            Autodesk.Revit.DB.Material material;

            // Only create new material if some with name materialName does not already exists
            if (m_ExistingAbstractMaterials.ContainsKey(materialName))
            {
                // A reused material keeps whatever color and transparency it already has. The
                // color map is applied only to newly created materials.
                id = m_ExistingAbstractMaterials[materialName];
                material = (Autodesk.Revit.DB.Material)m_Document.GetElement(id);
            }
            else
            {
                id = Autodesk.Revit.DB.Material.Create(m_Document, materialName);
                material = (Autodesk.Revit.DB.Material)m_Document.GetElement(id);
                // m_TypeColorsMap must already be filled here, which is why the constructor builds
                // it before the materials map.
                material.Color = m_TypeColorsMap[type].Item1;
                material.Transparency = m_TypeColorsMap[type].Item2;
            }

            // Save the created or reused material
            m_MaterialsMap.Add(type, material);
        }

        /// <summary>
        /// Geometry creation methods
        /// </summary>
        /// <param name="parentRoom"></param>

        private void CreateAnalyticalRoom(SpatialElement parentRoom, View targetView)
        {
            // This is an exact type match, so only architectural rooms are handled. Any other
            // SpatialElement, or any subclass of Room, is skipped without creating anything.
            if (parentRoom.GetType() != typeof(Autodesk.Revit.DB.Architecture.Room))
            {
                return;
            }
            
            Autodesk.Revit.DB.Architecture.Room parentArchRoom = (Autodesk.Revit.DB.Architecture.Room)parentRoom;

            SpatialElementBoundaryOptions boundaryOptions = new SpatialElementBoundaryOptions();
            // Boundaries are taken at the finish faces, so the solid follows the inner wall
            // finishes rather than the wall centre lines.
            boundaryOptions.SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish;
            boundaryOptions.StoreFreeBoundaryFaces = true;

            Autodesk.Revit.DB.Options options = new Autodesk.Revit.DB.Options();
            options.IncludeNonVisibleObjects = true;
            
            try
            {
                SpatialElementGeometryCalculator spatialGeometryCalculator = new SpatialElementGeometryCalculator(m_Document, boundaryOptions);
                Solid roomSolid = spatialGeometryCalculator.CalculateSpatialElementGeometry(parentArchRoom).GetGeometry();

                // Separate the downward facing faces from the other faces
                List < GeometryObject > floorFacesGeometry = new List<GeometryObject>();
                List<GeometryObject> otherFacesGeometry = new List<GeometryObject>();

                foreach (Autodesk.Revit.DB.Face face in roomSolid.Faces)
                {
                    XYZ faceNormal = face.ComputeNormal(new UV(0, 0));
                    XYZ normalDown = XYZ.BasisZ.Negate();

                    // The normal is sampled at UV(0,0) only, which assumes each face is planar.
                    // Downward faces become the AOT_Room shape and all remaining faces the
                    // AOT_RoomShell shape.
                    if (faceNormal.IsAlmostEqualTo(normalDown))
                    {
                        floorFacesGeometry.AddRange(FaceToValidDirectShapeGeometry(face, m_MaterialsMap[AnalyticalObjectType.AOT_Room].Id));
                    }
                    else
                    {
                        otherFacesGeometry.AddRange(FaceToValidDirectShapeGeometry(face, m_MaterialsMap[AnalyticalObjectType.AOT_RoomShell].Id));
                    }
                }

                if (floorFacesGeometry.Count > 0)
                {
                    DirectShape spaceShape = AnalyticalObjectManager.CreateAnalyticalObject(m_Document, parentArchRoom, AnalyticalObjectType.AOT_Room, targetView);
                    if (spaceShape != null)
                    {
                        try
                        {
                            spaceShape.SetShape(floorFacesGeometry);
                            // Only the floor shape increments RoomsCount, and only once SetShape
                            // has succeeded. Shell shapes are never counted.
                            RoomsCount = RoomsCount + 1;
                        }
                        catch (Exception)
                        {
                            // Remove objects without a visible geometry (because of invalid Face Boundaries)
                            ElementId badId = spaceShape.Id;
                            // The failed shape is removed so that no DirectShape without geometry
                            // is left registered.
                            AnalyticalObjectsDataBase.Remove(m_Document, badId);
                        }
                    }
                }
                
                if ( otherFacesGeometry.Count > 0)
                {    
                    DirectShape spaceSeparationShape = AnalyticalObjectManager.CreateAnalyticalObject(m_Document, parentArchRoom, AnalyticalObjectType.AOT_RoomShell, targetView);
                    if (spaceSeparationShape != null)
                    {
                        try
                        {
                            spaceSeparationShape.SetShape(otherFacesGeometry);
                        }
                        catch (Exception)
                        {
                            // Remove objects without a visible geometry (because of invalid Face Boundaries)
                            ElementId badId = spaceSeparationShape.Id;
                            AnalyticalObjectsDataBase.Remove(m_Document, badId);
                        }
                    }
                }                
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Creates a analytical abstraction for a rvt window instance
        /// </summary>
        /// <param name="parentWindow"></param>
        private void CreateAnalyticalWindow(FamilyInstance parentWindow, List<GeometryObject> windowGeometry, View targetView)
        {
            // some validation
            if (((parentWindow == null) || (parentWindow.Host == null)) || (windowGeometry == null) || (parentWindow.Host.GetType() != typeof(Autodesk.Revit.DB.Wall)) || (m_Document.GetElement(parentWindow.Host.GetTypeId()) == null))
            {
                // Only windows hosted by a wall whose type can be resolved are handled. All other
                // windows are skipped without creating shapes.
                return;
            }
            
            // create frame head
            DirectShape frameShape = null;
            Autodesk.Revit.DB.Face hostFace = null;

            // create frame shape
            frameShape = AnalyticalObjectManager.CreateAnalyticalObject(m_Document, parentWindow, AnalyticalObjectType.AOT_WindowFrame, targetView);
            // Both shapes are created before any geometry is known. If anything later throws, both
            // are removed, so no half-built window stays in the model.
            DirectShape glassShape = AnalyticalObjectManager.CreateAnalyticalObject(m_Document, parentWindow, AnalyticalObjectType.AOT_Window, targetView);

            // Get external perimeter of glazing solid in order to obtain a projected coordinate in its parent wall face
            if (glassShape != null)
            {
                // A window counts as external when it has no room on at least one of its two
                // sides.
                AnalyticalObjectEntityManager.SetBoolProperty(glassShape, "IsExternal", parentWindow.FromRoom == null || parentWindow.ToRoom == null );
                AnalyticalObjectEntityManager.SetBoolProperty(frameShape, "IsExternal", parentWindow.FromRoom == null || parentWindow.ToRoom == null );

                // obtain frame geometry
                try
                {
                    Solid frameSolid = GetWindowFrame(parentWindow);

                    // get face in wall to project glazing position
                    List<GeometryObject> frameObjectList = new List<GeometryObject>();
                    foreach (Autodesk.Revit.DB.Face face in frameSolid.Faces)
                    {
                        // Try to find the Window Host's Exterior Face
                        if (parentWindow.Host.GetType() == typeof(Autodesk.Revit.DB.Wall))
                        {
                            // EXTERIOR Face
                            XYZ faceNormal = face.ComputeNormal(new UV(0, 0));
                            
                            // Frame faces are sorted by the host wall orientation. The face
                            // pointing along it becomes the projection target for the glazing
                            // depth and is not part of the frame shape. The face pointing the
                            // opposite way is dropped, and every other face becomes frame
                            // geometry.
                            if(faceNormal.IsAlmostEqualTo(((Autodesk.Revit.DB.Wall)parentWindow.Host).Orientation))
                            {
                                hostFace = face;
                            }
                            else if (faceNormal.Negate().IsAlmostEqualTo(((Autodesk.Revit.DB.Wall)parentWindow.Host).Orientation))
                            {
                                continue;
                            }
                            else
                            {
                                // Create AOT_WindowFrame shape
                                frameObjectList.AddRange(FaceToValidDirectShapeGeometry(face, m_MaterialsMap[AnalyticalObjectType.AOT_WindowFrame].Id));
                            }
                        }
                    }
                    
                    double totalGlassArea = 0;

                    List<double> panesArea = new List<double>();
                    List<double> panesProjectedDepth = new List<double>();

                    List<GeometryObject> glazingObjectList = new List<GeometryObject>();
                    
                    // iterate through input geometry to obtain glazing depth and area
                    foreach (GeometryObject glassObject in windowGeometry)
                    {
                        if (glassObject.GetType() != typeof(Solid))
                        {
                            continue;
                        }

                        foreach (Autodesk.Revit.DB.Face face in ((Solid)glassObject).Faces)
                        {
                            XYZ faceNormal = face.ComputeNormal(new UV(0, 0));
                            // The host was already checked to be a Wall at the top of the method,
                            // so this test always passes here.
                            if (parentWindow.Host.GetType() == typeof(Autodesk.Revit.DB.Wall))
                            {
                                // NOTE that the is no depth if the surface normal and the wall orientation are not parallel
                                if (faceNormal.IsAlmostEqualTo(((Autodesk.Revit.DB.Wall)parentWindow.Host).Orientation)) // Should be parallel to the Host Wall
                                {
                                    double curProjectedDistance = 0;

                                    XYZ faceCenter = face.Evaluate(new UV(0, 0));
                                    UV pointInWall;

                                    // hostFace comes from the frame loop above, where the last
                                    // matching face wins. If no frame face faced outward, the
                                    // projected depth stays 0 for this pane but its area still
                                    // counts in the weighting.
                                    if (hostFace != null) // already set from frame geometry
                                    {
                                        // The distance from the pane point to the host face
                                        // becomes this pane's depth.
                                        hostFace.GetSurface().Project(faceCenter, out pointInWall, out curProjectedDistance);                                        
                                    }                                    
                                    
                                    // add face are to overall dimension for both glazing and frame
                                    totalGlassArea = face.Area + totalGlassArea;
                                    panesArea.Add(face.Area);
                                    panesProjectedDepth.Add(curProjectedDistance);
                                    glazingObjectList.AddRange(FaceToValidDirectShapeGeometry(face, m_MaterialsMap[AnalyticalObjectType.AOT_Window].Id));
                                    // Only the first face of each glass solid that faces along the
                                    // wall orientation counts as a pane, so each solid adds at
                                    // most one area and one depth.
                                    break;
                                }
                            }
                        }
                    }


                    // Compute AVERAGE DEPTH OF THE WINDOW glazing based on a weighted mean of the areas and thir corresponding projected distances
                    double averageDepth = 0;

                    // Area-weighted mean of the pane depths. For panes of area 2.0 and 1.0 at
                    // depths 0.1 and 0.4, the result is 0.1*2/3 + 0.4*1/3 = 0.2. With no panes the
                    // loop never runs and the depth stays 0.
                    for (int index = 0; index < panesArea.Count; ++index)
                    {
                        double ratio = panesArea[index] / totalGlassArea;
                        averageDepth = panesProjectedDepth[index]*ratio + averageDepth;
                    }

                    AnalyticalObjectEntityManager.SetDoubleProperty(glassShape, "GlassDepth", averageDepth);
                    AnalyticalObjectEntityManager.SetDoubleProperty(glassShape, "TotalGlassArea", totalGlassArea);

                    var values = AnalyticalObjectEntityManager.GetDoubleProperties(glassShape);
                    

                    // set shapes
                    if (glazingObjectList != null && glazingObjectList.Count > 0)
                    {
                        glassShape.SetShape(glazingObjectList);
                        // Only windows that actually received glazing geometry count towards
                        // WindowsCount. A window with no glass face along the wall orientation
                        // keeps an empty glass shape.
                        WindowsCount = WindowsCount + 1;
                    }
                    if (frameShape != null && frameObjectList != null && frameObjectList.Count > 0)
                    {
                        frameShape.SetShape(frameObjectList);
                    }
                }
                catch (Exception)
                {
                    // Remove objects without a visible geometry (because of invalid Face Boundaries)
                    ElementId badId = glassShape.Id;
                    // Frame and glass are removed together, because a failure can occur after
                    // either shape has been created.
                    AnalyticalObjectsDataBase.Remove(m_Document, badId);
                    if (frameShape != null)
                        AnalyticalObjectsDataBase.Remove(m_Document, frameShape.Id);
                }
            }
        }
    }
}
