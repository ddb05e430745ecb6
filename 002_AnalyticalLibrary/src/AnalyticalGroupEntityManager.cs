/*
 * Stores analytical group data on Revit DataStorage elements through one Extensible Storage schema
 * with five fields: an int type, a name, a target view id, a group id and a list of member ids.
 * Every accessor first makes sure the schema object is loaded, calling Initialize while the static
 * field is still null, and then reads or writes the DataStorage's entity. CreateEntity is the only
 * method that attaches an entity; the Set methods only update one that already exists and report
 * false otherwise, so CreateEntity has to run first. Getters fall back to AG_None, an empty
 * string, InvalidElementId or null when the element or entity is missing or a read throws, and
 * setters return false on any exception.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;
using System.Collections.Generic;

namespace ZenveRix
{
    public class AnalyticalGroupEntityManager
    {
        /// <summary>
        /// Fixed identity of the schema; Schema.Lookup and SchemaBuilder both key on it, so stored
        /// entities are found again only while this value stays the same.
        /// </summary>
        private static System.Guid s_AnalyticalGroupEntitySchemaGUID = new System.Guid("D4D14986-D232-4BB9-970D-837FD827682B");

        /// <summary>
        /// Cached schema object, null until Initialize runs; every public method checks it and
        /// initializes lazily, so the Schema property can still return null if none of them has
        /// been called yet.
        /// </summary>
        private static Schema s_AnalyticalGroupEntitySchema = null;
        /// <summary>
        /// Reuses the schema if one with this GUID is already registered in the session, for
        /// example by an opened document that carries it, and otherwise builds and registers it.
        /// Because the builder runs only when the lookup finds nothing, the field layout below
        /// takes effect only the first time the GUID is registered.
        /// </summary>
        public static void Initialize()
        {
            s_AnalyticalGroupEntitySchema = Schema.Lookup(s_AnalyticalGroupEntitySchemaGUID);
            if (s_AnalyticalGroupEntitySchema == null)
            {
                SchemaBuilder schemaBuilder = new SchemaBuilder(s_AnalyticalGroupEntitySchemaGUID);
                // Public read and write access lets any add-in read and change these entities.
                schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);
                schemaBuilder.SetVendorId("ALVIRIA");
                schemaBuilder.SetSchemaName("LAM_Analytical_Group_Data");

                // These field names are the string keys used by every Get and Set call below; a
                // key that does not match makes those calls throw, which they turn into false or a
                // default result.
                schemaBuilder.AddSimpleField("Type", typeof(int));
                schemaBuilder.AddSimpleField("Name", typeof(string));
                schemaBuilder.AddSimpleField("TargetView", typeof(ElementId));
                schemaBuilder.AddSimpleField("GroupId", typeof(ElementId));
                // Members is an array field, so it is always read and written as IList<ElementId>.
                schemaBuilder.AddArrayField("Members", typeof(ElementId));

                s_AnalyticalGroupEntitySchema = schemaBuilder.Finish();
            }
        }

        public static Guid SchemaGUID
        {
            get { return s_AnalyticalGroupEntitySchemaGUID; }
        }

        public static Schema Schema
        {
            get { return s_AnalyticalGroupEntitySchema; }
        }

        /// <summary>
        /// Replaces only the Type field of an existing entity: GetEntity returns an invalid entity
        /// when none is attached, and the method then returns false instead of creating one. The
        /// enum is stored as its int value, and SetEntity writes the whole entity back; Revit
        /// throws when no transaction is open, and that also becomes false.
        /// </summary>
        public static bool SetType(DataStorage dataStorage, AnalyticalGroup type)
        {
            Entity entity = null;
            if (s_AnalyticalGroupEntitySchema == null)
            {
                Initialize();
            }
            if (dataStorage == null)
                return false;
            try
            {
                entity = dataStorage.GetEntity(s_AnalyticalGroupEntitySchema);
                if (entity.IsValid() == false)
                {
                    return false;
                }
                entity.Set<int>("Type", (int)type);
                dataStorage.SetEntity(entity);
            }
            catch (Exception exc)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same update-only pattern as SetType, applied to the Name field.
        /// </summary>
        public static bool SetName(DataStorage dataStorage, string name)
        {
            Entity entity = null;
            if (s_AnalyticalGroupEntitySchema == null)
            {
                Initialize();
            }
            if (dataStorage == null)
                return false;
            try
            {
                entity = dataStorage.GetEntity(s_AnalyticalGroupEntitySchema);
                if (entity.IsValid() == false)
                {
                    return false;
                }
                entity.Set<string>("Name", name);
                dataStorage.SetEntity(entity);
            }
            catch (Exception exc)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same update-only pattern, applied to the TargetView field that AnalyticalGroupManager
        /// filters on.
        /// </summary>
        public static bool SetTargetView(DataStorage dataStorage, ElementId viewId)
        {
            Entity entity = null;
            if (s_AnalyticalGroupEntitySchema == null)
            {
                Initialize();
            }
            if (dataStorage == null)
                return false;
            try
            {
                entity = dataStorage.GetEntity(s_AnalyticalGroupEntitySchema);
                if (entity.IsValid() == false)
                {
                    return false;
                }
                entity.Set<ElementId>("TargetView", viewId);
                dataStorage.SetEntity(entity);
            }
            catch (Exception exc)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same update-only pattern; the whole Members array is replaced by the given list.
        /// </summary>
        public static bool SetMembers(DataStorage dataStorage, List<ElementId> members)
        {
            Entity entity = null;
            if (s_AnalyticalGroupEntitySchema == null)
            {
                Initialize();
            }
            if (dataStorage == null)
                return false;
            try
            {
                entity = dataStorage.GetEntity(s_AnalyticalGroupEntitySchema);
                if (entity.IsValid() == false)
                {
                    return false;
                }
                entity.Set<IList<ElementId>>("Members", members);
                dataStorage.SetEntity(entity);
            }
            catch (Exception exc)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The id passed in, named dataStorageId, is written to the GroupId field.
        /// </summary>
        public static bool SetGroupId(DataStorage dataStorage, ElementId dataStorageId)
        {
            Entity entity = null;
            if (s_AnalyticalGroupEntitySchema == null)
            {
                Initialize();
            }
            if (dataStorage == null)
                return false;
            try
            {
                entity = dataStorage.GetEntity(s_AnalyticalGroupEntitySchema);
                if (entity.IsValid() == false)
                {
                    return false;
                }
                entity.Set<ElementId>("GroupId", dataStorageId);
                dataStorage.SetEntity(entity);
            }
            catch (Exception exc)
            {
                return false;
            }
            return true;
        }



        /// <summary>
        /// Returns AG_None for a null element, a missing entity or a failed read; otherwise the
        /// stored int is cast back to the enum without checking that it names a defined member.
        /// </summary>
        public static AnalyticalGroup GetType(DataStorage dataStorage)
        {
            Entity entity = null;
            if (s_AnalyticalGroupEntitySchema == null)
            {
                Initialize();
            }
            if (dataStorage == null)
                return AnalyticalGroup.AG_None;
            AnalyticalGroup type = AnalyticalGroup.AG_None;
            try
            {
                entity = dataStorage.GetEntity(s_AnalyticalGroupEntitySchema);
                if (entity.IsValid() == true)
                {
                    type = (AnalyticalGroup)entity.Get<int>("Type");
                }
            }
            catch (Exception exc)
            {
            }
            return type;
        }

        /// <summary>
        /// Starts from string.Empty so callers get an empty string, not null, when the element is
        /// null, has no entity, or the read throws.
        /// </summary>
        public static string GetName(DataStorage dataStorage)
        {
            Entity entity = null;
            string name = null;
            if (s_AnalyticalGroupEntitySchema == null)
            {
                Initialize();
            }
            name = string.Empty;
            if (dataStorage != null)
            {
                try
                {
                    entity = dataStorage.GetEntity(s_AnalyticalGroupEntitySchema);
                    if (entity.IsValid() == true)
                    {
                        name = entity.Get<string>("Name");
                    }
                }
                catch (Exception exc)
                {
                }
            }
            return name;
        }

        /// <summary>
        /// Returns InvalidElementId unless a valid entity supplies a stored GroupId.
        /// </summary>
        public static ElementId GetGroupId(DataStorage dataStorage)
        {
            Entity entity = null;
            ElementId groupId = null;
            if (s_AnalyticalGroupEntitySchema == null)
            {
                Initialize();
            }
            groupId = ElementId.InvalidElementId;
            if (dataStorage != null)
            {
                try
                {
                    entity = dataStorage.GetEntity(s_AnalyticalGroupEntitySchema);
                    if (entity.IsValid() == true)
                    {
                        groupId = entity.Get<ElementId>("GroupId");
                    }

                }
                catch (Exception exc)
                {
                }
            }
            return groupId;
        }

        /// <summary>
        /// Same fallback as GetGroupId. AnalyticalGroupManager compares this result with a view id
        /// to select groups, so an element without an entity matches only when the requested id is
        /// InvalidElementId.
        /// </summary>
        public static ElementId GetTargetView(DataStorage dataStorage)
        {
            Entity entity = null;
            ElementId targetViewId = null;
            if (s_AnalyticalGroupEntitySchema == null)
            {
                Initialize();
            }
            targetViewId = ElementId.InvalidElementId;
            if (dataStorage != null)
            {
                try
                {
                    entity = dataStorage.GetEntity(s_AnalyticalGroupEntitySchema);
                    if (entity.IsValid() == true)
                    {
                        targetViewId = entity.Get<ElementId>("TargetView");
                    }

                }
                catch (Exception exc)
                {
                }
            }
            return targetViewId;
        }

        /// <summary>
        /// Returns null, not an empty list, when the element is null, has no entity or the read
        /// fails; an entity made by the three-argument CreateEntity yields an empty list.
        /// </summary>
        public static List<ElementId> GetMembers(DataStorage dataStorage)
        {
            Entity entity = null;
            List<ElementId> members = null;
            if (s_AnalyticalGroupEntitySchema == null)
            {
                Initialize();
            }
            if (dataStorage == null)
                return null;
            members = null;
            try
            {
                entity = dataStorage.GetEntity(s_AnalyticalGroupEntitySchema);
                if (entity.IsValid() == false)
                {
                    return null;
                }
                members = (List<ElementId>)entity.Get<IList<ElementId>>("Members");
            }
            catch (Exception exc)
            {
            }
            return members;
        }

        /// <summary>
        /// Treats a null from GetMembers as zero, so a missing entity and an empty member list both
        /// give 0.
        /// </summary>
        public static int GetMembersCount(DataStorage dataStorage)
        {
            List<ElementId> members = GetMembers(dataStorage);
            if (members != null)
            {
                return members.Count;
            }
            return 0;
        }

        /// <summary>
        /// Counts faces in each member's geometry using default geometry Options: a Solid adds its
        /// face count, a standalone Face adds one, and a GeometryInstance is opened one level with
        /// GetInstanceGeometry and its solids and faces are counted the same way. Members that no
        /// longer exist or have no geometry are skipped. For example, one member yielding a
        /// six-face Solid and another yielding an instance that holds a six-face Solid give 12. Any
        /// exception stops the walk and returns the total reached so far.
        /// </summary>
        public static int GetTotalFacesCount(DataStorage dataStorage)
        {
            int total = 0;

            try
            {
                List<ElementId> members = GetMembers(dataStorage);
                if (members != null)
                {
                    Autodesk.Revit.DB.Options geomOptions = new Autodesk.Revit.DB.Options();
                    Autodesk.Revit.DB.Document dbDoc = dataStorage.Document;
                    foreach (ElementId id in members)
                    {
                        Autodesk.Revit.DB.Element element = dbDoc.GetElement(id);
                        if (element == null)
                            continue;
                        Autodesk.Revit.DB.GeometryElement geomElement = element.get_Geometry(geomOptions);
                        if (geomElement == null)
                            continue;
                        foreach (Autodesk.Revit.DB.GeometryObject geomObj in geomElement)
                        {
                            // Type tests compare exact runtime classes, so only Solid,
                            // GeometryInstance, Face and classes deriving directly from Face are
                            // counted; other objects such as curves add nothing.
                            if (geomObj.GetType() == typeof(Autodesk.Revit.DB.Solid))
                            {
                                total += ((Autodesk.Revit.DB.Solid)geomObj).Faces.Size;
                                continue;
                            }
                            if (geomObj.GetType() == typeof(Autodesk.Revit.DB.Face)
                            || geomObj.GetType().BaseType == typeof(Autodesk.Revit.DB.Face))
                            {
                                total++;
                                continue;
                            }
                            if (geomObj.GetType() == typeof(Autodesk.Revit.DB.GeometryInstance))
                            {
                                // Inside the instance, objects other than Solid and Face,
                                // including nested instances, add nothing.
                                foreach (Autodesk.Revit.DB.GeometryObject instObj in ((Autodesk.Revit.DB.GeometryInstance)geomObj).GetInstanceGeometry())
                                {
                                    if (instObj.GetType() == typeof(Autodesk.Revit.DB.Solid))
                                    {
                                        total += ((Autodesk.Revit.DB.Solid)instObj).Faces.Size;
                                        continue;
                                    }
                                    if (instObj.GetType() == typeof(Autodesk.Revit.DB.Face)
                                       || instObj.GetType().BaseType == typeof(Autodesk.Revit.DB.Face))
                                    {
                                        total++;  // found a Face  
                                        continue;
                                    }
                                }
                                continue;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            { }
            return total;
        }

        /// <summary>
        /// Attaches or overwrites the group entity. An existing entity is reused, so its Name and
        /// GroupId are kept; otherwise a new one is built. Type, TargetView and Members are then
        /// written. AG_None is rejected as a type, and false is returned when a Set or SetEntity
        /// call throws, for example outside a transaction.
        /// </summary>
        public static bool CreateEntity(DataStorage dataStorage, AnalyticalGroup type, ElementId targetViewId, List<ElementId> members)
        {
            Entity entity = null;
            if (s_AnalyticalGroupEntitySchema == null)
            {
                Initialize();
            }
            if (dataStorage == null)
                return false;
            if (type == AnalyticalGroup.AG_None)
                return false;
            entity = dataStorage.GetEntity(s_AnalyticalGroupEntitySchema);
            try
            {
                if (entity.IsValid() == false)
                {
                    entity = new Entity(s_AnalyticalGroupEntitySchema);
                }

                entity.Set<int>("Type", (int)type);
                entity.Set<ElementId>("TargetView", targetViewId);
                entity.Set<IList<ElementId>>("Members", members);

                dataStorage.SetEntity(entity);
            }
            catch (Exception exc)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same as the four-argument overload, but it always writes an empty Members list, so a
        /// group created here reports 0 members until SetMembers is called.
        /// </summary>
        public static bool CreateEntity(DataStorage dataStorage, AnalyticalGroup type, ElementId targetViewId)
        {
            Entity entity = null;
            if (s_AnalyticalGroupEntitySchema == null)
            {
                Initialize();
            }
            if (dataStorage == null)
                return false;
            if (type == AnalyticalGroup.AG_None)
                return false;
            entity = dataStorage.GetEntity(s_AnalyticalGroupEntitySchema);
            try
            {
                if (entity.IsValid() == false)
                {
                    entity = new Entity(s_AnalyticalGroupEntitySchema);
                }
                entity.Set<int>("Type", (int)type);
                entity.Set<ElementId>("TargetView", targetViewId);
                entity.Set<IList<ElementId>>("Members", new List<ElementId> { });
                dataStorage.SetEntity(entity);
            }
            catch (Exception exc)
            {
                return false;
            }
            return true;
        }
    }
}
