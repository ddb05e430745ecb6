// Plain stand-in for the Revit API (the host program), not Revit: analysis results shown in a view (the spatial
// field manager of the view, its result schemas and primitives) and analysis display styles.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class View
    {
        public ElementId AnalysisDisplayStyleId { get; set; } = ElementId.InvalidElementId;
    }
}

namespace Autodesk.Revit.DB.Analysis
{
    public partial class AnalysisResultSchema
    {
        /// <summary>
        /// The description argument is dropped here, unlike Revit, which keeps it as the schema's
        /// Description.
        /// </summary>
        public AnalysisResultSchema(string name, string description) { Name = name; }
        public string Name { get; set; }
        internal IList<string> Units { get; private set; } = new List<string>();
        internal IList<double> Multipliers { get; private set; } = new List<double>();

        public void SetUnits(IList<string> names, IList<double> multipliers)
        {
            if (names.Count != multipliers.Count)
                throw new ArgumentException("Each unit needs its multiplier.");
            Units = names.ToList();
            Multipliers = multipliers.ToList();
        }
    }

    public partial class ValueAtPoint
    {
        public ValueAtPoint(IList<double> values) { Values = values.ToList(); }
        internal IList<double> Values { get; }
    }

    public partial class FieldValues
    {
        public FieldValues(IList<ValueAtPoint> values) { Values = values.ToList(); }
        internal IList<ValueAtPoint> Values { get; }
    }

    public abstract partial class FieldDomainPoints { }

    public partial class FieldDomainPointsByUV : FieldDomainPoints
    {
        public FieldDomainPointsByUV(IList<UV> points) { Points = points.ToList(); }
        internal IList<UV> Points { get; }
    }

    // the analysis results of one view
    public partial class SpatialFieldManager : Element
    {
        private readonly List<AnalysisResultSchema> m_Schemas = new List<AnalysisResultSchema>();
        private readonly List<Reference> m_Primitives = new List<Reference>();
        private readonly Dictionary<int, Tuple<FieldDomainPoints, FieldValues, int>> m_Values = new Dictionary<int, Tuple<FieldDomainPoints, FieldValues, int>>();

        internal ElementId ViewId { get; private set; }
        internal int NumberOfMeasurements { get; private set; }
        public XYZ LegendPosition { get; set; } = XYZ.Zero;

        public static SpatialFieldManager GetSpatialFieldManager(View view) =>
            view.Document.AllElements.OfType<SpatialFieldManager>().FirstOrDefault(m => m.ViewId == view.Id);

        public static SpatialFieldManager CreateSpatialFieldManager(View view, int numberOfMeasurements)
        {
            if (GetSpatialFieldManager(view) != null)
                throw new ArgumentException("The view already has a spatial field manager.");
            return view.Document.AddElement(new SpatialFieldManager { ViewId = view.Id, NumberOfMeasurements = numberOfMeasurements });
        }

        public override bool CanBeHidden(View view) => false;

        public int RegisterResult(AnalysisResultSchema schema) { m_Schemas.Add(schema); return m_Schemas.Count - 1; }
        public IList<int> GetRegisteredResults() => Enumerable.Range(0, m_Schemas.Count).ToList();
        public AnalysisResultSchema GetResultSchema(int index) => m_Schemas[index];

        public int AddSpatialFieldPrimitive(Reference reference)
        {
            if (reference == null)
                throw new ArgumentNullException(nameof(reference));
            m_Primitives.Add(reference);
            return m_Primitives.Count - 1;
        }

        /// <summary>
        /// Stores the values without checking that each point carries NumberOfMeasurements values,
        /// a mismatch that Revit rejects with an exception.
        /// </summary>
        public void UpdateSpatialFieldPrimitive(int index, FieldDomainPoints points, FieldValues values, int resultIndex)
        {
            if (index < 0 || index >= m_Primitives.Count || resultIndex < 0 || resultIndex >= m_Schemas.Count)
                throw new ArgumentException("No such primitive or result.");
            m_Values[index] = Tuple.Create(points, values, resultIndex);
        }
    }

    public partial class AnalysisDisplayColorEntry
    {
        public AnalysisDisplayColorEntry(Color color, double value) { Color = color; Value = value; }
        internal Color Color { get; }
        internal double Value { get; }
    }

    public partial class AnalysisDisplayColorSettings
    {
        private List<AnalysisDisplayColorEntry> m_Intermediate = new List<AnalysisDisplayColorEntry>();
        public Color MinColor { get; set; }
        public Color MaxColor { get; set; }
        public void SetIntermediateColors(IList<AnalysisDisplayColorEntry> entries) { m_Intermediate = entries.ToList(); }
    }

    public partial class AnalysisDisplayColoredSurfaceSettings
    {
        public bool ShowContourLines { get; set; }
    }

    public partial class AnalysisDisplayLegendSettings
    {
        public int NumberOfSteps { get; set; }
        public double Rounding { get; set; }
        public double ScaleHeight { get; set; }
        public int ColorRangeWidth { get; set; }
        public bool ShowDataDescription { get; set; }
        public bool ShowLegend { get; set; }
    }

    public partial class AnalysisDisplayStyle : Element
    {
        internal AnalysisDisplayColoredSurfaceSettings ColoredSurfaceSettings { get; private set; }
        internal AnalysisDisplayColorSettings ColorSettings { get; private set; }
        internal AnalysisDisplayLegendSettings LegendSettings { get; private set; }

        public static AnalysisDisplayStyle CreateAnalysisDisplayStyle(Document document, string name, AnalysisDisplayColoredSurfaceSettings coloredSurfaceSettings,
            AnalysisDisplayColorSettings colorSettings, AnalysisDisplayLegendSettings legendSettings)
        {
            if (document.AllElements.OfType<AnalysisDisplayStyle>().Any(s => s.Name == name))
                throw new ArgumentException("The name \"" + name + "\" is already in use.");
            return document.AddElement(new AnalysisDisplayStyle { Name = name, ColoredSurfaceSettings = coloredSurfaceSettings, ColorSettings = colorSettings, LegendSettings = legendSettings });
        }

        public override bool CanBeHidden(View view) => false;
    }
}
