/*
 * Builds the sequencer's command line from the chosen options, with parts joined by single spaces,
 * so the result is empty when nothing is set.
 */
namespace ZenriVel.Tray
{
	public sealed class SequencerCmdLineArgs
	{
		public IEnumerable<string> FilesToEdit { get; set; } = Enumerable.Empty<string>();

		public bool NewMusicalSequence { get; set; } = false;

		public bool NewAnimationSequence { get; set; } = false;

		#region Properties

		public string CommandLine
		{
			get
			{
				List<string> entries = new();

				if (FilesToEdit.Any())
				{
					// Wraps each file in quotes, so files a and b give "a" "b".
					entries.Add("\"" + string.Join("\" \"", FilesToEdit) + "\"");
				}

				if (NewMusicalSequence)
				{
					entries.Add("-m");
				}

				if (NewAnimationSequence)
				{
					entries.Add("-a");
				}

				return string.Join(" ", entries);
			}
		}

		#endregion
	}
}
