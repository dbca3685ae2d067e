/*
 * Finds the logs folder and builds the paths of the current text and JSON log files inside it.
 */
using System;
using System.IO;
using ZenriVel.DotNetShared;

namespace ZenriVel.Tray;

public static class LogPath
{
	public const string FilenamePrefix = "ControlPanelLog-";

	/// <summary>
	/// The lookup and folder creation run on first access only and the result is cached, so a
	/// folder deleted later is not recreated here.
	/// </summary>
	private static readonly Lazy<string> _logsDirectory = new Lazy<string>(delegate
	{
		string directoryOrDefault = LORPath.Instance.GetDirectoryOrDefault(PathIds.LogsFolder);
		if (!Directory.Exists(directoryOrDefault))
		{
			Directory.CreateDirectory(directoryOrDefault);
		}
		return directoryOrDefault;
	});

	public static string LogsDirectory => _logsDirectory.Value;

	/// <summary>
	/// Both file names are FilenamePrefix followed by "Current".
	/// </summary>
	public static string LogTextFile => Path.Combine(LogsDirectory, "ControlPanelLog-Current.txt");

	public static string LogJsonFile => Path.Combine(LogsDirectory, "ControlPanelLog-Current.json");
}
