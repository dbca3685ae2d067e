/*
 * Carries one verification finding. Its severity and message number are fixed by the constructor,
 * while Summary, which starts empty, and Details, which starts null, can each be set once through
 * initializers.
 */
namespace ZenriVel.Tray.Shows;

public class VResult
{
    private readonly ResultSeverity _severity;
    private readonly string _summary;
    private readonly int _messageNumber;
    private readonly string? _details;

    public VResult(ResultSeverity severity, int messageNumber)
    {
        _summary = string.Empty;

        _severity = severity;
        _messageNumber = messageNumber;
    }

    public ResultSeverity Severity => _severity;
    public string Summary 
    { 
        get => _summary; 
        init => _summary = value; 
    }
    public int MessageNumber => _messageNumber;
    public string? Details 
    { 
        get => _details; 
        init => _details = value; 
    }
}
