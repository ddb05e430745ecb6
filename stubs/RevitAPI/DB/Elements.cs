// Plain stand-in for the Revit API (the host program), not Revit: data storages, direct shapes and views.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class DataStorage : Element
    {
        public static DataStorage Create(Document document) => document.AddElement(new DataStorage());
    }

    public partial class DirectShape : Element
    {
        private readonly List<GeometryObject> m_Shape = new List<GeometryObject>();

        /// <summary>
        /// Any category is accepted here, unlike Revit, which throws for a category that
        /// DirectShape may not use.
        /// </summary>
        public static DirectShape CreateElement(Document document, ElementId categoryId)
        {
            return document.AddElement(new DirectShape { Category = Category.GetCategory(document, categoryId) });
        }

        public void SetShape(IList<GeometryObject> shape) { m_Shape.Clear(); m_Shape.AddRange(shape); }
        public void SetName(string name) { Name = name; }

        public override GeometryElement get_Geometry(Options options)
        {
            if (options.ComputeReferences)
                ReferenceFaces(m_Shape);
            return new GeometryElement(m_Shape);
        }
    }

    public partial class ViewFamilyType : ElementType
    {
        internal ViewFamilyType(ViewFamily viewFamily) { ViewFamily = viewFamily; }
        public ViewFamily ViewFamily { get; }
    }

    public partial class View : Element
    {
        internal readonly HashSet<ElementId> m_HiddenIds = new HashSet<ElementId>();

        protected View()
        {
            AddParameter("Дисциплина", StorageType.Integer, BuiltInParameter.VIEW_DISCIPLINE).Set(1);
            AddParameter("Уровень детализации", StorageType.Integer, BuiltInParameter.VIEW_DETAIL_LEVEL).Set(1);
        }

        public override string Name
        {
            get { return base.Name; }
            set
            {
                if (Document != null && Document.AllElements.OfType<View>().Any(v => v != this && v.Name == value))
                    throw new ArgumentException("The name \"" + value + "\" is already in use.");
                base.Name = value;
            }
        }

        public void HideElements(ICollection<ElementId> elementIds)
        {
            foreach (ElementId id in elementIds)
            {
                Element element = Document.GetElement(id);
                if (element == null || !element.CanBeHidden(this))
                    throw new ArgumentException("An element cannot be hidden in this view.");
                m_HiddenIds.Add(id);
            }
        }
    }

    public partial class View3D : View
    {
        public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId)
        {
            ViewFamilyType type = document.GetElement(viewFamilyTypeId) as ViewFamilyType;
            if (type == null || type.ViewFamily != ViewFamily.ThreeDimensional)
                throw new ArgumentException("The view family type is not a 3D view type.", nameof(viewFamilyTypeId));
            View3D view = new View3D { Category = Category.GetCategory(document, BuiltInCategory.OST_Views) };
            document.AddElement(view);
            int number = document.AllElements.OfType<View3D>().Count();
            while (document.AllElements.OfType<View>().Any(v => v.Name == "{3D} " + number))
                number++;
            view.Name = "{3D} " + number;
            return view;
        }
    }

    public partial class Options
    {
        public bool ComputeReferences { get; set; }
        public bool IncludeNonVisibleObjects { get; set; }
    }
}
