using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security;

using com.cyvilix.admin.common;

namespace com.cyvilix.common
{
	/// <summary>
	/// Self-update of the running exe, shared by the admin and the agent. An update is the patch
	/// file beside the exe; each program's part of this class gives Originator and PatchFilename
	/// from its own config.
	/// </summary>
	public partial class AutoUpdater
	{
		private static string ExePath
		{
			get { return Assembly.GetExecutingAssembly().Location; }
		}

		private static string PatchPath
		{
			get { return Path.Combine(Path.GetDirectoryName(ExePath), PatchFilename); }
		}

		public static UpdateStatus GetUpdateStatus()
		{
			return File.Exists(PatchPath) ? UpdateStatus.ApplyUpdate : UpdateStatus.ContinueExecution;
		}

		/// <summary>
		/// Puts the patch in place of the exe; the old exe is kept as .old.
		/// </summary>
		/// <exception cref="SecurityException">The patch's public-key token is not the Originator's.</exception>
		public static void ApplyUpdate()
		{
			bool signed = false;
			try
			{
				byte[] token = AssemblyName.GetAssemblyName(PatchPath).GetPublicKeyToken();
				signed = BitConverter.ToString(token).Replace("-", string.Empty) == Originator;
			}
			catch (Exception)
			{
				// not an assembly: not signed
			}
			if (!signed)
				throw new SecurityException("Cyvilix ErrorCode AUPD1001: The update " + PatchPath + " is not signed by " + Originator);

			string oldExe = ExePath + ".old";
			if (File.Exists(oldExe))
				File.Delete(oldExe);
			File.Move(ExePath, oldExe);
			File.Move(PatchPath, ExePath);
		}

		/// <summary>
		/// Starts the new exe, with this process's command line when sameArgs (under mono-service that
		/// is mono-service.exe with its lock file and the service exe). This one ends when its caller
		/// returns from Main, which lets mono-service remove its lock file before the new one takes it.
		/// </summary>
		public static void RelaunchExe(bool sameArgs)
		{
			string[] args = Environment.GetCommandLineArgs();
			Process.Start(args[0], sameArgs ? String.Join(" ", args, 1, args.Length - 1) : string.Empty);
		}
	}
}
