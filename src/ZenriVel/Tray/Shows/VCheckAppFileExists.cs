/*
 * Verifies that a named file exists in the application directory and, when an expected version is
 * given, that the file carries that version. Each problem is added to the verifier as an error
 * result. A missing application directory is reported before any file lookup, and a missing file
 * skips the version comparison.
 */
using System.Diagnostics;

using ZenriVel.DotNetShared.OS.Interfaces;

namespace ZenriVel.Tray.Shows
{
	internal class VCheckAppFileExists : VCheckBase
	{
		#region Constructors

		public VCheckAppFileExists(string filename) : base(CheckIdPrefix.CIDP_APP_FILE_EXISTS, filename)
		{
			Filename = filename;
		}

		#endregion

		#region Properties

		public string Filename { get; }

		public string? ExpectedVersion { get; init; }

		#endregion

		#region VCheckBase Overrides

		public override string Description
		{
			get { return "Application file existence: " + Filename; }
		}

		public override void Check(Verifier verifier)
		{
			string appDirectory = verifier.RALLEREXPath.GetDirectory(PathIds.PID_APPLICATION);
			if (string.IsNullOrEmpty(appDirectory))
			{
				VResult result = new(ResultSeverity.Error, ValsaToResult.FAT_APP_PATH_NOT_SET)
				{
					Summary = "No registry entry for application path"
				};

				verifier.AddResult(result);
				// Without a directory no path can be built, so the check ends after this single
				// result.
				return;
			}

			string path = Path.Combine(appDirectory, Filename);
			if (!File.Exists(path))
			{
				VResult result = new(ResultSeverity.Error, ValsaToResult.ERR_APP_FILE_NOT_EXIST)
				{
					Summary = "Application file does not exist",
					Details = path
				};

				verifier.AddResult(result);
			}
			else if (!string.IsNullOrEmpty(ExpectedVersion))
			{
				FileVersionInfo fv = FileVersionInfo.GetVersionInfo(path);
				string version = new Version(fv.FileMajorPart, fv.FileMinorPart, fv.FileBuildPart, fv.FilePrivatePart).ToString();

				if (!ExpectedVersion.Equals(version, StringComparison.Ordinal))
				{
					System.Text.StringBuilder sb = new();
					sb.AppendLine("[FILE]: " + path);
					sb.AppendLine("[EXPECTED]: " + ExpectedVersion);
					sb.AppendLine("[FOUND]: " + version);

					VResult result = new(ResultSeverity.Error, ValsaToResult.ERR_APP_FILE_WRONG_VERSION)
					{
						Summary = "Application file has unexpected version number",
						Details = sb.ToString()
					};

					verifier.AddResult(result);
				}
			}
		}

		#endregion
	}
}
