// Plays the installer's part at uninstall for part 001: a context holding the "path" parameter, then the after-uninstall step.
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;

class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.WriteLine("usage: UninstallExample.exe FOLDER");
            return 2;
        }
        UninstalActions.UninstalActions actions = new UninstalActions.UninstalActions();
        actions.Context = new InstallContext();
        actions.Context.Parameters["path"] = args[0];
        actions.GetType().GetMethod("OnAfterUninstall", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .Invoke(actions, new object[] { new Hashtable() });
        Console.WriteLine(Directory.Exists(args[0]) ? "not deleted: " + args[0] : "deleted: " + args[0]);
        return Directory.Exists(args[0]) ? 1 : 0;
    }
}
