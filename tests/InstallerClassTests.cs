/*
 * Exercises InstallerClass the way example/Program.cs hosts it: installdir and srcdir parameters
 * point at fresh temporary folders, Install and Commit share one state table, and results are
 * checked in the service records that the stubs write. xUnit builds a new instance for each test,
 * so the constructor seeds every test with a driver INF and an old config.ini, and Dispose removes
 * the records and folders afterwards.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using InstallClass;
using Xunit;

// Reads the records that the stand-ins of stubs/ keep in /Windows/System32/services.
public class InstallerClassTests : IDisposable
{
	static readonly string services = "/Windows/System32/services";
	readonly string srcDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lv src " + Guid.NewGuid())).FullName;
	/// <summary>
	/// The trailing slash lets assertions build expected paths by plain concatenation, as in
	/// installDir + "driver/minispy.inf".
	/// </summary>
	readonly string installDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lv app " + Guid.NewGuid())).FullName + "/";

	public InstallerClassTests()
	{
		Directory.CreateDirectory(Path.Combine(installDir, "driver"));
		File.WriteAllText(Path.Combine(installDir, "driver", "minispy.inf"), "[Version]");
		File.WriteAllText(Path.Combine(installDir, "config.ini"), "old");
	}

	public void Dispose()
	{
		// File.Delete does nothing for a missing file, so cleanup also works after a failed
		// install.
		File.Delete(Path.Combine(services, "LvDeviceManager"));
		File.Delete(Path.Combine(services, "minispy"));
		Directory.Delete(srcDir, true);
		Directory.Delete(installDir, true);
	}

	InstallerClass Installer()
	{
		InstallerClass installer = new InstallerClass();
		installer.Context = new InstallContext();
		installer.Context.Parameters["installdir"] = installDir;
		installer.Context.Parameters["srcdir"] = srcDir;
		return installer;
	}

	void Install()
	{
		InstallerClass installer = Installer();
		Hashtable state = new Hashtable();
		installer.Install(state);
		installer.Commit(state);
	}

	static string[] Service(string name)
	{
		string file = Path.Combine(services, name);
		return File.Exists(file) ? File.ReadAllLines(file) : null;
	}

	[Fact]
	public void InstallCopiesConfigAndStartsDriverAndService()
	{
		File.WriteAllText(Path.Combine(srcDir, "config.ini"), "new");
		Install();
		Assert.Equal("new", File.ReadAllText(Path.Combine(installDir, "config.ini")));
		// The InfDefaultInstall stub stores the INF path as binPath, with demand start and
		// RUNNING, under the INF's base name.
		Assert.Equal(new[] { installDir + "driver/minispy.inf", "demand", "RUNNING" }, Service("minispy"));
		Assert.Equal(new[] { "\"" + installDir + "lvdevicemgr.exe\"", "auto", "RUNNING" }, Service("LvDeviceManager"));
	}

	[Fact]
	public void InstallWithoutConfigThrows()
	{
		// No config.ini is written to srcDir in this test.
		Assert.Throws<InstallException>(() => Install());
		Assert.Null(Service("LvDeviceManager"));
	}

	[Fact]
	public void UninstallRemovesServiceAndDriver()
	{
		File.WriteAllText(Path.Combine(srcDir, "config.ini"), "new");
		Install();
		Assert.NotNull(Service("LvDeviceManager"));
		Installer().Uninstall(null);
		Assert.Null(Service("LvDeviceManager"));
		Assert.Null(Service("minispy"));
	}
}
