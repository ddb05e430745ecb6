/*
 * Runs LightingModelCommand and LightingModelTopologyCreator on a building read from house.txt. It
 * checks the lighting model they build: the new analytical view, its DirectShapes counted by
 * object type, their parameters and the groups that list them. Open makes a fresh application and
 * document for each test, and Click runs the command on the active view. The helpers read the
 * results back through the analytical databases and entity managers, limited to one view. Some
 * tests hide elements first, and others drive the creator directly with chosen element lists and
 * limits.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Xunit;
using ZenveRix;

namespace KEO.Tests
{
    public class TopologyCreatorTests
    {
        // the part 004 example's building, shipped beside the tests: a room with a window and a door in its external walls,
        // stairs, and a mass beside; more lines can be added to it
        private static UIApplication Open(string moreLines = "")
        {
            // CodeBase is a URI; passing it through Uri gives a file path, whose directory holds
            // both the test assembly and house.txt.
            string house = Path.Combine(Path.GetDirectoryName(new System.Uri(typeof(TopologyCreatorTests).Assembly.CodeBase).LocalPath), "house.txt");
            string file = Path.GetTempFileName();
            // Extra lines go into a temporary copy, so the shipped file never changes. The copy is
            // deleted right after opening, so opening must have read it in full.
            File.WriteAllText(file, File.ReadAllText(house) + moreLines);
            UIApplication application = new UIApplication(new Autodesk.Revit.ApplicationServices.Application());
            application.OpenAndActivateDocument(file);
            File.Delete(file);
            return application;
        }

        private static Result Click(UIApplication application)
        {
            string message = null;
            return new LightingModelCommand().Execute(new ExternalCommandData { Application = application }, ref message, new ElementSet());
        }

        /// <summary>
        /// Analytical objects of the whole document, kept only where the target view is view, so a
        /// model made for another view is not counted.
        /// </summary>
        private static List<DirectShape> Shapes(Document document, View view) => AnalyticalObjectsDataBase.GetAnalyticalObjects(document).Values
            .Where(s => AnalyticalObjectEntityManager.GetTargetView(s) == view.Id).ToList();

        private static Dictionary<int, int> CountByType(Document document, View view) =>
            Shapes(document, view).GroupBy(AnalyticalObjectEntityManager.GetObjectType).ToDictionary(g => g.Key, g => g.Count());

        /// <summary>
        /// ToDictionary throws on a repeated key, so these tests also require at most one group of
        /// each type per view.
        /// </summary>
        private static Dictionary<AnalyticalGroup, List<ElementId>> Groups(Document document, View view) => AnalyticalGroupManager.GetAnalyticalGroups(document, view.Id)
            .ToDictionary(AnalyticalGroupEntityManager.GetType, AnalyticalGroupEntityManager.GetMembers);

        private static void Hide(Document document, IEnumerable<Element> elements)
        {
            // HideElements changes the view, which Revit allows only inside an open transaction.
            using (Transaction transaction = new Transaction(document, "hide"))
            {
                transaction.Start();
                document.ActiveView.HideElements(elements.Select(e => e.Id).ToList());
                transaction.Commit();
            }
        }

        // the group types as numbers, in order: aliased enum members print ambiguously
        private static int[] GroupTypes(params AnalyticalGroup[] types) => types.Select(t => (int)t).OrderBy(t => t).ToArray();

        [Fact]
        public void CommandCreatesTheLightingModelOfTheActiveView()
        {
            UIApplication application = Open();
            Document document = application.ActiveUIDocument.Document;
            // Captured before the command, which then makes its new analytical view the active
            // one.
            View parent = document.ActiveView;

            Assert.Equal(Result.Succeeded, Click(application));
            View view = document.ActiveView;
            Assert.NotSame(parent, view);
            Assert.Equal(parent.Id, AnalyticalViewEntityManager.GetParentViewId(view));
            Assert.Equal("[mini](ОПМ)-(3D)-1", AnalyticalViewEntityManager.GetModelName(view));
            Assert.Equal((int)AnalyticalModelType.AMT_SpacePlaning, AnalyticalViewEntityManager.GetModelTypeProperty(view));
            Assert.DoesNotContain(document.Application.Documents, d => d != document);   // the family documents read are closed
            // One object of each type from 1 to 6 and of type 10, two of type 8 and four of type
            // 9. Types 8 and 10 disappear when stairs and masses are hidden.
            Assert.Equal(new Dictionary<int, int> { { 1, 1 }, { 2, 1 }, { 3, 1 }, { 4, 1 }, { 5, 1 }, { 6, 1 }, { 8, 2 }, { 9, 4 }, { 10, 1 } }, CountByType(document, view));

            DirectShape glass = Shapes(document, view).Single(s => AnalyticalObjectEntityManager.GetObjectType(s) == (int)AnalyticalObjectType.AOT_Window);
            Assert.True(AnalyticalObjectEntityManager.GetBoolProperties(glass)["IsExternal"]);
            Assert.Equal(0.45, AnalyticalObjectEntityManager.GetDoubleProperties(glass)["GlassDepth"], 6);
            // A 4 × 5 area less two 0.15-wide strips of length 4 and two of length 5 - 0.3, so the
            // corners are not subtracted twice: 20 - 1.2 - 1.41 = 17.39.
            Assert.Equal(4 * 5 - 2 * 0.15 * 4 - 2 * 0.15 * (5 - 0.3), AnalyticalObjectEntityManager.GetDoubleProperties(glass)["TotalGlassArea"], 6);
            foreach (DirectShape shape in Shapes(document, view))
            {
                Assert.Equal(0.5, shape.LookupParameter(LightingModelTopologyCreator.DiffuseReflectionParameterName).AsDouble());
                Assert.Equal(0, shape.LookupParameter(LightingModelTopologyCreator.DirectReflectionParameterName).AsDouble());
            }
            // Ordinal order keeps the expected list free of culture sort rules. The empty string
            // comes first, so at least one shape has an empty object type name.
            Assert.Equal(new[] { "", "Двери", "Лестница", "Оболочка зданий", "Оболочка помещения", "Оболочка форм", "Окно", "Помещения" },
                Shapes(document, view).Select(s => s.LookupParameter(LightingModelTopologyCreator.ObjectTypeParameterName).AsString()).Distinct().OrderBy(s => s, System.StringComparer.Ordinal));

            Dictionary<AnalyticalGroup, List<ElementId>> groups = Groups(document, view);
            Assert.Equal(GroupTypes(AnalyticalGroup.AG_Buildings, AnalyticalGroup.AG_BuildingShells, AnalyticalGroup.AG_ExternalWindows, AnalyticalGroup.AG_ExternalDoors,
                AnalyticalGroup.AG_Rooms, AnalyticalGroup.AG_RoomShells, AnalyticalGroup.AG_Stairs), GroupTypes(groups.Keys.ToArray()));
            Assert.Equal(4, groups[AnalyticalGroup.AG_BuildingShells].Count);
            // Every member of the Buildings group is a type 10 object.
            Assert.All(groups[AnalyticalGroup.AG_Buildings], id => Assert.Equal(10, AnalyticalObjectEntityManager.GetObjectType((DirectShape)document.GetElement(id))));
            // Membership works both ways: each member's entity names the storage of the group that
            // lists it.
            foreach (DataStorage group in AnalyticalGroupManager.GetAnalyticalGroups(document, view.Id))
                Assert.All(AnalyticalGroupEntityManager.GetMembers(group), id => Assert.Equal(group.Id, AnalyticalObjectEntityManager.GetGroupId((DirectShape)document.GetElement(id))));
        }

        [Fact]
        public void CommandOnAViewThatShowsNothingMakesAnEmptyModel()
        {
            UIApplication application = Open();
            Document document = application.ActiveUIDocument.Document;
            // Every non-type element the active view shows is hidden, so the command finds nothing
            // to model.
            Hide(document, new FilteredElementCollector(document, document.ActiveView.Id).WhereElementIsNotElementType());
            Assert.Equal(Result.Succeeded, Click(application));
            // The command still succeeds and names the model as in the first test, but makes no
            // shapes and no groups.
            Assert.Equal("[mini](ОПМ)-(3D)-1", AnalyticalViewEntityManager.GetModelName(document.ActiveView));
            Assert.Empty(Shapes(document, document.ActiveView));
            Assert.Empty(Groups(document, document.ActiveView));
        }

        [Fact]
        public void CommandGathersOnlyWhatTheActiveViewShows()
        {
            UIApplication application = Open();
            Document document = application.ActiveUIDocument.Document;
            // With masses and stairs hidden, types 10 and 8 are left out, while the four type 9
            // objects remain.
            Hide(document, new FilteredElementCollector(document).OfCategory(BuiltInCategory.OST_Mass).WhereElementIsNotElementType().Concat(
                new FilteredElementCollector(document).OfClass(typeof(Stairs))));
            Click(application);
            Dictionary<int, int> types = CountByType(document, document.ActiveView);
            Assert.False(types.ContainsKey(10));
            Assert.False(types.ContainsKey(8));
            Assert.Equal(4, types[9]);
        }

        [Fact]
        public void UpdateRebuildsTheModelAndItsGroupsFromWhatItIsGiven()
        {
            UIApplication application = Open();
            Document document = application.ActiveUIDocument.Document;
            Click(application);
            View view = document.ActiveView;
            List<DirectShape> before = Shapes(document, view);

            LightingModelTopologyCreator creator = new LightingModelTopologyCreator(document);
            // Only rooms are given to the creator, so the rebuilt model has no windows, doors,
            // stairs or forms.
            creator.SetRooms(new FilteredElementCollector(document).OfClass(typeof(Room)).Cast<SpatialElement>().ToList());
            // Update deletes every shape of view's previous model before building from the rooms,
            // which leaves types 1 and 2 and only the Rooms and RoomShells groups.
            creator.Update(view);
            Assert.All(before, s => Assert.Null(document.GetElement(s.Id)));
            Assert.Equal(new Dictionary<int, int> { { 1, 1 }, { 2, 1 } }, CountByType(document, view));
            Assert.Equal(GroupTypes(AnalyticalGroup.AG_Rooms, AnalyticalGroup.AG_RoomShells), GroupTypes(Groups(document, view).Keys.ToArray()));
        }

        // two of each in the building, one of each made
        [Fact]
        public void MaxCountsLimitTheObjectsCreated()
        {
            Document document = Open("room R2 30 0.5 0 35 5 10\nwindow S 4 3 3 4\ndoor W 4 3 7\nmass 70 0 0 80 10 30\n").ActiveUIDocument.Document;
            LightingModelTopologyCreator creator = new LightingModelTopologyCreator(document) { MaxRoomsCount = 1, MaxWindowsCount = 1, MaxDoorsCount = 1, MaxFormsCount = 1 };
            creator.SetRooms(new FilteredElementCollector(document).OfClass(typeof(Room)).Cast<SpatialElement>().ToList());
            creator.SetWindows(new FilteredElementCollector(document).OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_Windows).Cast<FamilyInstance>().ToList());
            creator.SetDoors(new FilteredElementCollector(document).OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_Doors).Cast<FamilyInstance>().ToList());
            // Each mass is passed with a null reference set.
            creator.SetExternalShellObjects(new FilteredElementCollector(document).OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_Mass).ToDictionary(e => e.Id, e => (HashSet<Reference>)null));
            // Create returns the view of the model it built, and the objects targeting that view
            // are counted.
            Dictionary<int, int> types = CountByType(document, creator.Create(document.ActiveView, "[mini]"));
            Assert.Equal(1, types[(int)AnalyticalObjectType.AOT_Room]);
            Assert.Equal(1, types[(int)AnalyticalObjectType.AOT_Window]);
            Assert.Equal(1, types[(int)AnalyticalObjectType.AOT_Door]);
            Assert.Equal(1, types[(int)AnalyticalObjectType.AOT_ShadingObject]);
        }
    }
}
