/*
 * Holds one read-only log record of level, source, message and time, built either from explicit
 * values or from a shared-library log entry whose level is mapped onto
 * Microsoft.Extensions.Logging levels.
 */
using System;
using Microsoft.Extensions.Logging;

namespace ZenriVel.Tray;

public sealed class LogItem
{
	private readonly LogLevel _logLevel;

	private readonly DateTime _time;

	private readonly string _source;

	private readonly string _message;

	public LogLevel LogLevel => _logLevel;

	public DateTime Time => _time;

	public string Source => _source;

	public string Message => _message;

	public LogItem(LogLevel logLevel, string source, string message, DateTime time)
	{
		_source = source;
		_logLevel = logLevel;
		_message = message;
		_time = time;
	}

	internal LogItem(ZenriVel.DotNetShared.Log.Entry logEntry)
	{
		_source = logEntry.Source;
		// ERROR maps to Error and WARNING to Warning; every other level becomes Information.
		_logLevel = ((logEntry.Level == ZenriVel.DotNetShared.Log.Level.ERROR) ? LogLevel.Error : ((logEntry.Level == ZenriVel.DotNetShared.Log.Level.WARNING) ? LogLevel.Warning : LogLevel.Information));
		_message = logEntry.Message;
		_time = logEntry.Time;
	}
}
