/*
 * Checks that the uninstall step deletes the folder named by the "path" context parameter, nested
 * content included: it builds a temporary folder holding a file, invokes the step, then asserts
 * the folder is gone.
 */
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Reflection;
using Xunit;

namespace KEO.Tests
{
    public class UninstalActionsTests
    {
        [Fact]
        public void AfterUninstallDeletesThePathFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(folder, "Font"));
            File.WriteAllText(Path.Combine(folder, "Font", "gost.shp"), "*");
            UninstalActions.UninstalActions actions = new UninstalActions.UninstalActions { Context = new InstallContext() };
            actions.Context.Parameters["path"] = folder;

            // Reflection is needed because OnAfterUninstall is non-public; the empty Hashtable
            // stands for the saved installer state.
            typeof(UninstalActions.UninstalActions).GetMethod("OnAfterUninstall", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(actions, new object[] { new Hashtable() });

            Assert.False(Directory.Exists(folder));
        }
    }
}
