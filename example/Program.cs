using System;
using System.Collections;
using System.Configuration.Install;
using InstallClass;

// A short host that does InstallUtil's part: each /key=value argument goes into Context.Parameters,
// then Install and Commit run with one state, or Uninstall with /u.
class Program
{
	static int Main(string[] args)
	{
		InstallerClass installer = new InstallerClass();
		installer.Context = new InstallContext();
		foreach (string arg in args)
		{
			int eq = arg.IndexOf('=');
			if (arg.StartsWith("/") && eq > 1)
				installer.Context.Parameters[arg.Substring(1, eq - 1)] = arg.Substring(eq + 1);
		}
		try
		{
			if (Array.IndexOf(args, "/u") >= 0)
				installer.Uninstall(null);
			else
			{
				Hashtable state = new Hashtable();
				installer.Install(state);
				installer.Commit(state);
			}
		}
		catch (Exception e)
		{
			Console.WriteLine(e.Message);
			return 1;
		}
		return 0;
	}
}
