/*
 * Stores per-view analysis settings on Revit View elements through one extensible-storage schema:
 * a parent view id, a creation time string, a model name, numeric step, precision and type values,
 * several flags and a mapping string. Initialize finds or builds the schema and keeps it in a
 * static field that every other method reads, so it must run first. Until then each method returns
 * false or a default value. CreateEntity is the only method that can attach a new entity to a
 * view, while each Set method only rewrites one field of an entity already present, so
 * CreateEntity has to come before them. Get methods read one field and fall back to a default when
 * the schema, the view or the entity is missing, or when the read throws.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace ZenveRix
{
    /// <summary>
    /// All members are static, so the schema reference and the GUID are shared by every caller.
    /// </summary>
    public class AnalyticalViewEntityManager
    {
        /// <summary>
        /// Key used both to look the schema up and to build it; using the same GUID in both places
        /// is what lets Initialize find a schema registered earlier instead of building a second
        /// one.
        /// </summary>
        private static Guid s_AnalyticalViewEntitySchemaGUID;
        /// <summary>
        /// Null until Initialize assigns it; every accessor tests it first and bails out with false
        /// or a default.
        /// </summary>
        private static Schema s_AnalyticalViewEntitySchema;

        /// <summary>
        /// Sets only the GUID and leaves the schema null, so no Revit API call happens during type
        /// initialization.
        /// </summary>
        static AnalyticalViewEntityManager()
        {
            s_AnalyticalViewEntitySchemaGUID = new System.Guid("F5B118EA-DB3D-4C7D-92DD-45D2AAD4EE68");
            s_AnalyticalViewEntitySchema = null;
        }

        /// <summary>
        /// Must run before any get or set; calling it again is harmless because the lookup then
        /// returns the schema already registered.
        /// </summary>
        public static void Initialize()
        {
            // Schema.Lookup returns the schema registered under this GUID in the current session,
            // or null when there is none, in which case it is built below.
            s_AnalyticalViewEntitySchema = Schema.Lookup(s_AnalyticalViewEntitySchemaGUID);
            if (s_AnalyticalViewEntitySchema == null)
            {
                SchemaBuilder schemaBuilder = new SchemaBuilder(s_AnalyticalViewEntitySchemaGUID);
                // Public read and write levels let code outside this vendor read and change the
                // stored fields.
                schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);

                // Vendor id and schema name are descriptive metadata kept with the schema; lookups
                // go by GUID only.
                schemaBuilder.SetVendorId("ALVIRIA");
                schemaBuilder.SetSchemaName("LAM_Model_Data");

                // These field names and types are the contract for every Get and Set below. A name
                // string that differs, or a type argument that does not match, makes the Revit
                // call throw, and the callers catch that and turn it into false or a default.
                schemaBuilder.AddSimpleField("Parent", typeof(ElementId));
                schemaBuilder.AddSimpleField("CreationDateTime", typeof(String));
                schemaBuilder.AddSimpleField("ModelName", typeof(String));

                // Revit requires a unit type for double fields; UT_Custom here is why Step is
                // written and read with DisplayUnitType.DUT_CUSTOM, and the two must stay paired.
                FieldBuilder fieldBuilder_step = schemaBuilder.AddSimpleField("Step", typeof(double));
                fieldBuilder_step.SetUnitType(UnitType.UT_Custom);
                schemaBuilder.AddSimpleField("Precision", typeof(int));

                schemaBuilder.AddSimpleField("Type", typeof(int));
                schemaBuilder.AddSimpleField("Shell", typeof(Boolean));
                schemaBuilder.AddSimpleField("Stairs", typeof(Boolean));
                schemaBuilder.AddSimpleField("Rooms", typeof(Boolean));
                schemaBuilder.AddSimpleField("Forms", typeof(Boolean));
                schemaBuilder.AddSimpleField("Topology", typeof(Boolean));

                schemaBuilder.AddSimpleField("Mapping", typeof(String));

                // Finish registers the schema in the session. Revit keeps a schema fixed once it
                // is registered, so changing this field list under the same GUID would not match
                // schemas already stored in documents.
                s_AnalyticalViewEntitySchema = schemaBuilder.Finish();
            }
        }

        /// <summary>
        /// Null when Initialize has not run.
        /// </summary>
        public static Schema Schema
        {
            get { return s_AnalyticalViewEntitySchema; }
        }

        public static Guid SchemaGUID
        {
            get { return s_AnalyticalViewEntitySchemaGUID; }
        }


        /// <summary>
        /// Rewrites Parent on an existing entity and reports success. Returns false for a missing
        /// schema, a null view, a null or invalid id, a view without an entity, or any exception.
        /// </summary>
        public static Boolean SetParentViewId(View analyticalView, ElementId parentViewId)
        {
            if (s_AnalyticalViewEntitySchema == null)
                return false;

            if (analyticalView == null)
                return false;

            if (parentViewId == null || parentViewId == ElementId.InvalidElementId)
                return false;

            Entity entity = null;

            try
            {
                // GetEntity gives back an entity that is not valid, rather than null, when the
                // view holds no data for this schema.
                entity = analyticalView.GetEntity(s_AnalyticalViewEntitySchema);

                // A view that has never passed through CreateEntity stops here, so setters cannot
                // create storage on their own.
                if (!entity.IsValid())
                    return false;

                // The change is stored on the view only through the SetEntity call below.
                entity.Set<ElementId>("Parent", parentViewId);

                // SetEntity modifies the element, so Revit needs an open transaction at this
                // point; without one it throws and the method returns false.
                analyticalView.SetEntity(entity);
            }

            catch (Exception)
            {
                // Every Revit failure, including a bad field name or a missing transaction,
                // collapses into false, so callers only learn that the write did not happen.
                return false;
            }

            return true;
        }


        /// <summary>
        /// Stores the string as given, with no parsing or format check; null or empty text is
        /// refused with false.
        /// </summary>
        public static Boolean SetCreationDateTime(View analyticalView, String creationDateTimeString)
        {
            if (s_AnalyticalViewEntitySchema == null)
                return false;

            if (analyticalView == null)
                return false;

            if (String.IsNullOrEmpty(creationDateTimeString))
                return false;

            Entity entity = null;

            try
            {
                entity = analyticalView.GetEntity(s_AnalyticalViewEntitySchema);

                if (!entity.IsValid())
                    return false;

                entity.Set<String>("CreationDateTime", creationDateTimeString);

                analyticalView.SetEntity(entity);
            }

            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same flow as SetCreationDateTime for the ModelName field; an empty name is rejected
        /// before the view is touched.
        /// </summary>
        public static Boolean SetModelName(View analyticalView, String modelName)
        {
            if (s_AnalyticalViewEntitySchema == null)
                return false;

            if (analyticalView == null)
                return false;

            if (String.IsNullOrEmpty(modelName))
                return false;

            Entity entity = null;

            try
            {
                entity = analyticalView.GetEntity(s_AnalyticalViewEntitySchema);

                if (!entity.IsValid())
                    return false;

                entity.Set<String>("ModelName", modelName);

                analyticalView.SetEntity(entity);
            }

            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// There is no range check on step: any double, including zero or a negative value, is
        /// passed straight to Revit.
        /// </summary>
        public static Boolean SetStepProperty(View analyticalView, double step)
        {

            if (s_AnalyticalViewEntitySchema == null)
                return false;

            if (analyticalView == null)
                return false;


            Entity entity = null;

            try
            {
                entity = analyticalView.GetEntity(s_AnalyticalViewEntitySchema);

                if (!entity.IsValid())
                    return false;

                // The display unit must agree with the UT_Custom unit type given to Step in
                // Initialize; a mismatched unit makes Set throw.
                entity.Set<double>("Step", step, DisplayUnitType.DUT_CUSTOM);

                analyticalView.SetEntity(entity);
            }

            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Any int is accepted, including zero and negatives; no bounds are enforced here.
        /// </summary>
        public static Boolean SetPrecisionProperty(View analyticalView, int precision)
        {

            if (s_AnalyticalViewEntitySchema == null)
                return false;

            if (analyticalView == null)
                return false;

            Entity entity = null;

            try
            {
                entity = analyticalView.GetEntity(s_AnalyticalViewEntitySchema);

                if (!entity.IsValid())
                    return false;

                entity.Set<int>("Precision", precision);

                analyticalView.SetEntity(entity);
            }

            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Boolean setters check nothing beyond the schema and the view, since both values are
        /// valid. Like the other setters, they need an entity created by CreateEntity.
        /// </summary>
        public static Boolean SetShellProperty(View analyticalView, Boolean shell)
        {

            if (s_AnalyticalViewEntitySchema == null)
                return false;

            if (analyticalView == null)
                return false;

            Entity entity = null;

            try
            {
                entity = analyticalView.GetEntity(s_AnalyticalViewEntitySchema);

                if (!entity.IsValid())
                    return false;

                entity.Set<Boolean>("Shell", shell);

                analyticalView.SetEntity(entity);
            }

            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same checks and failure handling as SetShellProperty, writing the Topology field.
        /// </summary>
        public static Boolean SetTopologyProperty(View analyticalView, Boolean topology)
        {

            if (s_AnalyticalViewEntitySchema == null)
                return false;

            if (analyticalView == null)
                return false;

            Entity entity = null;

            try
            {
                entity = analyticalView.GetEntity(s_AnalyticalViewEntitySchema);

                if (!entity.IsValid())
                    return false;

                entity.Set<Boolean>("Topology", topology);

                analyticalView.SetEntity(entity);
            }

            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike the Boolean setters, this one refuses an empty mapping string, so it cannot clear
        /// Mapping back to empty.
        /// </summary>
        public static Boolean SetMappingProperty(View analyticalView, String mapping)
        {

            if (s_AnalyticalViewEntitySchema == null)
                return false;

            if (analyticalView == null)
                return false;

            if (String.IsNullOrEmpty(mapping))
                return false;

            Entity entity = null;

            try
            {
                entity = analyticalView.GetEntity(s_AnalyticalViewEntitySchema);

                if (!entity.IsValid())
                    return false;

                entity.Set<String>("Mapping", mapping);

                analyticalView.SetEntity(entity);
            }

            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the Type field with no check on the int; GetModelTypeProperty reads it back.
        /// </summary>
        public static Boolean SetModelTypeProperty(View analyticalView, int type)
        {

            if (s_AnalyticalViewEntitySchema == null)
                return false;

            if (analyticalView == null)
                return false;

            Entity entity = null;

            try
            {
                entity = analyticalView.GetEntity(s_AnalyticalViewEntitySchema);

                if (!entity.IsValid())
                    return false;

                entity.Set<int>("Type", type);

                analyticalView.SetEntity(entity);
            }

            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same checks and failure handling as SetShellProperty, writing the Forms field.
        /// </summary>
        public static Boolean SetFormsProperty(View analyticalView, Boolean forms)
        {

            if (s_AnalyticalViewEntitySchema == null)
                return false;

            if (analyticalView == null)
                return false;

            Entity entity = null;

            try
            {
                entity = analyticalView.GetEntity(s_AnalyticalViewEntitySchema);

                if (!entity.IsValid())
                    return false;

                entity.Set<Boolean>("Forms", forms);

                analyticalView.SetEntity(entity);
            }

            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same checks and failure handling as SetShellProperty, writing the Stairs field.
        /// </summary>
        public static Boolean SetStairsProperty(View analyticalView, Boolean stairs)
        {

            if (s_AnalyticalViewEntitySchema == null)
                return false;

            if (analyticalView == null)
                return false;

            Entity entity = null;

            try
            {
                entity = analyticalView.GetEntity(s_AnalyticalViewEntitySchema);

                if (!entity.IsValid())
                    return false;

                entity.Set<Boolean>("Stairs", stairs);

                analyticalView.SetEntity(entity);
            }

            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same checks and failure handling as SetShellProperty, writing the Rooms field.
        /// </summary>
        public static Boolean SetRoomsProperty(View analyticalView, Boolean rooms)
        {

            if (s_AnalyticalViewEntitySchema == null)
                return false;

            if (analyticalView == null)
                return false;

            Entity entity = null;

            try
            {
                entity = analyticalView.GetEntity(s_AnalyticalViewEntitySchema);

                if (!entity.IsValid())
                    return false;

                entity.Set<Boolean>("Rooms", rooms);

                analyticalView.SetEntity(entity);
            }

            catch (Exception)
            {
                return false;
            }

            return true;
        }




        /// <summary>
        /// Returns InvalidElementId both when nothing is stored and on any failure, so callers test
        /// against that value rather than against null.
        /// </summary>
        public static ElementId GetParentViewId(View analyticalView)
        {
            if (s_AnalyticalViewEntitySchema == null)
                return ElementId.InvalidElementId;

            if (analyticalView == null)
                return ElementId.InvalidElementId;

            Entity entity = null;

            ElementId parentViewId = ElementId.InvalidElementId;

            try
            {
                entity = analyticalView.GetEntity(s_AnalyticalViewEntitySchema);

                // Skipping the read on an invalid entity keeps Get from being called on a view
                // that has no data for this schema.
                if (entity.IsValid())
                {
                    parentViewId = entity.Get<ElementId>("Parent");
                }
            }

            catch (Exception)
            {
                return ElementId.InvalidElementId;
            }

            return parentViewId;
        }


        /// <summary>
        /// An empty string means there was no schema, no view, no entity, or the read failed.
        /// Otherwise the stored text comes back unchanged, in whatever format the caller wrote it.
        /// </summary>
        public static String GetCreationDateTime(View analyticalView)
        {
            if (s_AnalyticalViewEntitySchema == null)
                return String.Empty;

            if (analyticalView == null)
                return String.Empty;

            Entity entity = null;

            String creationDateTimeString = String.Empty;

            try
            {
                entity = analyticalView.GetEntity(s_AnalyticalViewEntitySchema);

                if (entity.IsValid())
                {
                    creationDateTimeString = entity.Get<String>("CreationDateTime");
                }
            }

            catch (Exception)
            {
                return String.Empty;
            }

            return creationDateTimeString;
        }

        /// <summary>
        /// Mirrors GetCreationDateTime for ModelName, with String.Empty as the fallback.
        /// </summary>
        public static String GetModelName(View analyticalView)
        {
            if (s_AnalyticalViewEntitySchema == null)
                return String.Empty;

            if (analyticalView == null)
                return String.Empty;

            Entity entity = null;

            String modelName = String.Empty;

            try
            {
                entity = analyticalView.GetEntity(s_AnalyticalViewEntitySchema);

                if (entity.IsValid())
                {
                    modelName = entity.Get<String>("ModelName");
                }
            }

            catch (Exception)
            {
                return String.Empty;
            }

            return modelName;
        }




        /// <summary>
        /// Falls back to 0.0 without reporting an error, so a missing entity and a stored zero look
        /// the same to the caller.
        /// </summary>
        public static double GetStepProperty(View analyticalView)
        {
            double step = 0.0;

            if (s_AnalyticalViewEntitySchema == null)
                return step;

            if (analyticalView == null)
                return step;

            Entity entity = null;
            
            try
            {
                entity = analyticalView.GetEntity(s_AnalyticalViewEntitySchema);

                if (entity.IsValid())
                {
                    // Reading uses the same DUT_CUSTOM unit as writing, so no conversion applies:
                    // a Step written as 2.5 through SetStepProperty reads back as 2.5.
                    step = entity.Get<double>("Step", DisplayUnitType.DUT_CUSTOM);
                }
            }

            catch (Exception)
            {

            }

            // The empty catch above leaves step at 0.0, so exceptions are swallowed rather than
            // surfaced.
            return step;
        }

        /// <summary>
        /// Returns 0 when the value is unset or the read fails; as with Step, a stored zero cannot
        /// be told apart from that fallback.
        /// </summary>
        public static int GetPrecisionProperty(View analyticalView)
        {

            int precision = 0;

            if (s_AnalyticalViewEntitySchema == null)
                return precision;

            if (analyticalView == null)
                return precision;

            Entity entity = null;

            try
            {
                entity = analyticalView.GetEntity(s_AnalyticalViewEntitySchema);

                if (entity.IsValid())
                {
                    precision = entity.Get<int>("Precision");
                }
            }

            catch (Exception)
            {

            }

            return precision;
        }

        /// <summary>
        /// Type defaults to 0 when the schema, view or entity is missing, or when the read throws.
        /// </summary>
        public static int GetModelTypeProperty(View analyticalView)
        {
            int type = 0;

            if (s_AnalyticalViewEntitySchema == null)
                return type;

            if (analyticalView == null)
                return type;

            Entity entity = null;

            try
            {
                entity = analyticalView.GetEntity(s_AnalyticalViewEntitySchema);

                if (entity.IsValid())
                {
                    type = entity.Get<int>("Type");
                }
            }

            catch (Exception)
            {

            }

            return type;
        }

        /// <summary>
        /// Boolean getters default to false, so a false result can mean the flag is off or that the
        /// view has no entity.
        /// </summary>
        public static Boolean GetShellProperty(View analyticalView)
        {
            Boolean shell = false;

            if (s_AnalyticalViewEntitySchema == null)
                return shell;

            if (analyticalView == null)
                return shell;

            Entity entity = null;

            try
            {
                entity = analyticalView.GetEntity(s_AnalyticalViewEntitySchema);

                if (entity.IsValid())
                {
                    shell = entity.Get<Boolean>("Shell");
                }
            }

            catch (Exception)
            {

            }

            return shell;
        }

        /// <summary>
        /// Same fallback rules as GetShellProperty, reading Forms.
        /// </summary>
        public static Boolean GetFormsProperty(View analyticalView)
        {
            Boolean forms = false;

            if (s_AnalyticalViewEntitySchema == null)
                return forms;

            if (analyticalView == null)
                return forms;

            Entity entity = null;

            try
            {
                entity = analyticalView.GetEntity(s_AnalyticalViewEntitySchema);

                if (entity.IsValid())
                {
                    forms = entity.Get<Boolean>("Forms");
                }
            }

            catch (Exception)
            {

            }

            return forms;
        }

        /// <summary>
        /// Same fallback rules as GetShellProperty, reading Stairs.
        /// </summary>
        public static Boolean GetStairsProperty(View analyticalView)
        {
            Boolean stairs = false;

            if (s_AnalyticalViewEntitySchema == null)
                return stairs;

            if (analyticalView == null)
                return stairs;

            Entity entity = null;

            try
            {
                entity = analyticalView.GetEntity(s_AnalyticalViewEntitySchema);

                if (entity.IsValid())
                {
                    stairs = entity.Get<Boolean>("Stairs");
                }
            }

            catch (Exception)
            {

            }

            return stairs;
        }

        /// <summary>
        /// Same fallback rules as GetShellProperty, reading Rooms.
        /// </summary>
        public static Boolean GetRoomsProperty(View analyticalView)
        {
            Boolean rooms = false;

            if (s_AnalyticalViewEntitySchema == null)
                return rooms;

            if (analyticalView == null)
                return rooms;

            Entity entity = null;

            try
            {
                entity = analyticalView.GetEntity(s_AnalyticalViewEntitySchema);

                if (entity.IsValid())
                {
                    rooms = entity.Get<Boolean>("Rooms");
                }
            }

            catch (Exception)
            {

            }

            return rooms;
        }

        /// <summary>
        /// Same fallback rules as GetShellProperty, reading Topology.
        /// </summary>
        public static Boolean GetTopologyProperty(View analyticalView)
        {
            Boolean topology = false;

            if (s_AnalyticalViewEntitySchema == null)
                return topology;

            if (analyticalView == null)
                return topology;

            Entity entity = null;

            try
            {
                entity = analyticalView.GetEntity(s_AnalyticalViewEntitySchema);

                if (entity.IsValid())
                {
                    topology = entity.Get<Boolean>("Topology");
                }
            }

            catch (Exception)
            {

            }

            return topology;
        }

        /// <summary>
        /// Returns String.Empty when the schema, view or entity is missing, or when the read
        /// throws.
        /// </summary>
        public static String GetMappingProperty(View analyticalView)
        {
            String mapping = String.Empty;

            if (s_AnalyticalViewEntitySchema == null)
                return mapping;

            if (analyticalView == null)
                return mapping;

            Entity entity = null;

            try
            {
                entity = analyticalView.GetEntity(s_AnalyticalViewEntitySchema);

                if (entity.IsValid())
                {
                    mapping = entity.Get<String>("Mapping");
                }
            }

            catch (Exception)
            {

            }

            return mapping;
        }


        /// <summary>
        /// Attaches a new entity to the view, or updates the existing one, with parent, creation
        /// time and model name. All three are required, and this is the only method that turns a
        /// view without storage into one the setters accept.
        /// </summary>
        public static Boolean CreateEntity(View analyticalView, ElementId parentViewId,  String creationDateTimeString, String modelName)
        {
            if (s_AnalyticalViewEntitySchema == null)
                return false;

            if (analyticalView == null)
                return false;

            if (parentViewId == null || parentViewId == ElementId.InvalidElementId)
                return false;

            if (String.IsNullOrEmpty(creationDateTimeString))
                return false;

            if (String.IsNullOrEmpty(modelName))
                return false;

            // The existing entity is fetched first so that its other fields survive the rewrite.
            Entity entity = analyticalView.GetEntity(s_AnalyticalViewEntitySchema);

            try
            {
                if (!entity.IsValid())
                {
                    // Only Parent, CreationDateTime and ModelName are written here; the remaining
                    // fields of a fresh entity hold nothing until their setters run.
                    entity = new Entity(s_AnalyticalViewEntitySchema);
                }

                entity.Set<ElementId>("Parent", parentViewId);
                entity.Set<String>("CreationDateTime", creationDateTimeString);
                entity.Set<String>("ModelName", modelName);

                // Like the setters, this needs an open transaction; any exception makes the method
                // return false.
                analyticalView.SetEntity(entity);
            }

            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
