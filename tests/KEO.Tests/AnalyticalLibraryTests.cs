/*
 * Tests three kinds of analytical records kept in a document. Groups are DataStorage elements
 * whose entity holds a type, a view and member ids. Objects are DirectShapes whose entity holds a
 * parent, a type and a target view, and the third kind is analytical 3D views. Each kind has an
 * entity manager that reads and writes its fields, a manager that creates it, and a DataBase that
 * caches the records per document and is rebuilt by Initialize. Most tests call the managers'
 * Initialize first and build their own Document.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Xunit;
using ZenveRix;

namespace KEO.Tests
{
    public class AnalyticalGroupsTests
    {
        [Fact]
        public void GroupsOfAViewAreCreatedListedAndRemoved()
        {
            Document document = new Document();
            Transaction transaction = new Transaction(document, "test");
            transaction.Start();
            View3D view = TestModel.NewView(document, "A");
            View3D other = TestModel.NewView(document, "B");
            // The member list is optional: the AG_Stairs group below is made without one and reads
            // back as an empty list, not null.
            DataStorage rooms = AnalyticalGroupManager.CreateAnalyticalGroup(document, AnalyticalGroup.AG_Rooms, view.Id, new List<ElementId> { view.Id });
            DataStorage empty = AnalyticalGroupManager.CreateAnalyticalGroup(document, AnalyticalGroup.AG_Stairs, view.Id);
            AnalyticalGroupManager.CreateAnalyticalGroup(document, AnalyticalGroup.AG_Forms, other.Id);

            Assert.Equal(AnalyticalGroup.AG_Rooms, AnalyticalGroupEntityManager.GetType(rooms));
            Assert.Equal(new[] { view.Id }, AnalyticalGroupEntityManager.GetMembers(rooms));
            Assert.Empty(AnalyticalGroupEntityManager.GetMembers(empty));
            // Only the groups tied to view come back, in creation order; the AG_Forms group of
            // other is left out.
            Assert.Equal(new[] { rooms.Id, empty.Id }, AnalyticalGroupManager.GetAnalyticalGroups(document, view.Id).Select(g => g.Id));

            // Deletes the storages of view's groups from the document and leaves the group of
            // other alone.
            AnalyticalGroupManager.RemoveGroups(document, view.Id);
            Assert.Null(document.GetElement(rooms.Id));
            Assert.Null(document.GetElement(empty.Id));
            Assert.Single(AnalyticalGroupManager.GetAnalyticalGroups(document, other.Id));
            transaction.Commit();
        }

        [Fact]
        public void DataBaseRebuildsFromTheDocumentWithoutStoragesOfNoType()
        {
            Document document = new Document();
            // The entity manager is initialized before any entity is made. The group database is
            // initialized only after the commit, from what the document then holds.
            AnalyticalGroupEntityManager.Initialize();
            Transaction transaction = new Transaction(document, "test");
            transaction.Start();
            DataStorage kept = DataStorage.Create(document);
            AnalyticalGroupEntityManager.CreateEntity(kept, AnalyticalGroup.AG_Buildings, ElementId.InvalidElementId);
            DataStorage none = DataStorage.Create(document);
            AnalyticalGroupEntityManager.CreateEntity(none, AnalyticalGroup.AG_Other, ElementId.InvalidElementId);
            // Set to AG_None after creation, a type that CreateEntity itself refuses; the rebuilt
            // database skips such a storage.
            AnalyticalGroupEntityManager.SetType(none, AnalyticalGroup.AG_None);
            // Has no group entity at all, so the rebuild leaves it out too.
            DataStorage foreign = DataStorage.Create(document);
            transaction.Commit();

            Assert.True(AnalyticalGroupsDataBase.Initialize(document));
            Dictionary<ElementId, DataStorage> groups = AnalyticalGroupsDataBase.GetAnalyticalGroups(document);
            Assert.Equal(new[] { kept.Id }, groups.Keys);
            // Same, not merely equal: the database returns the very DataStorage object the test
            // created.
            Assert.Same(kept, AnalyticalGroupsDataBase.Get(document, kept.Id));
            Assert.Null(AnalyticalGroupsDataBase.Get(document, foreign.Id));
        }

        [Fact]
        public void MembersAndFacesAreCounted()
        {
            Document document = new Document();
            AnalyticalObjectManager.Initialize();
            AnalyticalGroupsDataBase.Initialize(document);
            new Transaction(document, "test").Start();
            View3D view = TestModel.NewView(document, "A");
            DirectShape box = DirectShape.CreateElement(document, new ElementId(BuiltInCategory.OST_GenericModel));
            box.SetShape(new List<GeometryObject> { TestModel.Box(XYZ.Zero, new XYZ(1, 2, 3)) });
            DirectShape instance = DirectShape.CreateElement(document, new ElementId(BuiltInCategory.OST_GenericModel));
            GeometryElement symbol = new GeometryElement(new GeometryObject[] { TestModel.Box(XYZ.Zero, new XYZ(1, 1, 1)) });
            instance.SetShape(new List<GeometryObject> { new GeometryInstance(symbol, Transform.CreateTranslation(new XYZ(5, 0, 0))) });
            DataStorage group = AnalyticalGroupManager.CreateAnalyticalGroup(document, AnalyticalGroup.AG_Forms, view.Id,
                new List<ElementId> { box.Id, instance.Id, new ElementId(424242) });

            Assert.Equal(3, AnalyticalGroupEntityManager.GetMembersCount(group));
            // Faces of the members' geometry: 6 from the box plus 6 from the box reached through
            // the GeometryInstance, and none for the missing id, which makes 12.
            Assert.Equal(12, AnalyticalGroupEntityManager.GetTotalFacesCount(group));
        }

        [Fact]
        public void EntityManagerRefusesWhatItChecks()
        {
            Document document = new Document();
            // Has no group entity, so every setter below returns false and every getter returns
            // its empty value.
            DataStorage bare = DataStorage.Create(document);
            Assert.False(AnalyticalGroupEntityManager.SetType(null, AnalyticalGroup.AG_Rooms));
            Assert.False(AnalyticalGroupEntityManager.SetName(bare, "нет схемы"));
            // AG_None is refused at creation even though the storage exists.
            Assert.False(AnalyticalGroupEntityManager.CreateEntity(bare, AnalyticalGroup.AG_None, ElementId.InvalidElementId));
            Assert.Equal(AnalyticalGroup.AG_None, AnalyticalGroupEntityManager.GetType(bare));
            Assert.Null(AnalyticalGroupEntityManager.GetMembers(bare));
            Assert.Equal(0, AnalyticalGroupEntityManager.GetMembersCount(bare));
            Assert.Equal(ElementId.InvalidElementId, AnalyticalGroupEntityManager.GetGroupId(bare));
            // A null document gives null, not an empty dictionary.
            Assert.Null(AnalyticalGroupsDataBase.GetAnalyticalGroups(null));
            Assert.False(AnalyticalGroupsDataBase.Remove(document, ElementId.InvalidElementId));
        }
    }

    public class AnalyticalObjectsTests
    {
        [Fact]
        public void AnalyticalObjectCarriesParentTypeAndView()
        {
            Document document = new Document();
            AnalyticalObjectManager.Initialize();
            new Transaction(document, "test").Start();
            View3D view = TestModel.NewView(document, "A");
            DataStorage parent = DataStorage.Create(document);
            // The database knows the new shape at once, as Get below shows, without Initialize
            // being called on the database.
            DirectShape shape = AnalyticalObjectManager.CreateAnalyticalObject(document, parent, AnalyticalObjectType.AOT_Window, view);

            // A built-in category's id has its enum value as its integer value, so casting it back
            // gives the category.
            Assert.Equal(BuiltInCategory.OST_GenericModel, (BuiltInCategory)shape.Category.Id.IntegerValue);
            Assert.Equal(parent.Id, AnalyticalObjectEntityManager.GetParent(shape));
            Assert.Equal((int)AnalyticalObjectType.AOT_Window, AnalyticalObjectEntityManager.GetObjectType(shape));
            Assert.Equal(view.Id, AnalyticalObjectEntityManager.GetTargetView(shape));
            Assert.Same(shape, AnalyticalObjectsDataBase.Get(document, shape.Id));
        }

        [Fact]
        public void DataBaseDropsObjectsWhoseParentIsGoneAndDeletes()
        {
            Document document = new Document();
            AnalyticalObjectManager.Initialize();
            Transaction transaction = new Transaction(document, "test");
            transaction.Start();
            View3D view = TestModel.NewView(document, "A");
            DataStorage parent = DataStorage.Create(document);
            DataStorage lost = DataStorage.Create(document);
            DirectShape kept = AnalyticalObjectManager.CreateAnalyticalObject(document, parent, AnalyticalObjectType.AOT_Room, view);
            DirectShape orphan = AnalyticalObjectManager.CreateAnalyticalObject(document, lost, AnalyticalObjectType.AOT_Room, view);
            // Deleting the parent of orphan leaves an object whose parent id no longer names an
            // element.
            document.Delete(lost.Id);
            transaction.Commit();

            // The rebuild deletes orphan from the document as well, not just from the dictionary.
            AnalyticalObjectsDataBase.Initialize(document);
            Assert.Equal(new[] { kept.Id }, AnalyticalObjectsDataBase.GetAnalyticalObjects(document).Keys);
            Assert.Null(document.GetElement(orphan.Id));

            Assert.True(AnalyticalObjectsDataBase.Remove(document, kept.Id));
            Assert.Null(document.GetElement(kept.Id));
            // Made after Initialize, yet Clear deletes it, so creation itself registers the shape
            // in the database.
            DirectShape again = AnalyticalObjectManager.CreateAnalyticalObject(document, parent, AnalyticalObjectType.AOT_Door, view);
            Assert.True(AnalyticalObjectsDataBase.Clear(document));
            Assert.Null(document.GetElement(again.Id));
            Assert.Empty(AnalyticalObjectsDataBase.GetAnalyticalObjects(document));
        }

        [Fact]
        public void EntityManagerRefusesWhatItChecks()
        {
            Document document = new Document();
            AnalyticalObjectManager.Initialize();
            DirectShape bare = DirectShape.CreateElement(document, new ElementId(BuiltInCategory.OST_GenericModel));
            Assert.False(AnalyticalObjectEntityManager.SetParent(bare, ElementId.InvalidElementId));
            Assert.False(AnalyticalObjectEntityManager.SetObjectType(bare, 5));
            Assert.False(AnalyticalObjectEntityManager.CreateEntity(bare, ElementId.InvalidElementId, 5, ElementId.InvalidElementId));
            Assert.Equal(ElementId.InvalidElementId, AnalyticalObjectEntityManager.GetParent(bare));
            // A null shape gives type 0 and a null document gives null, not an exception.
            Assert.Equal(0, AnalyticalObjectEntityManager.GetObjectType(null));
            Assert.Null(AnalyticalObjectEntityManager.GetDoubleProperties(bare));
            Assert.Null(AnalyticalObjectsDataBase.Get(null, bare.Id));
            Assert.False(AnalyticalObjectsDataBase.Remove(document, ElementId.InvalidElementId));
        }
    }

    public class AnalyticalViewsTests
    {
        [Fact]
        public void AnalyticalViewIsCreatedThenReusedByName()
        {
            Document document = new Document();
            AnalyticalViewManager.Initialize();
            AnalyticalObjectManager.Initialize();
            new Transaction(document, "test").Start();
            View3D parent = TestModel.NewView(document, "Исходный");
            // The name given becomes both the view's name and its stored model name.
            View3D view = AnalyticalViewManager.CreateAnalyticalView3d(document, parent, "Модель [mini]");

            Assert.Equal("Модель [mini]", view.Name);
            // CreateAnalyticalView3d sets discipline and detail level to these integer parameter
            // values.
            Assert.Equal(2, view.get_Parameter(BuiltInParameter.VIEW_DISCIPLINE).AsInteger());
            Assert.Equal(3, view.get_Parameter(BuiltInParameter.VIEW_DETAIL_LEVEL).AsInteger());
            Assert.Equal(parent.Id, AnalyticalViewEntityManager.GetParentViewId(view));
            Assert.Equal("Модель [mini]", AnalyticalViewEntityManager.GetModelName(view));
            Assert.False(string.IsNullOrEmpty(AnalyticalViewEntityManager.GetCreationDateTime(view)));
            Assert.Same(view, AnalyticalViewsDataBase.Get(document, view.Id));

            DirectShape shown = AnalyticalObjectManager.CreateAnalyticalObject(document, parent, AnalyticalObjectType.AOT_Room, view);
            DirectShape hidden = AnalyticalObjectManager.CreateAnalyticalObject(document, parent, AnalyticalObjectType.AOT_Room, view);
            view.HideElements(new List<ElementId> { hidden.Id });
            // A second call with the same name returns the existing view. It deletes the
            // analytical objects that view shows and keeps the hidden one.
            Assert.Same(view, AnalyticalViewManager.CreateAnalyticalView3d(document, parent, "Модель [mini]"));
            Assert.Null(document.GetElement(shown.Id));
            Assert.NotNull(document.GetElement(hidden.Id));
        }

        [Fact]
        public void ClearingOneDocumentKeepsTheViewsOfAnother()
        {
            Document document = new Document();
            Document other = new Document();
            View3D view = TestModel.NewView(document, "A");
            View3D kept = TestModel.NewView(other, "A");
            // The cache is filled directly with Add, with no Initialize.
            AnalyticalViewsDataBase.Add(document, view);
            AnalyticalViewsDataBase.Add(other, kept);

            new Transaction(document, "test").Start();
            // Clear deletes document's cached views from that document and keeps the entries of
            // other, so the cache is held per document.
            Assert.True(AnalyticalViewsDataBase.Clear(document));
            Assert.Null(document.GetElement(view.Id));
            Assert.Same(kept, AnalyticalViewsDataBase.Get(other, kept.Id));
        }
    }
}
