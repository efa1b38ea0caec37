// Stand-in for Windows' sc.exe and InfDefaultInstall.exe, which these machines lack: stubs/install
// compiles it under both names into /Windows/System32, and it tells them apart by the name it was built under.
// Each service is a file in /Windows/System32/services, named after the service:
// its binPath, start type and state, a line each.
using System;
using System.IO;

class Stub
{
	static string dir = "/Windows/System32/services";

	static int Main(string[] a)
	{
		Directory.CreateDirectory(dir);
		if (typeof(Stub).Assembly.GetName().Name == "InfDefaultInstall")
		{
			if (a.Length == 0 || !File.Exists(a[0]))
			{
				Console.WriteLine("InfDefaultInstall: the INF file was not found.");
				return 2;
			}
			// The driver service takes the INF's name: minispy.inf installs minispy.
			Save(Path.GetFileNameWithoutExtension(a[0]), a[0], "demand", "RUNNING");
			return 0;
		}
		string verb = a.Length > 1 ? a[0] : "";
		string file = a.Length > 1 ? Path.Combine(dir, a[1]) : "";
		if (verb == "create")
		{
			if (File.Exists(file))
				return Say("CreateService FAILED 1073: The specified service already exists.", 1073);
			Save(a[1], Option(a, "binPath="), Option(a, "start="), "STOPPED");
			return Say("CreateService SUCCESS", 0);
		}
		if (verb != "start" && verb != "stop" && verb != "delete")
			return Say("FAILED 87: The parameter is incorrect.", 87);
		if (!File.Exists(file))
			return Say("OpenService FAILED 1060: The specified service does not exist as an installed service.", 1060);
		if (verb == "delete")
		{
			File.Delete(file);
			return Say("DeleteService SUCCESS", 0);
		}
		string[] service = File.ReadAllLines(file);
		Save(a[1], service[0], service[1], verb == "start" ? "RUNNING" : "STOPPED");
		return Say((verb == "start" ? "StartService" : "ControlService") + " SUCCESS", 0);
	}

	static string Option(string[] a, string name)
	{
		int i = Array.FindIndex(a, x => string.Equals(x, name, StringComparison.OrdinalIgnoreCase));
		return i >= 0 && i + 1 < a.Length ? a[i + 1] : "";
	}

	static void Save(string name, string binPath, string start, string state)
	{
		File.WriteAllLines(Path.Combine(dir, name), new[] { binPath, start, state });
	}

	static int Say(string line, int code)
	{
		Console.WriteLine("[SC] " + line);
		return code;
	}
}
