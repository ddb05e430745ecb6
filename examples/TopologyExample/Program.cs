// Plays Revit's part for part 004: reads the add-in manifest, opens a project description, runs the registered
// applications' OnStartup as Revit does at its start (an add-in that fails to load is reported and skipped), then the
// command as a click would, and prints the lighting model made.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ZenveRix;

class Program
{
    static int Main(string[] args)
    {
        // Exactly two arguments are needed. Exit code 2 marks a usage error and is kept apart from
        // 1, which marks a command that did not succeed.
        if (args.Length != 2)
        {
            Console.WriteLine("usage: TopologyExample.exe MANIFEST.addin PROJECT.txt");
            return 2;
        }
        XElement[] addIns = XDocument.Load(args[0]).Root.Elements("AddIn").ToArray();
        UIApplication uiApplication = new UIApplication(new Autodesk.Revit.ApplicationServices.Application());
        // An entry without a Type attribute casts to null, so it is taken neither as an
        // application nor as a command.
        foreach (XElement application in addIns.Where(a => (string)a.Attribute("Type") == "Application"))
        {
            try
            {
                // If the class is not found, CreateInstance gives null and the OnStartup call
                // throws, which the catch below reports like any other load failure.
                IExternalApplication externalApplication = (IExternalApplication)Load(application).CreateInstance((string)application.Element("FullClassName"));
                Console.WriteLine("{0}: OnStartup {1}", (string)application.Element("Name"), externalApplication.OnStartup(new UIControlledApplication(uiApplication)));
            }
            catch (Exception exc)
            {
                // A constructor run through reflection throws its exception wrapped in
                // TargetInvocationException, so the inner exception's message names the real
                // cause.
                Console.WriteLine("Add-in \"{0}\" failed to load and is skipped: {1}", (string)application.Element("Name"), (exc.InnerException ?? exc).Message);
            }
        }
        // Only the first command entry runs. If there is none, First throws outside any try and
        // ends the program.
        XElement addIn = addIns.First(a => (string)a.Attribute("Type") == "Command");
        Assembly assembly = Load(addIn);
        // The project is opened only after every application's OnStartup has run.
        Document document = uiApplication.OpenAndActivateDocument(args[1]).Document;

        string message = string.Empty;
        IExternalCommand command = (IExternalCommand)assembly.CreateInstance((string)addIn.Element("FullClassName"));
        Result result = command.Execute(new ExternalCommandData { Application = uiApplication }, ref message, new ElementSet());
        Console.WriteLine("{0}: {1} {2}", (string)addIn.Element("Text"), result, message);

        // Read after the command has run, so this is the view the command left active.
        View view = document.ActiveView;
        Console.WriteLine("Active view: {0}; parent: {1}; model: {2}; type: {3}", view.Name,
            document.GetElement(AnalyticalViewEntityManager.GetParentViewId(view))?.Name, AnalyticalViewEntityManager.GetModelName(view),
            AnalyticalViewEntityManager.GetModelTypeProperty(view));
        // Groups the analytical objects aimed at that view by object type and prints each group's
        // count and the type parameter of its first member, which prints blank when the parameter
        // is absent.
        foreach (var type in AnalyticalObjectsDataBase.GetAnalyticalObjects(document).Values
            .Where(s => AnalyticalObjectEntityManager.GetTargetView(s) == view.Id).GroupBy(AnalyticalObjectEntityManager.GetObjectType).OrderBy(g => g.Key))
            Console.WriteLine("  objects of type {0}: {1} \"{2}\"", type.Key, type.Count(),
                type.First().LookupParameter(LightingModelTopologyCreator.ObjectTypeParameterName)?.AsString());
        foreach (DataStorage group in AnalyticalGroupManager.GetAnalyticalGroups(document, view.Id))
            Console.WriteLine("  group {0}: {1}", AnalyticalGroupEntityManager.GetType(group),
                string.Join(", ", AnalyticalGroupEntityManager.GetMembers(group).Select(id => id.IntegerValue)));
        return result == Result.Succeeded ? 0 : 1;
    }

    /// <summary>
    /// The assembly path is resolved against the executable's folder, not the manifest's.
    /// </summary>
    static Assembly Load(XElement addIn) => Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, (string)addIn.Element("Assembly")));
}
