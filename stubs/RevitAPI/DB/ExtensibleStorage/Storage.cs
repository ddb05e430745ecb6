// Plain stand-in for the Revit API (the host program), not Revit: extensible storage keeps and returns what was set.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public enum AccessLevel { Public = 1 }

    public enum ContainerType { Simple = 0, Array = 1, Map = 2 }

    public partial class SchemaBuilder
    {
        private readonly Guid m_Guid;
        private readonly List<FieldBuilder> m_Fields = new List<FieldBuilder>();

        public SchemaBuilder(Guid guid) { m_Guid = guid; }

        /// <summary>
        /// These four setters ignore their argument here, unlike Revit, which stores the access
        /// levels, vendor id and schema name on the schema.
        /// </summary>
        public SchemaBuilder SetReadAccessLevel(AccessLevel level) => this;
        public SchemaBuilder SetWriteAccessLevel(AccessLevel level) => this;
        public SchemaBuilder SetVendorId(string vendorId) => this;
        public SchemaBuilder SetSchemaName(string name) => this;

        private FieldBuilder AddField(string name, ContainerType container, Type keyType, Type valueType)
        {
            if (m_Fields.Any(f => f.Field.FieldName == name))
                throw new ArgumentException("The field \"" + name + "\" is already in the schema.");
            FieldBuilder field = new FieldBuilder(name, container, keyType, valueType);
            m_Fields.Add(field);
            return field;
        }

        public FieldBuilder AddSimpleField(string fieldName, Type fieldType) => AddField(fieldName, ContainerType.Simple, null, fieldType);
        public FieldBuilder AddArrayField(string fieldName, Type fieldType) => AddField(fieldName, ContainerType.Array, null, fieldType);
        public FieldBuilder AddMapField(string fieldName, Type keyType, Type valueType) => AddField(fieldName, ContainerType.Map, keyType, valueType);

        public Schema Finish()
        {
            if (Schema.Lookup(m_Guid) != null)
                throw new InvalidOperationException("A schema with this GUID already exists.");
            Schema schema = new Schema(m_Guid);
            foreach (FieldBuilder field in m_Fields)
                schema.m_Fields.Add(field.Field);
            Schema.s_Schemas.Add(m_Guid, schema);
            return schema;
        }
    }

    public partial class FieldBuilder
    {
        internal FieldBuilder(string name, ContainerType container, Type keyType, Type valueType)
        {
            Field = new Field(name, container, keyType, valueType);
        }

        // the field the schema gets
        internal Field Field { get; }

        /// <summary>
        /// The unit type is ignored here, unlike Revit, which keeps it on the field.
        /// </summary>
        public FieldBuilder SetUnitType(UnitType unitType) => this;
    }

    public partial class Field
    {
        internal Field(string name, ContainerType container, Type keyType, Type valueType)
        {
            FieldName = name; ContainerType = container; KeyType = keyType; ValueType = valueType;
        }

        internal string FieldName { get; }
        internal ContainerType ContainerType { get; }
        internal Type KeyType { get; }
        internal Type ValueType { get; }

        // the .NET type Entity.Get/Set use for this field
        internal Type StorageType =>
            ContainerType == ContainerType.Array ? typeof(IList<>).MakeGenericType(ValueType)
            : ContainerType == ContainerType.Map ? typeof(IDictionary<,>).MakeGenericType(KeyType, ValueType)
            : ValueType;

        internal object Copy(object value)
        {
            if (value == null)
                return null;
            if (ContainerType == ContainerType.Array)
                return Activator.CreateInstance(typeof(List<>).MakeGenericType(ValueType), value);
            if (ContainerType == ContainerType.Map)
                return Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(KeyType, ValueType), value);
            return value;
        }

        internal object DefaultValue()
        {
            if (ContainerType == ContainerType.Array)
                return Activator.CreateInstance(typeof(List<>).MakeGenericType(ValueType));
            if (ContainerType == ContainerType.Map)
                return Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(KeyType, ValueType));
            if (ValueType == typeof(ElementId))
                return ElementId.InvalidElementId;
            if (ValueType == typeof(string))
                return string.Empty;
            if (ValueType == typeof(Guid))
                return Guid.Empty;
            return ValueType.IsValueType ? Activator.CreateInstance(ValueType) : null;
        }
    }

    public partial class Schema
    {
        internal static readonly Dictionary<Guid, Schema> s_Schemas = new Dictionary<Guid, Schema>();
        internal readonly List<Field> m_Fields = new List<Field>();

        internal Schema(Guid guid) { GUID = guid; }

        public Guid GUID { get; }

        public static Schema Lookup(Guid guid)
        {
            Schema schema;
            return s_Schemas.TryGetValue(guid, out schema) ? schema : null;
        }

        public Field GetField(string fieldName) => m_Fields.FirstOrDefault(f => f.FieldName == fieldName);
    }

    public partial class Entity
    {
        private readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

        public Entity() { }

        public Entity(Schema schema) { Schema = schema ?? throw new ArgumentNullException(nameof(schema)); }

        internal Entity(Entity other)
        {
            Schema = other.Schema;
            foreach (var pair in other.m_Values)
                m_Values[pair.Key] = Schema.GetField(pair.Key).Copy(pair.Value);
        }

        public Schema Schema { get; }

        public bool IsValid() => Schema != null;

        private Field FieldOf<T>(string fieldName)
        {
            if (Schema == null)
                throw new InvalidOperationException("The entity is not valid.");
            Field field = Schema.GetField(fieldName);
            if (field == null)
                throw new ArgumentException("The schema has no field \"" + fieldName + "\".", nameof(fieldName));
            if (typeof(T) != field.StorageType)
                throw new ArgumentException("The field \"" + fieldName + "\" does not hold " + typeof(T).Name + ".");
            return field;
        }

        public T Get<T>(string fieldName)
        {
            Field field = FieldOf<T>(fieldName);
            object value;
            return (T)(m_Values.TryGetValue(fieldName, out value) ? field.Copy(value) : field.DefaultValue());
        }

        /// <summary>
        /// The display unit is ignored here, so values come back unconverted, unlike Revit, which
        /// converts from internal units to the given unit.
        /// </summary>
        public T Get<T>(string fieldName, DisplayUnitType unitType) => Get<T>(fieldName);

        public void Set<T>(string fieldName, T value)
        {
            Field field = FieldOf<T>(fieldName);
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            m_Values[fieldName] = field.Copy(value);
        }

        /// <summary>
        /// Likewise stores the value unconverted, where Revit converts it from the given unit to
        /// internal units.
        /// </summary>
        public void Set<T>(string fieldName, T value, DisplayUnitType unitType) => Set(fieldName, value);
    }
}
