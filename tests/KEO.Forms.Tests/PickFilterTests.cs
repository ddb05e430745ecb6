/*
 * Checks three pick filters on the lighting model made by LightingModel.Build. The filter made
 * without the document allows shapes of every group tested, while the other two allow only
 * buildings and building shells. Shapes given the temporary name or the results name are refused
 * by all three. Once another 3D view is active, the model's wall is allowed by the first filter
 * alone. A building renamed as temporary is allowed only by the second filter, and the sun
 * settings element only by the first and third.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Xunit;
using ZenveRix;

namespace KEO.Forms.Tests
{
    public class PickFilterTests
    {
        /// <summary>
        /// Filters are built from these factories at each check, so none is kept across the view
        /// switch or the renaming in the tests below.
        /// </summary>
        private static readonly Func<Document, ISelectionFilter>[] Filters =
            { d => new NoTempPickObjectFilter(), d => new NoTempObjectsPickFilter(d), d => new NoTempFacesPickFilter(d) };

        [Theory]
        [InlineData(AnalyticalGroup.AG_Buildings, true, true, true)]
        [InlineData(AnalyticalGroup.AG_BuildingShells, true, true, true)]
        [InlineData(AnalyticalGroup.AG_Rooms, true, false, false)]
        public void ShapesAreAllowedByTheirGroup(AnalyticalGroup group, bool first, bool second, bool third)
        {
            Document document = LightingModel.Build().ActiveUIDocument.Document;
            // Takes the group's first member, so each group tested must have at least one in the
            // built model.
            Element shape = LightingModel.Members(document, group)[0];
            Assert.Equal(new[] { first, second, third }, Filters.Select(f => f(document).AllowElement(shape)));
        }

        [Fact]
        public void ShapesOfOtherViewsAndTemporaryElementsAreRefused()
        {
            UIApplication application = LightingModel.Build();
            Document document = application.ActiveUIDocument.Document;
            Element wall = LightingModel.Members(document, AnalyticalGroup.AG_BuildingShells)[0];
            DirectShape temp, results;
            using (Transaction transaction = new Transaction(document, "temp"))
            {
                transaction.Start();
                // Two new generic-model shapes, told apart only by the names set on them next.
                temp = DirectShape.CreateElement(document, new ElementId(BuiltInCategory.OST_GenericModel));
                temp.SetName("alviria_temp");
                results = DirectShape.CreateElement(document, new ElementId(BuiltInCategory.OST_GenericModel));
                results.SetName("Результаты расчета");
                transaction.Commit();
            }
            foreach (Element element in new Element[] { temp, results })
                Assert.All(Filters, f => Assert.False(f(document).AllowElement(element)));

            // With the view named "{3D}" active instead of the model's view, the second and third
            // filters refuse the wall, and only the first still allows it.
            application.ActiveUIDocument.ActiveView = (View)new FilteredElementCollector(document).OfClass(typeof(View3D)).First(v => v.Name == "{3D}");
            Assert.Equal(new[] { true, false, false }, Filters.Select(f => f(document).AllowElement(wall)));
        }

        [Fact]
        public void SecondFilterJudgesShapesByGroupFirstAndOtherElementsByClass()
        {
            Document document = LightingModel.Build().ActiveUIDocument.Document;
            DirectShape building = (DirectShape)LightingModel.Members(document, AnalyticalGroup.AG_Buildings)[0];
            // With the temporary name, the first filter refuses the building, while the second
            // still allows it by its group.
            building.SetName("alviria_temp");
            Assert.Equal(new[] { false, true, false }, Filters.Select(f => f(document).AllowElement(building)));
            // The sun settings element is no shape: the first and third filters allow it, and the
            // second refuses it by its class.
            Element sun = document.ActiveView.SunAndShadowSettings;
            Assert.Equal(new[] { true, false, true }, Filters.Select(f => f(document).AllowElement(sun)));
        }
    }
}
