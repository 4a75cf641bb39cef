// Stand-in for the .NET Framework's installutil host, outside the product. Mono ships an
// installutil whose installers get no InstallContext and whose Installer base methods do nothing,
// so this one does the host's part: "InstallUtil [/u] [/name=value ...] Assembly.dll" creates every
// public [RunInstaller(true)] Installer in the assembly with a context holding the parameters and
// "assemblypath", then runs OnBeforeInstall, Install, OnAfterInstall and Commit (Rollback on a
// failure), or OnBeforeUninstall, Uninstall and OnAfterUninstall.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;

public static class InstallUtil
{
    public static int Main(string[] args)
    {
        bool uninstall = args.Any(a => a.Equals("/u", StringComparison.OrdinalIgnoreCase) || a.Equals("/uninstall", StringComparison.OrdinalIgnoreCase));
        var parameters = args.Where(a => a.StartsWith("/") && a.Contains("=")).Select(a => a.Substring(1).Split(new[] { '=' }, 2)).ToList();
        var assemblies = args.Where(a => !a.StartsWith("/")).Select(Path.GetFullPath).ToList();
        if (assemblies.Count == 0)
        {
            Console.Error.WriteLine("usage: InstallUtil [/u] [/name=value ...] Assembly.dll");
            return 1;
        }
        int result = 0;
        foreach (string path in assemblies)
        {
            // Mono's InstallContext parses a command line wrongly (it keeps the '/' and lower-cases
            // values), so the parameters are set one by one.
            var context = new InstallContext();
            foreach (var parameter in parameters)
            {
                context.Parameters[parameter[0]] = parameter[1];
            }
            context.Parameters["assemblypath"] = path;
            var installers = Assembly.LoadFrom(path).GetExportedTypes()
                .Where(t => typeof(Installer).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttributes(typeof(RunInstallerAttribute), false).Cast<RunInstallerAttribute>().Any(r => r.RunInstaller))
                .Select(t => (Installer)Activator.CreateInstance(t)).ToList();
            var states = new Dictionary<Installer, IDictionary>();
            try
            {
                foreach (var installer in installers)
                {
                    installer.Context = context;
                    states[installer] = new Hashtable();
                    Console.WriteLine((uninstall ? "Uninstalling " : "Installing ") + installer.GetType().FullName);
                    Call(installer, uninstall ? "OnBeforeUninstall" : "OnBeforeInstall", states[installer]);
                    if (uninstall)
                    {
                        installer.Uninstall(states[installer]);
                    }
                    else
                    {
                        installer.Install(states[installer]);
                    }
                    Call(installer, uninstall ? "OnAfterUninstall" : "OnAfterInstall", states[installer]);
                }
                if (!uninstall)
                {
                    foreach (var installer in installers)
                    {
                        installer.Commit(states[installer]);
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                result = 1;
                if (!uninstall)
                {
                    foreach (var installer in states.Keys)
                    {
                        installer.Rollback(states[installer]);
                    }
                }
            }
        }
        return result;
    }

    private static void Call(Installer installer, string method, IDictionary state)
    {
        try
        {
            installer.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(installer, new object[] { state });
        }
        catch (TargetInvocationException e)
        {
            throw e.InnerException;
        }
    }
}
