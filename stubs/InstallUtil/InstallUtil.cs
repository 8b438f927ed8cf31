// Stand-in for the .NET Framework's installutil, which Mono does not provide in a working form:
// runs the installers of an assembly (those marked [RunInstaller(true)]) with the command-line
// parameters, as typed, in their Context.
//   mono InstallUtil.exe <assembly> name=value ...      Install, then Commit
//   mono InstallUtil.exe /u <assembly> name=value ...   Uninstall
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Reflection;

namespace InstallUtil
{
	static class Program
	{
		static void Main(string[] args)
		{
			bool uninstall = args[0] == "/u";
			int first = uninstall ? 1 : 0;
			Assembly assembly = Assembly.LoadFrom(args[first]);
			InstallContext context = new InstallContext();
			for (int i = first + 1; i < args.Length; ++i)
			{
				int split = args[i].IndexOf('=');
				context.Parameters[args[i].Substring(0, split)] = args[i].Substring(split + 1);
			}

			IDictionary state = new Hashtable();
			foreach (Type type in assembly.GetTypes())
			{
				RunInstallerAttribute run = Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute)) as RunInstallerAttribute;
				if (run == null || !run.RunInstaller || !typeof(Installer).IsAssignableFrom(type))
					continue;
				try
				{
					Installer installer = (Installer)Activator.CreateInstance(type);
					installer.Context = context;
					if (uninstall)
					{
						installer.Uninstall(state);
					}
					else
					{
						installer.Install(state);
						installer.Commit(state);
					}
					Console.WriteLine((uninstall ? "Uninstalled " : "Installed ") + type.FullName);
				}
				catch (Exception e)
				{
					// Mono leaves parts of System.Configuration.Install unimplemented
					// (EventLogInstaller); such an installer is reported and the others still run.
					Console.Error.WriteLine("Skipped " + type.FullName + ": " + (e.InnerException ?? e).Message);
				}
			}
		}
	}
}
