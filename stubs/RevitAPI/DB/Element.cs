// Plain stand-in for the Revit API (the host program), not Revit: elements, categories and parameters.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    public partial class Element
    {
        private Dictionary<Guid, Entity> m_Entities = new Dictionary<Guid, Entity>();
        internal List<Parameter> m_Parameters = new List<Parameter>();
        private string m_Name = string.Empty;

        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public Document Document { get; internal set; }
        public Category Category { get; internal set; }
        public virtual string Name { get { return m_Name; } set { m_Name = value; } }

        public Entity GetEntity(Schema schema)
        {
            if (schema == null)
                throw new ArgumentNullException(nameof(schema));
            Entity entity;
            return m_Entities.TryGetValue(schema.GUID, out entity) ? new Entity(entity) : new Entity();
        }

        public void SetEntity(Entity entity)
        {
            if (entity == null || !entity.IsValid())
                throw new ArgumentException("The entity is not valid.");
            m_Entities[entity.Schema.GUID] = new Entity(entity);
        }

        public bool DeleteEntity(Schema schema) => m_Entities.Remove(schema.GUID);

        public Parameter get_Parameter(BuiltInParameter parameterId)
        {
            foreach (Parameter parameter in m_Parameters)
                if (parameter.BuiltInId == parameterId && parameterId != BuiltInParameter.INVALID)
                    return parameter;
            return null;
        }

        public Parameter LookupParameter(string name)
        {
            foreach (Parameter parameter in m_Parameters)
                if (parameter.Definition.Name == name)
                    return parameter;
            return null;
        }

        /// <summary>
        /// Gives null for any element that does not override it, whereas Revit returns the geometry
        /// of any element that has some.
        /// </summary>
        public virtual GeometryElement get_Geometry(Options options) => null;

        internal bool IsHidden(View view) => view != null && view.m_HiddenIds.Contains(Id);

        public virtual bool CanBeHidden(View view) => !(this is View) && !(this is ElementType) && !(this is DataStorage);

        internal Parameter AddParameter(string name, StorageType storageType, BuiltInParameter builtInId = BuiltInParameter.INVALID)
        {
            Parameter parameter = new Parameter(new Definition(name, storageType), builtInId);
            m_Parameters.Add(parameter);
            return parameter;
        }

        internal Dictionary<Guid, Entity> CopyEntities() => new Dictionary<Guid, Entity>(m_Entities);
        internal void RestoreEntities(Dictionary<Guid, Entity> entities) { m_Entities = new Dictionary<Guid, Entity>(entities); }
    }

    public partial class ElementType : Element
    {
    }

    public partial class Category
    {
        private static readonly Dictionary<BuiltInCategory, Category> s_Categories = new Dictionary<BuiltInCategory, Category>();

        public ElementId Id { get; private set; }

        /// <summary>
        /// Any category is made on first request and shared by all documents, so this never gives
        /// null. Revit, by contrast, gives null for a category the document lacks.
        /// </summary>
        public static Category GetCategory(Document document, BuiltInCategory categoryId)
        {
            Category category;
            if (!s_Categories.TryGetValue(categoryId, out category))
            {
                category = new Category { Id = new ElementId(categoryId) };
                s_Categories.Add(categoryId, category);
            }
            return category;
        }

        public static Category GetCategory(Document document, ElementId categoryId) => GetCategory(document, (BuiltInCategory)categoryId.IntegerValue);
    }

    public partial class Definition
    {
        public Definition(string name, StorageType storageType) { Name = name; StorageType = storageType; }
        public string Name { get; }
        internal StorageType StorageType { get; }
    }

    public partial class Parameter
    {
        private object m_Value;

        internal Parameter(Definition definition, BuiltInParameter builtInId)
        {
            Definition = definition;
            BuiltInId = builtInId;
        }

        public Definition Definition { get; }
        internal BuiltInParameter BuiltInId { get; }
        public StorageType StorageType => Definition.StorageType;

        private bool SetValue(StorageType type, object value)
        {
            if (StorageType != type)
                return false;
            m_Value = value;
            return true;
        }

        public bool Set(int value) => SetValue(StorageType.Integer, value);
        public bool Set(double value) => SetValue(StorageType.Double, value);
        public bool Set(string value) => SetValue(StorageType.String, value);

        public int AsInteger() => m_Value is int i ? i : 0;
        public double AsDouble() => m_Value is double d ? d : 0.0;
        public string AsString() => m_Value as string;
    }
}
