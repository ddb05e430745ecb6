// Plain stand-in for the Revit API (the host program), not Revit: walls, rooms, family instances and their families,
// stairs, masses and materials, and their lines in the project description (lengths in feet, Revit's internal units):
//   wall NAME X1 Y1 X2 Y2 Z HEIGHT THICKNESS [curtain]   a wall along a line, its exterior on the right
//   room NAME X1 Y1 Z1 X2 Y2 Z2                          a room filling a box
//   window WALL OFFSET SILL WIDTH HEIGHT                 a window in a wall, OFFSET along the wall from its start
//   door WALL OFFSET WIDTH HEIGHT                        a door in a wall
//   stairs, then run/landing X1 Y1 Z1 X2 Y2 Z2           stairs and their runs and landings as boxes
//   mass X1 Y1 Z1 X2 Y2 Z2                               a mass as a box
//   fillpattern NAME [solid]                             a fill pattern
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB.Architecture;

namespace Autodesk.Revit.DB
{
    public enum WallKind { Basic = 0, Curtain = 1 }

    public enum ElementReferenceType { REFERENCE_TYPE_NONE = 0, REFERENCE_TYPE_SURFACE = 2 }

    public partial class Element
    {
        internal ElementId m_TypeId = ElementId.InvalidElementId;
        internal List<GeometryObject> m_Body;

        public ElementId GetTypeId() => m_TypeId;

        // a face's reference gives the face, a reference to the whole element gives the element's geometry
        public GeometryObject GetGeometryObjectFromReference(Reference reference) =>
            reference.ElementId != Id ? null : reference.m_Object ?? get_Geometry(new Options { ComputeReferences = true });

        // the element's body, each face referenced
        internal void SetBody(params GeometryObject[] body)
        {
            m_Body = body.ToList();
            ReferenceFaces(m_Body);
        }

        // the faces of the solids that have no reference yet get one to this element
        internal void ReferenceFaces(IEnumerable<GeometryObject> geometry)
        {
            foreach (PlanarFace face in geometry.OfType<Solid>().SelectMany(s => s.m_Faces).Where(f => f.Reference == null))
                face.Reference = new Reference(this) { ElementReferenceType = ElementReferenceType.REFERENCE_TYPE_SURFACE, m_Object = face };
        }
    }

    public partial class Reference
    {
        internal GeometryObject m_Object;
        public ElementReferenceType ElementReferenceType { get; internal set; }
    }

    public partial class Wall : Element
    {
        internal XYZ m_Start, m_End;
        internal double m_Z, m_Height, m_Thickness;
        internal readonly List<double[]> m_Openings = new List<double[]>();

        public XYZ Orientation => (m_End - m_Start).Normalize().CrossProduct(XYZ.BasisZ);
        public WallType WallType => (WallType)Document.GetElement(m_TypeId);
        public override GeometryElement get_Geometry(Options options) => new GeometryElement(m_Body);

        // a point of the wall's middle plane: along the wall from its start, and up
        internal XYZ At(double along, double up) => m_Start + (m_End - m_Start).Normalize() * along + XYZ.BasisZ * (m_Z + up);

        // the elevation profile on the exterior face, the openings as holes, extruded inwards
        internal void Build()
        {
            XYZ outside = Orientation * (m_Thickness / 2);
            Func<double, double, double, double, CurveLoop> rectangle = (a, b, z1, z2) => CurveLoop.Create(Geometry.Segments(
                new List<XYZ> { At(a, z1) + outside, At(b, z1) + outside, At(b, z2) + outside, At(a, z2) + outside }).Cast<Curve>().ToList());
            List<CurveLoop> loops = new List<CurveLoop> { rectangle(0, m_Start.DistanceTo(m_End), 0, m_Height) };
            loops.AddRange(m_Openings.Select(o => rectangle(o[0] - o[2] / 2, o[0] + o[2] / 2, o[1], o[1] + o[3])));
            SetBody(GeometryCreationUtilities.CreateExtrusionGeometry(loops, Orientation.Negate(), m_Thickness));
        }
    }

    public partial class WallType : ElementType
    {
        public WallKind Kind { get; internal set; }
    }

    public partial class SpatialElement : Element
    {
    }

    public enum SpatialElementBoundaryLocation { Finish = 0 }

    public partial class SpatialElementBoundaryOptions
    {
        public SpatialElementBoundaryLocation SpatialElementBoundaryLocation { get; set; }
        public bool StoreFreeBoundaryFaces { get; set; }
    }

    public partial class SpatialElementGeometryCalculator
    {
        /// <summary>
        /// The document and options are ignored in this stub.
        /// </summary>
        public SpatialElementGeometryCalculator(Document document, SpatialElementBoundaryOptions options) { }

        /// <summary>
        /// This returns the room's own box whatever the boundary location, unlike Revit, which
        /// computes the room's geometry from its bounding elements.
        /// </summary>
        public SpatialElementGeometryResults CalculateSpatialElementGeometry(SpatialElement spatialElement) =>
            new SpatialElementGeometryResults((Solid)spatialElement.m_Body[0]);
    }

