/*
 * After uninstall finishes, recursively deletes the directory given by the installer's "path"
 * parameter.
 */
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;

namespace UninstalActions {
    [RunInstaller(true)]
    public class UninstalActions : Installer {
        protected override void OnAfterUninstall(IDictionary savedState) {
            try {
                // Any error, including a missing parameter, is swallowed and not reported.
                Directory.Delete(Context.Parameters["path"], true);
            } catch { }
        }
    }
}
