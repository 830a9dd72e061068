// Stand-in support, not project code: the state of "this machine" that the stand-ins for
// System.Management (stubs/System.Management) and System.ServiceProcess.ServiceController
// (stubs/ServiceProcess) share: its services, installed products and hotfixes. It is a plain text
// file, one entry a line, fields separated by tabs:
//   service <TAB> Name <TAB> DisplayName <TAB> Running|Stopped
//   product <TAB> Name <TAB> PackageName <TAB> InstallDate (yyyyMMdd)
//   hotfix  <TAB> HotFixID <TAB> Description
// Its path is the environment variable CYVILIX_STUB_STATE, else cyvilix-stub-state.txt in the
// temp folder. A missing file is a machine with none of them.
using System;
using System.Collections.Generic;
using System.IO;

namespace com.cyvilix.stubs
{
	internal static class StubState
	{
		internal static readonly object Lock = new object();

		internal static string FilePath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("CYVILIX_STUB_STATE");
				return String.IsNullOrEmpty(path) ? Path.Combine(Path.GetTempPath(), "cyvilix-stub-state.txt") : path;
			}
		}

		internal static List<string[]> Load()
		{
			List<string[]> rows = new List<string[]>();
			if (File.Exists(FilePath))
				foreach (string line in File.ReadAllLines(FilePath))
					if (line.Trim().Length > 0)
						rows.Add(line.Split('\t'));
			return rows;
		}

		internal static void Save(List<string[]> rows)
		{
			List<string> lines = new List<string>();
			foreach (string[] row in rows)
				lines.Add(String.Join("\t", row));
			File.WriteAllLines(FilePath, lines.ToArray());
		}

		/// <summary>
		/// The entry of that kind whose name (or, with byDisplayName, display name) matches, ignoring case; null if none.
		/// </summary>
		internal static string[] Find(List<string[]> rows, string kind, string name, bool byDisplayName)
		{
			foreach (string[] row in rows)
				if (row[0] == kind && (String.Compare(row[1], name, true) == 0 || (byDisplayName && String.Compare(row[2], name, true) == 0)))
					return row;
			return null;
		}
	}
}