    public partial class SpatialElementGeometryResults
    {
        private readonly Solid m_Solid;
        internal SpatialElementGeometryResults(Solid solid) { m_Solid = solid; }
        public Solid GetGeometry() => m_Solid;
    }

    public partial class Family : Element
    {
        internal Document m_FamilyDocument;
    }

    public partial class FamilySymbol : ElementType
    {
        public Family Family { get; internal set; }
    }

    // a family element holding a solid, in a family document
    public partial class FreeFormElement : Element
    {
        public static FreeFormElement Create(Document document, Solid solid)
        {
            FreeFormElement element = document.AddElement(new FreeFormElement());
            element.SetBody(solid);
            return element;
        }

        public override GeometryElement get_Geometry(Options options) => new GeometryElement(m_Body);
    }

    public partial class FamilyInstance : Element
    {
        internal Transform m_Transform;

        public Element Host { get; internal set; }
        public Room FromRoom { get; internal set; }
        public Room ToRoom { get; internal set; }
        public FamilySymbol Symbol => (FamilySymbol)Document.GetElement(m_TypeId);
        public Transform GetTransform() => m_Transform;
        public Transform GetTotalTransform() => m_Transform;

        // the symbol's geometry, that of the family as loaded in the project, placed by the instance's transform
        public override GeometryElement get_Geometry(Options options) => new GeometryElement(new[] { new GeometryInstance(
            new GeometryElement(Symbol.Family.m_Body), m_Transform) });
    }

    public partial class Material : Element
    {
        public Color Color { get; set; }
        public int Transparency { get; set; }

        public static ElementId Create(Document document, string name)
        {
            if (document.AllElements.OfType<Material>().Any(m => m.Name == name))
                throw new ArgumentException("The name \"" + name + "\" is already in use.");
            return document.AddElement(new Material { Name = name, Category = Category.GetCategory(document, BuiltInCategory.OST_Materials) }).Id;
        }
    }

    public partial class Document
    {
        // the family's document, open in the project's application until it is closed
        public Document EditFamily(Family family)
        {
            family.m_FamilyDocument.m_Application = Application;
            if (!Application.Documents.Contains(family.m_FamilyDocument))
                Application.Documents.Add(family.m_FamilyDocument);
            return family.m_FamilyDocument;
        }

        /// <summary>
        /// saveModified is ignored and nothing is saved, unlike Revit, which saves a modified
        /// document when it is true. The result only tells whether the document was listed as open.
        /// </summary>
        public bool Close(bool saveModified) => Application.Documents.Remove(this);

        public void Paint(ElementId elementId, Face face, ElementId materialId)
        {
            if (!(GetElement(materialId) is Material))
                throw new ArgumentException("The id is not the id of a material.", nameof(materialId));
            face.MaterialElementId = materialId;
        }

        partial void ReadLine(string[] words, ref bool known)
        {
            double[] n = words.Skip(1).Select(w => double.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : double.NaN).ToArray();
            Func<int, XYZ> point = i => new XYZ(n[i], n[i + 1], n[i + 2]);
            known = true;
            switch (words[0])
            {
                case "wall":
                    WallType type = AllElements.OfType<WallType>().FirstOrDefault(t => t.Kind == (words.Length > 9 ? WallKind.Curtain : WallKind.Basic))
                        ?? AddElement(new WallType { Kind = words.Length > 9 ? WallKind.Curtain : WallKind.Basic, Name = words.Length > 9 ? "Витраж" : "Стена" });
                    AddElement(new Wall { Name = words[1], m_TypeId = type.Id, Category = Category.GetCategory(this, BuiltInCategory.OST_Walls),
                        m_Start = new XYZ(n[1], n[2], 0), m_End = new XYZ(n[3], n[4], 0), m_Z = n[5], m_Height = n[6], m_Thickness = n[7] }).Build();
                    break;
                case "room":
                    AddElement(new Room { Name = words[1], Category = Category.GetCategory(this, BuiltInCategory.OST_Rooms) }).SetBody(Geometry.Box(point(1), point(4)));
                    break;
                case "window":
                case "door":
                    Wall wall = AllElements.OfType<Wall>().First(w => w.Name == words[1]);
                    bool window = words[0] == "window";
                    double[] opening = window ? new[] { n[1], n[2], n[3], n[4] } : new[] { n[1], 0, n[2], n[3] };
                    wall.m_Openings.Add(opening);
                    wall.Build();
                    AddFamilyInstance(window ? BuiltInCategory.OST_Windows : BuiltInCategory.OST_Doors, wall, opening);
                    break;
                case "stairs":
                    AddElement(new Stairs { Category = Category.GetCategory(this, BuiltInCategory.OST_Stairs) });
                    break;
                case "run":
                case "landing":
                    Element part = words[0] == "run" ? (Element)new StairsRun() : new StairsLanding();
                    AddElement(part).SetBody(Geometry.Box(point(0), point(3)));
                    Stairs stairs = AllElements.OfType<Stairs>().Last();
                    (part is StairsRun ? stairs.m_Runs : stairs.m_Landings).Add(part.Id);
                    break;
                case "mass":
                    AddFamily(BuiltInCategory.OST_Mass, "Форма", Geometry.Box(XYZ.Zero, point(3) - point(0)));
                    AddElement(new FamilyInstance { m_TypeId = AllElements.OfType<FamilySymbol>().Last().Id, Category = Category.GetCategory(this, BuiltInCategory.OST_Mass),
                        m_Transform = Transform.CreateTranslation(point(0)) });
                    break;
                case "fillpattern":
                    bool solid = words.Last() == "solid";
                    AddElement(new FillPatternElement { Name = string.Join(" ", words.Skip(1).Take(words.Length - (solid ? 2 : 1))), m_FillPattern = new FillPattern(solid) });
                    break;
                default:
                    known = false;
                    break;
            }
        }

