namespace ZenriVel.Tray.Sequences;

/// <summary>
/// EventArgs class that contains a Filepath property
/// </summary>
public sealed class SequenceFileChangedEventArgs : EventArgs
{
	#region Constructor
	/// <summary>
	/// Stores the path as given; nothing here checks that it is non-null or that the file exists.
	/// </summary>
	public SequenceFileChangedEventArgs(string filepath)
	{
		Filepath = filepath;
	}
	#endregion

	#region Properties
	public string Filepath { get; }
	#endregion
}
