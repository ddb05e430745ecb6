// Plain stand-in for the Revit API (the host program), not Revit: shared parameter files, category sets and the
// bindings that give the elements of some categories a project parameter; solid fill patterns; graphic overrides.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum ParameterType { Text = 1, Number = 3 }

    public enum BuiltInParameterGroup { PG_TEXT, PG_ADSK_MODEL_PROPERTIES }

    public static partial class LabelUtils
    {
        /// <summary>
        /// The enum member's name is returned here, whereas Revit gives the localized name the user
        /// sees.
        /// </summary>
        public static string GetLabelFor(BuiltInParameterGroup parameterGroup) => parameterGroup.ToString();
    }

    public partial class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ParameterType type) { Name = name; Type = type; }
        public string Name { get; }
        public ParameterType Type { get; }
    }

    public partial class DefinitionFile
    {
        public DefinitionGroups Groups { get; } = new DefinitionGroups();
    }

    public partial class DefinitionGroups
    {
        /// <summary>
        /// The name is ignored and the new group is not added to Groups. Revit writes the group to
        /// the shared parameter file.
        /// </summary>
        public DefinitionGroup Create(string name) => new DefinitionGroup();
    }

    public partial class DefinitionGroup
    {
        internal DefinitionGroup() { }
        public Definitions Definitions { get; } = new Definitions();
    }

    public partial class Definitions
    {
        /// <summary>
        /// The new definition is not kept in this collection or written to any file, unlike Revit.
        /// </summary>
        public Definition Create(ExternalDefinitionCreationOptions options) =>
            new Definition(options.Name, options.Type == ParameterType.Text ? StorageType.String : StorageType.Double);
    }

    public partial class CategorySet
    {
        private readonly List<Category> m_Categories = new List<Category>();

        public bool Contains(Category category) => m_Categories.Contains(category);
        public bool Insert(Category category) { if (Contains(category)) return false; m_Categories.Add(category); return true; }
    }

    public abstract partial class Binding
    {
    }

    public abstract partial class ElementBinding : Binding
    {
        protected ElementBinding(CategorySet categories) { Categories = categories; }
        public CategorySet Categories { get; }
    }

    public partial class InstanceBinding : ElementBinding
    {
        public InstanceBinding(CategorySet categories) : base(categories) { }
    }

    public partial class TypeBinding : ElementBinding
    {
        public TypeBinding(CategorySet categories) : base(categories) { }
    }

    // the project parameters of a document: inserting one gives it to the elements (or types) of its categories
    public partial class BindingMap
    {
        private readonly Document m_Document;
        private readonly Dictionary<Definition, Binding> m_Bindings = new Dictionary<Definition, Binding>();

        internal BindingMap(Document document) { m_Document = document; }

        public bool Insert(Definition definition, Binding binding, BuiltInParameterGroup parameterGroup)
        {
            CategorySet categories = ((ElementBinding)binding).Categories;
            if (!m_Document.IsModifiable)
                throw new InvalidOperationException("The document is not in a transaction.");
            // An existing binding for the definition is overwritten, and the result is always
            // true. Revit's Insert returns false for a definition already bound, and ReInsert is
            // used to replace it.
            m_Bindings[definition] = binding;
            foreach (Element element in m_Document.AllElements.Where(e => e.Category != null && categories.Contains(e.Category)
                && (e is ElementType) == (binding is TypeBinding) && e.LookupParameter(definition.Name) == null).ToList())
                element.m_Parameters.Add(new Parameter(definition, BuiltInParameter.INVALID));
            return true;
        }
    }

    public partial class Category
    {
        public bool AllowsBoundParameters => Id.IntegerValue != (int)BuiltInCategory.OST_Views && Id.IntegerValue != (int)BuiltInCategory.OST_Lines;
        internal static IEnumerable<Category> All => s_Categories.Values;
    }

    public partial class Categories : IEnumerable
    {
        public IEnumerator GetEnumerator() => Category.All.ToList().GetEnumerator();
    }

    public partial class Settings
    {
        public Categories Categories { get; } = new Categories();
    }

    public partial class Document
    {
        private BindingMap m_ParameterBindings;
        private ApplicationServices.Application m_Application;

        public BindingMap ParameterBindings => m_ParameterBindings ?? (m_ParameterBindings = new BindingMap(this));
        public Settings Settings { get; } = new Settings();
        public ApplicationServices.Application Application => m_Application ?? (m_Application = new ApplicationServices.Application());
    }

    public partial class FillPattern
    {
        internal FillPattern(bool isSolidFill) { IsSolidFill = isSolidFill; }
        public bool IsSolidFill { get; }
    }

    public partial class FillPatternElement
    {
        internal FillPattern m_FillPattern;
        public FillPattern GetFillPattern() => m_FillPattern;
    }

    public partial class OverrideGraphicSettings
    {
        public ElementId SurfaceForegroundPatternId { get; private set; } = ElementId.InvalidElementId;
        public ElementId CutForegroundPatternId { get; private set; } = ElementId.InvalidElementId;
        public Color CutLineColor { get; private set; }

        public OverrideGraphicSettings SetSurfaceForegroundPatternId(ElementId id) { SurfaceForegroundPatternId = id; return this; }
        public OverrideGraphicSettings SetCutForegroundPatternId(ElementId id) { CutForegroundPatternId = id; return this; }
        public OverrideGraphicSettings SetCutLineColor(Color color) { CutLineColor = color; return this; }
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        public string SharedParametersFilename { get; set; } = string.Empty;
        public Autodesk.Revit.Creation.Application Create { get; } = new Autodesk.Revit.Creation.Application();

        /// <summary>
        /// The file's contents are never read, so the returned DefinitionFile always starts with no
        /// groups or definitions, unlike Revit, which parses them.
        /// </summary>
        public Autodesk.Revit.DB.DefinitionFile OpenSharedParameterFile() =>
            File.Exists(SharedParametersFilename) ? new Autodesk.Revit.DB.DefinitionFile() : null;
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    public partial class Application
    {
        public CategorySet NewCategorySet() => new CategorySet();
        public InstanceBinding NewInstanceBinding(CategorySet categorySet) => new InstanceBinding(categorySet);
        public TypeBinding NewTypeBinding(CategorySet categorySet) => new TypeBinding(categorySet);
    }
}