        // a window (frame, glass pane) or door (frame, panel) of the opening { offset, sill, width, height } in a wall
        private void AddFamilyInstance(BuiltInCategory category, Wall wall, double[] o)
        {
            bool window = category == BuiltInCategory.OST_Windows;
            double w = o[2] / 2, t = wall.m_Thickness / 2, f = Math.Min(0.15, w / 4);
            AddFamily(category, window ? "Окно" : "Дверь", Geometry.Box(new XYZ(-w, -t, 0), new XYZ(w, t, o[3])),
                Geometry.Box(new XYZ(f - w, -0.05, f), new XYZ(w - f, 0.05, o[3] - (window ? f : 0))));
            XYZ along = (wall.m_End - wall.m_Start).Normalize(), center = wall.At(o[0], o[1] + o[3] / 2);
            Func<XYZ, Room> roomAt = p => AllElements.OfType<Room>().FirstOrDefault(r => ((Solid)r.m_Body[0]).ContainsPoint(p));
            Transform transform = Transform.CreateTranslation(wall.At(o[0], o[1]));
            transform.BasisX = along;
            transform.BasisY = wall.Orientation.Negate();
            AddElement(new FamilyInstance { m_TypeId = AllElements.OfType<FamilySymbol>().Last().Id, Category = Category.GetCategory(this, category), Host = wall,
                m_Transform = transform, FromRoom = roomAt(center + wall.Orientation * (t + 0.5)), ToRoom = roomAt(center - wall.Orientation * (t + 0.5)) });
        }

        // a family of the category, its document holding the body and the glass or panel (with its own material);
        // loaded in the project, its geometry takes the project's material of that name, under the project's id
        private void AddFamily(BuiltInCategory category, string name, Solid body, Solid pane = null)
        {
            Document familyDocument = new Document(name);
            FreeFormElement.Create(familyDocument, body).Category = Category.GetCategory(familyDocument, category);
            List<GeometryObject> loaded = new List<GeometryObject> { body };
            if (pane != null)
            {
                bool window = category == BuiltInCategory.OST_Windows;
                string materialName = window ? "Стекло" : "Полотно";
                ElementId material = Material.Create(familyDocument, materialName);
                foreach (PlanarFace face in pane.m_Faces)
                    face.MaterialElementId = material;
                FreeFormElement.Create(familyDocument, pane).Category = Category.GetCategory(familyDocument, (BuiltInCategory)(window ? -2000016 : -2000025));
                Solid projectPane = pane.Transformed(Transform.CreateTranslation(XYZ.Zero));
                ElementId projectMaterial = AllElements.OfType<Material>().FirstOrDefault(m => m.Name == materialName)?.Id ?? Material.Create(this, materialName);
                projectPane.m_Faces.ForEach(f => f.MaterialElementId = projectMaterial);
                loaded.Add(projectPane);
            }
            Family family = AddElement(new Family { Name = name, m_FamilyDocument = familyDocument, m_Body = loaded });
            AddElement(new FamilySymbol { Name = name, Family = family, Category = Category.GetCategory(this, category) });
        }
    }

    internal static partial class Geometry
    {
        internal static Solid Box(XYZ min, XYZ max) => GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { CurveLoop.Create(Segments(new List<XYZ> {
            min, new XYZ(max.X, min.Y, min.Z), new XYZ(max.X, max.Y, min.Z), new XYZ(min.X, max.Y, min.Z) }).Cast<Curve>().ToList()) }, XYZ.BasisZ, max.Z - min.Z);
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public partial class Room : SpatialElement
    {
    }

    public partial class Stairs : Element
    {
        internal readonly List<ElementId> m_Runs = new List<ElementId>(), m_Landings = new List<ElementId>();

        public ICollection<ElementId> GetStairsRuns() => m_Runs.ToList();
        public ICollection<ElementId> GetStairsLandings() => m_Landings.ToList();
    }

    public partial class StairsRun : Element
    {
        public override GeometryElement get_Geometry(Options options) => new GeometryElement(m_Body);
    }

    public partial class StairsLanding : Element
    {
        public override GeometryElement get_Geometry(Options options) => new GeometryElement(m_Body);
    }
}
