/*
 * Stores and reads the data that marks a Revit DirectShape as an analytical object, using
 * extensible storage under one fixed schema GUID. Initialize must run first: it finds or builds
 * the schema and keeps it in a static field, and every other method checks that field before
 * touching an element. CreateEntity attaches the first entity to an element. The single-field
 * setters only update an entity that already exists, and the getters read it back. Most methods
 * report failure with false, 0, InvalidElementId or null instead of throwing; the two property
 * setters are the exception and pass errors on to the caller.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace ZenveRix
{
    /// <summary>
    /// Holds only static state, so one schema is shared by every document and every caller in the
    /// process.
    /// </summary>
    public class AnalyticalObjectEntityManager
    {
        /// <summary>
        /// Schema GUID
        /// </summary>
        private static Guid s_AnalyticalObjectEntitySchemaGUID = new Guid("A597D582-554F-4AC0-BA0A-84C056CF1F02");

        /// <summary>
        /// Analytical Element entity schema field
        /// </summary>
        private static Schema s_AnalyticalObjectEntitySchema = null;

        /// <summary>
        /// Initialize any database needed to hold data for the analytical elements
        /// </summary>
        public static void Initialize()
        {
            // The Schema can already have been created by another figure.
            s_AnalyticalObjectEntitySchema = Schema.Lookup(s_AnalyticalObjectEntitySchemaGUID);

            //*************************************************************************
            // If the schema for the entity does not exist, then we need to create it
            //*************************************************************************
            if (s_AnalyticalObjectEntitySchema == null)
            {
                // A builder is made only when the lookup found nothing, so the GUID always maps to
                // one layout. Revit schemas cannot be changed after Finish, so changing the fields
                // below needs a new GUID.
                SchemaBuilder schemaBuilder = new SchemaBuilder(s_AnalyticalObjectEntitySchemaGUID);
                // Public read and write access lets any add-in read and change this data, not only
                // the one that created the schema.
                schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);
                // Title: "DirectShapeData"
                schemaBuilder.SetSchemaName("DirectShapeData");
                schemaBuilder.SetVendorId("ALVIRIA");

                // Create the different fields:
                schemaBuilder.AddSimpleField("Parent", typeof(ElementId));
                // Holds the integer value of an AnalyticalObjectType, cast in
                // AnalyticalObjectManager.CreateAnalyticalObject. Nothing here checks that the
                // integer maps to a defined enum value.
                schemaBuilder.AddSimpleField("ObjectType", typeof(int));
                schemaBuilder.AddSimpleField("TargetView", typeof(ElementId));
                // CreateEntity never writes this field. It gets a value only through SetGroupId,
                // so new entities keep the field's default until then.
                schemaBuilder.AddSimpleField("GroupId", typeof(ElementId));
                // This one is for multiple properties
                FieldBuilder mapFieldBuilder = schemaBuilder.AddMapField("DoubleProperties", typeof(string), typeof(double));
                // The double map is given the custom unit type. Because of this, every Get and Set
                // of "DoubleProperties" below passes DisplayUnitType.DUT_CUSTOM, and the two must
                // stay matched.
                mapFieldBuilder.SetUnitType(UnitType.UT_Custom);

                schemaBuilder.AddMapField("BoolProperties", typeof(string), typeof(bool));
                // Finish registers the schema. Storing the result in the static field is what
                // turns on all the other methods in this class.
                s_AnalyticalObjectEntitySchema = schemaBuilder.Finish();
            }
        }

        /// <summary>
        /// Exposes the fixed GUID so other code can look the schema up itself.
        /// </summary>
        public static Guid SchemaGUID
        {
            get { return s_AnalyticalObjectEntitySchemaGUID; }
        }

        /// <summary>
        /// Null until Initialize has run. AnalyticalObjectsDataBase.Initialize passes this value
        /// straight to GetEntity.
        /// </summary>
        public static Schema Schema
        {
            get { return s_AnalyticalObjectEntitySchema; }
        }

        /// <summary>
        /// Overwrites only the Parent field of an entity that CreateEntity already attached. It
        /// returns false in these cases: no schema, a null element, a null or invalid parent id, no
        /// entity on the element, or any exception. In every one of them the element is left
        /// unchanged.
        /// </summary>
        public static bool SetParent(DirectShape analyticalElement, ElementId parentId)
        {
            Entity dsEntity = null;

            if (s_AnalyticalObjectEntitySchema == null)
                return false;

            if (analyticalElement == null)
                return false;

            // An invalid parent is rejected here, before storage is read. A parent id can
            // therefore never be cleared through this method.
            if ((parentId != null) && (parentId != ElementId.InvalidElementId))
            {
                // Retrieve our stored data and add the BRep builder portions
                try
                {
                    dsEntity = analyticalElement.GetEntity(s_AnalyticalObjectEntitySchema);
                    if (!dsEntity.IsValid())
                        return false;

                    dsEntity.Set<ElementId>("Parent", parentId);
                    // GetEntity hands back an Entity that is separate from the element, so the
                    // change is stored only when the entity is written back here.
                    analyticalElement.SetEntity(dsEntity);
                }
                catch (Exception)
                {
                    return false;
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Follows the same pattern as SetParent, but no value is rejected: any integer, including
        /// 0 or a negative number, is stored.
        /// </summary>
        public static bool SetObjectType(DirectShape analyticalElement, int analyticalObjectType)
        {
            Entity dsEntity = null;

            if (s_AnalyticalObjectEntitySchema == null)
                return false;

            if (analyticalElement == null)
                return false;

            // Retrieve our stored data and add the BRep builder portions
            try
            {
                dsEntity = analyticalElement.GetEntity(s_AnalyticalObjectEntitySchema);
                if (!dsEntity.IsValid())
                    return false;

                dsEntity.Set<int>("ObjectType", analyticalObjectType);
                analyticalElement.SetEntity(dsEntity);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Overwrites only TargetView on an existing entity. A null or invalid view id returns
        /// false and leaves the element unchanged.
        /// </summary>
        public static bool SetTargetView(DirectShape analyticalElement, ElementId targetViewId)
        {
            Entity dsEntity = null;

            if (s_AnalyticalObjectEntitySchema == null)
                return false;

            if (analyticalElement == null)
                return false;

            if ((targetViewId != null) && (targetViewId != ElementId.InvalidElementId))
            {
                // Retrieve our stored data and add the BRep builder portions
                try
                {
                    dsEntity = analyticalElement.GetEntity(s_AnalyticalObjectEntitySchema);
                    if (!dsEntity.IsValid())
                        return false;

                    dsEntity.Set<ElementId>("TargetView", targetViewId);
                    analyticalElement.SetEntity(dsEntity);
                }
                catch (Exception)
                {
                    return false;
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The only method that fills GroupId. It fails the same way as SetParent, including when
        /// the element has no entity yet.
        /// </summary>
        public static bool SetGroupId(DirectShape analyticalElement, ElementId dataStorageId)
        {
            Entity dsEntity = null;

            if (s_AnalyticalObjectEntitySchema == null)
                return false;

            if (analyticalElement == null)
                return false;

            if ((dataStorageId != null) && (dataStorageId != ElementId.InvalidElementId))
            {
                // Retrieve our stored data and add the BRep builder portions
                try
                {
                    dsEntity = analyticalElement.GetEntity(s_AnalyticalObjectEntitySchema);
                    if (!dsEntity.IsValid())
                        return false;

                    dsEntity.Set<ElementId>("GroupId", dataStorageId);
                    analyticalElement.SetEntity(dsEntity);
                }
                catch (Exception)
                {
                    return false;
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns InvalidElementId whenever there is no schema, no element, no valid entity, or an
        /// exception. AnalyticalObjectsDataBase.Initialize relies on this: an unresolvable id makes
        /// GetElement return null, which sends the shape down the delete branch.
        /// </summary>
        public static ElementId GetParent(DirectShape analyticalElement)
        {
            Entity dsEntity = null;

            if (s_AnalyticalObjectEntitySchema == null)
                return ElementId.InvalidElementId;

            if (analyticalElement == null)
                return ElementId.InvalidElementId;
            ElementId parentId = ElementId.InvalidElementId;

            // Retrieve our stored data
            try
            {
                dsEntity = analyticalElement.GetEntity(s_AnalyticalObjectEntitySchema);
                if (dsEntity.IsValid())
                {
                    parentId = dsEntity.Get<ElementId>("Parent");
                }
            }
            catch (Exception)
            {
                return ElementId.InvalidElementId;
            }

            return parentId;
        }

        /// <summary>
        /// Returns 0 on every failure path. A stored type of 0 therefore looks the same as a
        /// missing entity, and callers that need to tell them apart must check the entity
        /// themselves.
        /// </summary>
        public static int GetObjectType(DirectShape analyticalElement)
        {
            Entity dsEntity = null;

            if (s_AnalyticalObjectEntitySchema == null)
                return 0;

            if (analyticalElement == null)
                return 0;
            int analyticalObjectType = 0;

            // Retrieve our stored data
            try
            {
                dsEntity = analyticalElement.GetEntity(s_AnalyticalObjectEntitySchema);
                if (dsEntity.IsValid())
                {
                    analyticalObjectType = dsEntity.Get<int>("ObjectType");
                }
            }
            catch (Exception)
            {
                return 0;
            }

            return analyticalObjectType;
        }

        /// <summary>
        /// Reads GroupId. An entity that SetGroupId never touched returns the field's default
        /// rather than InvalidElementId from the failure path.
        /// </summary>
        public static ElementId GetGroupId(DirectShape analyticalElement)
        {
            Entity dsEntity = null;

            if (s_AnalyticalObjectEntitySchema == null)
                return ElementId.InvalidElementId;

            if (analyticalElement == null)
                return ElementId.InvalidElementId;
            ElementId dataStorageId = ElementId.InvalidElementId;

            // Retrieve our stored data
            try
            {
                dsEntity = analyticalElement.GetEntity(s_AnalyticalObjectEntitySchema);
                if (dsEntity.IsValid())
                {
                    dataStorageId = dsEntity.Get<ElementId>("GroupId");
                }
            }
            catch (Exception)
            {
                return ElementId.InvalidElementId;
            }

            return dataStorageId;
        }

        /// <summary>
        /// Returns the view id stored by CreateEntity or SetTargetView, or InvalidElementId on any
        /// failure.
        /// </summary>
        public static ElementId GetTargetView(DirectShape analyticalElement)
        {
            Entity dsEntity = null;

            if (s_AnalyticalObjectEntitySchema == null)
                return ElementId.InvalidElementId;

            if (analyticalElement == null)
                return ElementId.InvalidElementId;
            ElementId targetViewId = ElementId.InvalidElementId;

            // Retrieve our stored data
            try
            {
                dsEntity = analyticalElement.GetEntity(s_AnalyticalObjectEntitySchema);
                if (dsEntity.IsValid())
                {
                    targetViewId = dsEntity.Get<ElementId>("TargetView");
                }
            }
            catch (Exception)
            {
                return ElementId.InvalidElementId;
            }

            return targetViewId;
        }

        /// <summary>
        /// Returns null when there is no schema, no element, or no valid entity, or when any
        /// exception occurs, including the cast below. An entity made by CreateEntity yields an
        /// empty dictionary, not null.
        /// </summary>
        public static Dictionary<string, double> GetDoubleProperties(DirectShape analyticalElement)
        {
            Entity dsEntity = null;

            if (s_AnalyticalObjectEntitySchema == null)
                return null;

            if (analyticalElement == null)
                return null;
            IDictionary<string, double> dictionary = null;

            // Retrieve our stored data
            try
            {
                dsEntity = analyticalElement.GetEntity(s_AnalyticalObjectEntitySchema);
                if (dsEntity.IsValid())
                {
                    // The display unit must match the UT_Custom unit type set on this field in
                    // Initialize.
                    dictionary = dsEntity.Get<IDictionary<string, double>>("DoubleProperties", DisplayUnitType.DUT_CUSTOM);
                    return (Dictionary<string, double>)dictionary;
                }
            }
            catch (Exception)
            {
                return null;
            }

            return null;
        }

        /// <summary>
        /// The bool counterpart of GetDoubleProperties, with the same null returns. No unit is
        /// passed because the unit-type rule applies only to double fields.
        /// </summary>
        public static Dictionary<string, bool> GetBoolProperties(DirectShape analyticalElement)
        {
            Entity dsEntity = null;

            if (s_AnalyticalObjectEntitySchema == null)
                return null;

            if (analyticalElement == null)
                return null;
            IDictionary<string, bool> dictionary = null;

            // Retrieve our stored data
            try
            {
                dsEntity = analyticalElement.GetEntity(s_AnalyticalObjectEntitySchema);
                if (dsEntity.IsValid())
                {
                    dictionary = dsEntity.Get<IDictionary<string, bool>>("BoolProperties");
                    return (Dictionary<string, bool>)dictionary;
                }
            }
            catch (Exception)
            {
                return null;
            }

            return null;
        }


        /// <summary>
        /// Inserts or replaces one entry in the element's double map. For example, setting "Area"
        /// to 12.5 on an empty map adds the key, and setting "Area" to 20 afterwards replaces 12.5.
        /// If the schema or element is missing, or the element has no entity, the call silently
        /// does nothing. Unlike the Set methods above, any exception reaches the caller.
        /// </summary>
        public static void SetDoubleProperty(DirectShape analyticalElement, string propertyName, double propertyValue)
        {
            if ((s_AnalyticalObjectEntitySchema != null) && (analyticalElement != null))
            {
                Entity dsEntity = null;
                IDictionary<string, double> dictProperties = null;

                // Update our property dictionary
                try
                {
                    dsEntity = analyticalElement.GetEntity(s_AnalyticalObjectEntitySchema);
                    if (dsEntity.IsValid())
                    {
                        dictProperties = dsEntity.Get<IDictionary<string, double>>("DoubleProperties", DisplayUnitType.DUT_CUSTOM);

                        // Update the property value
                        if (dictProperties.ContainsKey(propertyName))
                            dictProperties[propertyName] = propertyValue;
                        else
                            dictProperties.Add(propertyName, propertyValue);

                        // The whole updated dictionary is written back, followed by SetEntity.
                        // Without both steps the new value stays only in local memory.
                        dsEntity.Set<IDictionary<string, double>>("DoubleProperties", dictProperties, DisplayUnitType.DUT_CUSTOM);
                        analyticalElement.SetEntity(dsEntity);
                    }
                }
                catch (Exception)
                {
                    // A bare throw rethrows the exception and keeps its original stack trace.
                    throw;
                }
            }
        }

        /// <summary>
        /// Same insert-or-replace logic as SetDoubleProperty, applied to the bool map and without a
        /// display unit.
        /// </summary>
        public static void SetBoolProperty(DirectShape analyticalElement, string propertyName, bool propertyValue)
        {
            if ((s_AnalyticalObjectEntitySchema != null) && (analyticalElement != null))
            {
                Entity dsEntity = null;
                IDictionary<string, bool> dictProperties = null;

                // Update our property dictionary
                try
                {
                    dsEntity = analyticalElement.GetEntity(s_AnalyticalObjectEntitySchema);
                    if (dsEntity.IsValid())
                    {
                        dictProperties = dsEntity.Get<IDictionary<string, bool>>("BoolProperties");

                        // Update the property value
                        if (dictProperties.ContainsKey(propertyName))
                            dictProperties[propertyName] = propertyValue;
                        else
                            dictProperties.Add(propertyName, propertyValue);

                        dsEntity.Set<IDictionary<string, bool>>("BoolProperties", dictProperties);
                        analyticalElement.SetEntity(dsEntity);
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Attaches the full entity to the element. A valid parent id is required, but the target
        /// view id is stored without any check. Calling it on an element that already has an entity
        /// overwrites Parent, ObjectType and TargetView, and resets both property maps to empty, so
        /// any stored properties are lost. GroupId is left as it was.
        /// </summary>
        public static bool CreateEntity(DirectShape analyticalElement, ElementId parentId, int analyticalObjectType, ElementId targetViewId)
        {
            Entity dsEntity = null;

            if (s_AnalyticalObjectEntitySchema == null)
                return false;

            if (analyticalElement == null)
                return false;

            if ((parentId != null) && (parentId != ElementId.InvalidElementId))
            {
                // Retrieve our stored data and add the BRep builder portions
                dsEntity = analyticalElement.GetEntity(s_AnalyticalObjectEntitySchema);
                try
                {
                    // An element without data gets a fresh entity. One that has data keeps its
                    // entity, which means its GroupId survives.
                    if (!dsEntity.IsValid())
                        dsEntity = new Entity(s_AnalyticalObjectEntitySchema);

                    dsEntity.Set<ElementId>("Parent", parentId);
                    dsEntity.Set<int>("ObjectType", analyticalObjectType);
                    dsEntity.Set<ElementId>("TargetView", targetViewId);
                    // Set a default dictionaries foe the double and bool properties
                    Dictionary<string, double> dictDoubleProperties = new Dictionary<string, double>();
                    // The empty map is written so that a later SetDoubleProperty always finds a
                    // dictionary to add to.
                    dsEntity.Set<IDictionary<string, double>>("DoubleProperties", dictDoubleProperties, DisplayUnitType.DUT_CUSTOM);
                    Dictionary<string, bool> dictBoolProperties = new Dictionary<string, bool>();
                    dsEntity.Set<IDictionary<string, bool>>("BoolProperties", dictBoolProperties);
                    // Nothing reaches the element until this call. If any Set above throws, the
                    // catch returns false and the element keeps its previous data.
                    analyticalElement.SetEntity(dsEntity);
                }
                catch (Exception)
                {
                    return false;
                }

                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
