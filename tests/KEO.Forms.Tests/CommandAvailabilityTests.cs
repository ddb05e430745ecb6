using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;
using ZenveRix;

namespace KEO.Forms.Tests
{
    public class CommandAvailabilityTests
    {
        private class Pane : IDockablePaneProvider
        {
            public void SetupDockablePane(DockablePaneProviderData data) { }
        }

        private static bool Available(UIApplication application) => new CommandAvailDiagram().IsCommandAvailable(application, new CategorySet());

        [Fact]
        public void DiagramIsAvailableOnALightingModelViewUntilThePanelIsShown()
        {
            UIApplication application = LightingModel.Build();
            // GetDockablePane finds the pane again by this Guid, so Show and Hide below act on the
            // pane registered here.
            DockablePaneId id = new DockablePaneId(new Guid("{28ad1242-3be7-453d-b9cd-1a229ab40a4f}"));
            new UIControlledApplication(application).RegisterDockablePane(id, "Анализ КЕО", new Pane());
            Assert.True(Available(application));

            // Availability follows the pane's current state: showing it makes the diagram
            // unavailable, and hiding it again brings it back.
            application.GetDockablePane(id).Show();
            Assert.False(Available(application));
            application.GetDockablePane(id).Hide();
            Assert.True(Available(application));
            Assert.False(new CommandAvailAnalyse().IsCommandAvailable(application, new CategorySet()));
        }

        /// <summary>
        /// Only type 2 with the name beginning "[mini]" passes; type 3 with the same name is
        /// refused, and so is type 1 without the prefix.
        /// </summary>
        [Theory]
        [InlineData(2, "[mini](ОПМ)-(3D)-1", true)]
        [InlineData(3, "[mini](ОПМ)-(3D)-1", false)]
        [InlineData(1, "(ОПМ)-(3D)-1", false)]
        public void DiagramNeedsTheMiniNameAndAModelTypeOfOneOrTwo(int type, string name, bool available)
        {
            UIApplication application = LightingModel.Build();
            View view = application.ActiveUIDocument.Document.ActiveView;
            using (Transaction transaction = new Transaction(view.Document, "model"))
            {
                transaction.Start();
                AnalyticalViewEntityManager.SetModelTypeProperty(view, type);
                AnalyticalViewEntityManager.SetModelName(view, name);
                transaction.Commit();
            }
            Assert.Equal(available, Available(application));
        }

        [Fact]
        public void DiagramIsUnavailableOnAPlainViewAndWithoutADocument()
        {
            // Open loads the house without running the model command, so its view carries no
            // model; the second application has no document opened at all.
            Assert.False(Available(LightingModel.Open()));
            Assert.False(Available(new UIApplication(new Autodesk.Revit.ApplicationServices.Application())));
        }
    }
}
