/*
 * A custom install action that finishes the setup in Commit: it copies config.ini from the source
 * folder into the install folder, installs the minispy driver INF, then registers and starts the
 * LvDeviceManager service. Uninstall stops and deletes that service and also deletes the minispy
 * service. Install and Rollback only call the base class.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace InstallClass
{
	/// <summary>
	/// With RunInstaller(true), installer tools such as InstallUtil or setup custom actions find
	/// and run this class.
	/// </summary>
	[RunInstallerAttribute(true)]
	public class InstallerClass : Installer
	{
		private IContainer components = null;

		[DllImport("Setupapi.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern void InstallHinfSection( [In] IntPtr hwnd, [In] IntPtr ModuleHandle, [MarshalAs(UnmanagedType.LPWStr), In] string CmdLineBuffer, int nCmdShow);

		[DllImport("DIFXApi.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern int DriverPackagePreinstall(string DriverPackageInfPath, int Flags);

		[System.Runtime.InteropServices.DllImportAttribute("DIFxAPI.dll" , CharSet=System.Runtime.InteropServices.CharSet.Auto , SetLastError=true)]
		public static extern int DriverPackageUninstall([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPTStr)] System.String DriverPackageInfPath, System.Int32 Flags, System.IntPtr pInstallerInfo, out bool pNeedReboot);

		// ini書込用のAPI
		[DllImport("KERNEL32.DLL")]
		public static extern bool WritePrivateProfileString(
			string lpAppName,             // セクション名
			string lpKeyName,             // キー名
			string lpString,              // 追加するデータ
			string lpFileName);	        // ファイル名
		
		public InstallerClass()
		{
			InitializeComponent();
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion

		public override void Install(IDictionary stateSaver) 
		{
			base.Install(stateSaver);
		}

		public override void Commit(IDictionary stateSaver) 
		{
			base.Commit(stateSaver);
			// --------------------------------------------
			// デバイスドライバーのインストール
			// --------------------------------------------
			// コンテキスト（現在のインストーラ実行環境）からdllホルダーのパス情報を得る
			string installDir = this.Context.Parameters["installdir"];
			// These values come from /installdir= and /srcdir= in the custom action data. If one
			// is missing it is null, and Path.Combine throws ArgumentNullException.
			string srcDir = this.Context.Parameters["srcdir"];

			// 初期設定が存在するか


			// 設定ファイルをコピー
			// config.iniの実ファイルを取得
			string configSrcPath = Path.Combine(srcDir, "config.ini");
			// exeのフォルダー内にあるコンフィグファイルの取得
			string configDstPath;
			// Throwing InstallException here aborts the commit before any driver or service is
			// touched.
			if (File.Exists(configSrcPath))
			{
				configDstPath = Path.Combine(installDir, "config.ini");
				// Overwrite is true, so an existing config.ini in the install folder is replaced.
				File.Copy(configSrcPath, configDstPath, true);
			}
			else
			{
				// config.iniの実ファイルが存在しない場合
				throw new InstallException(@"初期設定ファイルが見つかりませんでした");
			}


			// 実処理開始
			string infPath = "";
			string exePath = "";
			if (Environment.Is64BitOperatingSystem)
			{
				// Replace collapses doubled backslashes. For example, an installdir of "C:\App\\"
				// gives "C:\App\\driver\minispy.inf", which becomes "C:\App\driver\minispy.inf".
				infPath = Path.Combine(installDir, @"driver", "minispy.inf").Replace(@"\\", @"\");
				// exeのパス
				exePath = Path.Combine(installDir, "lvdevicemgr.exe").Replace(@"\\", @"\");
			}
			else
			{
				infPath = Path.Combine(installDir, @"driver", "minispy.inf").Replace(@"\\", @"\");
				// exeのパス
				exePath = Path.Combine(installDir, "lvdevicemgr.exe").Replace(@"\\", @"\");
			}


			Process p;
			// The path is quoted so a space in the install folder does not split the argument.
			string sArg = string.Format(@"""{0}""", infPath);
			p = Process.Start(@"C:\Windows\System32\InfDefaultInstall.exe", sArg);
			// Each tool is awaited, so the service is created only after the INF install ends and
			// started only after it is created.
			p.WaitForExit();
			p.Dispose();


			// サービス登録
			sArg = string.Format(@" create LvDeviceManager binPath= ""\""{0}\"""" start= auto", exePath);
			// The argument becomes binPath= "\"path\"" start= auto. sc.exe needs the space after
			// "binPath=", and the escaped inner quotes keep the quoted exe path in the registered
			// command line.
			p = Process.Start(@"C:\Windows\System32\sc.exe", sArg);
			p.WaitForExit();
			p.Dispose();
			// サービス開始
			p = Process.Start(@"C:\Windows\System32\sc.exe", @" start LvDeviceManager");
			p.WaitForExit();
			p.Dispose();

		}
		public override void Rollback(IDictionary savedState) 
		{
			base.Rollback(savedState);
		}

		public override void Uninstall(IDictionary savedState)
		{
			base.Uninstall(savedState);

			// The service is stopped before it is deleted.
			Process proc = Process.Start(@"C:\Windows\System32\sc.exe", @" stop LvDeviceManager");
			proc.WaitForExit();
			proc.Dispose();
			// サービス破棄
			proc = Process.Start(@"C:\Windows\System32\sc.exe", @" delete LvDeviceManager");
			proc.WaitForExit();
			proc.Dispose();


			proc = Process.Start(@"C:\Windows\System32\sc.exe", @" delete minispy");
			proc.WaitForExit();
			proc.Dispose();
		}

		/// <summary>
		/// The component container is freed only on an explicit Dispose, not from a finalizer.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
	}
}
