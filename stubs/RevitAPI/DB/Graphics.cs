// Plain stand-in for the Revit API (the host program), not Revit: colours, graphic overrides of elements in a view,
// fill patterns, text note types and bounding boxes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Color
    {
        /// <summary>
        /// The red, green and blue arguments are discarded, unlike Revit's Color, which keeps them
        /// in its Red, Green and Blue properties.
        /// </summary>
        public Color(byte red, byte green, byte blue) { }
    }

    public partial class OverrideGraphicSettings
    {
        public Color ProjectionLineColor { get; private set; }
        public ElementId SurfaceBackgroundPatternId { get; private set; } = ElementId.InvalidElementId;
        public Color SurfaceForegroundPatternColor { get; private set; }
        public Color SurfaceBackgroundPatternColor { get; private set; }
        public int CutLineWeight { get; private set; } = -1;
        public ElementId CutBackgroundPatternId { get; private set; } = ElementId.InvalidElementId;
        public Color CutForegroundPatternColor { get; private set; }
        public Color CutBackgroundPatternColor { get; private set; }
        public int Transparency { get; private set; }

        public OverrideGraphicSettings SetProjectionLineColor(Color color) { ProjectionLineColor = color; return this; }
        public OverrideGraphicSettings SetSurfaceBackgroundPatternId(ElementId id) { SurfaceBackgroundPatternId = id; return this; }
        public OverrideGraphicSettings SetSurfaceForegroundPatternColor(Color color) { SurfaceForegroundPatternColor = color; return this; }
        public OverrideGraphicSettings SetSurfaceBackgroundPatternColor(Color color) { SurfaceBackgroundPatternColor = color; return this; }
        public OverrideGraphicSettings SetCutLineWeight(int weight) { CutLineWeight = weight; return this; }
        public OverrideGraphicSettings SetCutBackgroundPatternId(ElementId id) { CutBackgroundPatternId = id; return this; }
        public OverrideGraphicSettings SetCutForegroundPatternColor(Color color) { CutForegroundPatternColor = color; return this; }
        public OverrideGraphicSettings SetCutBackgroundPatternColor(Color color) { CutBackgroundPatternColor = color; return this; }

        public OverrideGraphicSettings SetSurfaceTransparency(int transparency)
        {
            if (transparency < 0 || transparency > 100)
                throw new ArgumentOutOfRangeException(nameof(transparency));
            Transparency = transparency;
            return this;
        }
    }

    public partial class FillPatternElement : Element
    {
    }

    public partial class TextNoteType : ElementType
    {
    }

    public partial class View
    {
        private readonly Dictionary<ElementId, OverrideGraphicSettings> m_Overrides = new Dictionary<ElementId, OverrideGraphicSettings>();

        public void SetElementOverrides(ElementId elementId, OverrideGraphicSettings overrideGraphicSettings)
        {
            // There is no check for an open transaction here. Revit throws when view overrides are
            // changed outside one.
            if (Document.GetElement(elementId) == null)
                throw new ArgumentException("The element does not exist in the document.", nameof(elementId));
            m_Overrides[elementId] = overrideGraphicSettings;
        }

        // the crop box: the box of the geometry of the elements seen in the view
        public BoundingBoxXYZ CropBox => Geometry.Box(new FilteredElementCollector(Document, Id).ToElements()
            .Select(e => e.get_Geometry(new Options())).Where(g => g != null).SelectMany(Geometry.Points).ToList());
    }

    public partial class BoundingBoxXYZ
    {
        public XYZ Min { get; set; } = XYZ.Zero;
        public XYZ Max { get; set; } = XYZ.Zero;
    }

    public partial class BoundingBoxUV
    {
        public BoundingBoxUV(double minU, double minV, double maxU, double maxV) { Min = new UV(minU, minV); Max = new UV(maxU, maxV); }
        public UV Min { get; set; }
        public UV Max { get; set; }
    }

    public partial class GeometryElement
    {
        public BoundingBoxXYZ GetBoundingBox() => Geometry.Box(Geometry.Points(this).ToList());
    }

    public partial class PlanarFace
    {
        public BoundingBoxUV GetBoundingBox()
        {
            List<UV> points = m_Loops[0].Select(Project2D).ToList();
            return new BoundingBoxUV(points.Min(p => p.U), points.Min(p => p.V), points.Max(p => p.U), points.Max(p => p.V));
        }
    }

    internal static partial class Geometry
    {
        internal static IEnumerable<XYZ> Points(GeometryObject geometry)
        {
            if (geometry is Solid solid) return solid.m_Faces.SelectMany(f => f.m_Loops[0]);
            if (geometry is PlanarFace face) return face.m_Loops[0];
            if (geometry is Curve curve) return curve.Tessellate();
            if (geometry is GeometryInstance instance) return Points(instance.GetInstanceGeometry());
            if (geometry is GeometryElement element) return element.SelectMany(Points);
            return Enumerable.Empty<XYZ>();
        }

        internal static BoundingBoxXYZ Box(IList<XYZ> points)
        {
            if (points.Count == 0)
                return null;
            return new BoundingBoxXYZ
            {
                Min = new XYZ(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z)),
                Max = new XYZ(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z))
            };
        }
    }
}
