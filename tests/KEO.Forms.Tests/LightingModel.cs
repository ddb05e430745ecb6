using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;
using ZenveRix;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KEO.Forms.Tests
{
    // a project opened in the stand-in and its lighting model, built by the topology creator's command
    static class LightingModel
    {
        // the part 004 example's building: a room walled in, with a window and a door, stairs, and a mass beside
        public static UIApplication Open()
        {
            // A new application on each call, so no test sees another test's model.
            UIApplication application = new UIApplication(new Autodesk.Revit.ApplicationServices.Application());
            application.OpenAndActivateDocument(Beside("house.txt"));
            return application;
        }

        // a file shipped beside the tests (and the add-in)
        public static string Beside(params string[] names) =>
            Path.Combine(new[] { Path.GetDirectoryName(new System.Uri(typeof(LightingModel).Assembly.CodeBase).LocalPath) }.Concat(names).ToArray());

        /// <summary>
        /// Opens the project, then builds its lighting model with the topology creator's command.
        /// </summary>
        public static UIApplication Build()
        {
            UIApplication application = Open();
            string message = null;
            // The command must report success, or the calling test fails here, before any of its
            // own checks.
            Assert.Equal(Result.Succeeded, new LightingModelCommand().Execute(new ExternalCommandData { Application = application }, ref message, new ElementSet()));
            return application;
        }

        // the members of the active view's groups of a type
        public static List<Element> Members(Document document, AnalyticalGroup type) => AnalyticalGroupManager.GetAnalyticalGroups(document, document.ActiveView.Id)
            .Where(g => AnalyticalGroupEntityManager.GetType(g) == type).SelectMany(AnalyticalGroupEntityManager.GetMembers).Select(document.GetElement).ToList();
    }
}
