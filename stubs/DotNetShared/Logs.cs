// Replacement for the maker's log stores and logging helpers (ZenriVel.DotNetShared): entries
// kept in memory and written to the logger factory the program sets.
using System.Text;
using Microsoft.Extensions.Logging;

namespace ZenriVel.DotNetShared;

public enum LoggingCategory
{
    Comm,
    Exception
}

public class Log
{
    public enum Level
    {
        Debug,
        Info,
        WARNING,
        ERROR,
        Error = ERROR
    }

    public class Entry
    {
        public Entry(string source, Level level, string message)
        {
            Source = source;
            Level = level;
            Message = message;
            Time = DateTime.Now;
        }

        public string Source { get; }
        public Level Level { get; }
        public string Message { get; }
        public DateTime Time { get; }
    }

    private readonly List<Entry> messages = new();

    public IEnumerable<Entry> Messages
    {
        get { lock (messages) return messages.ToArray(); }
    }

    public event EventHandler<Entry>? MessageAdded;
    public event EventHandler? MessagesCleared;

    protected void AddEntry(Entry entry)
    {
        lock (messages) messages.Add(entry);
        MessageAdded?.Invoke(this, entry);
    }

    public void Clear()
    {
        lock (messages) messages.Clear();
        MessagesCleared?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Tab-separated lines: time, level, source, message.</summary>
    public string GetSpreadSheetString()
    {
        var text = new StringBuilder("Time\tLevel\tSource\tMessage\n");
        foreach (var entry in Messages)
            text.Append($"{entry.Time:yyyy-MM-dd HH:mm:ss}\t{entry.Level}\t{entry.Source}\t{entry.Message}\n");
        return text.ToString();
    }
}

public sealed class CommLog : Log
{
    public static CommLog Instance { get; } = new();

    public void Add(LoggingCategory category, string message, Level level, Exception? exception = null)
    {
        AddEntry(new Entry(category.ToString(), level, exception is null ? message : $"{message} {exception.Message}"));
        LogUtils.Instance.LogFactory?.CreateLogger("CommLog").Log(level == Level.ERROR ? LogLevel.Error : LogLevel.Information, exception, message);
    }
}

public sealed class PlayerLog : Log
{
    public static PlayerLog Instance { get; } = new();

    public void Add(string source, string message) => Add(source, message, LogLevel.Information);

    public void Add(string source, string message, LogLevel level)
    {
        AddEntry(new Entry(source, level >= LogLevel.Error ? Level.ERROR : level == LogLevel.Warning ? Level.WARNING : Level.Info, message));
        LogUtils.Instance.LogFactory?.CreateLogger(source).Log(level, message);
    }
}

public sealed class LogUtils
{
    public static LogUtils Instance { get; } = new();

    public ILoggerFactory? LogFactory { get; set; }

    /// <summary>Error reporting to the maker is a host service: the error is only logged here.</summary>
    public void SendErrorToLOR(ILogger? logger, Exception exception, string message)
    {
        logger?.LogError(exception, message);
    }
}
