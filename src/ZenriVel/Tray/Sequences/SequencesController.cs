/*
 * Keeps an observable list of recent sequence entries taken from the sequencer settings. Each
 * entry is paired with cached metadata from the meta provider. When the settings report a change,
 * the whole list is rebuilt on the UI dispatcher.
 */
using System.Collections.ObjectModel;
using System.Linq;
using ZenriVel.UI.Threading;
using Microsoft.Extensions.Logging;

namespace ZenriVel.Tray.Sequences;

public sealed class SequencesController : ISequencesController
{
	private readonly ILogger              _logger;

	private readonly IBootstrapController _bootstrapController;

	private readonly ObservableCollection<RecentSequenceEntry> _recentSequenceEntries;

	public SequencesController(ILogger logger, IBootstrapController bootstrapController)
	{
		_logger = logger;
		_bootstrapController = bootstrapController;
		var recentSequences = SequencerSettings.GetRecentSequences();
		// Each entry creation calls GetSequenceMeta, which also starts watching that file.
		_recentSequenceEntries = new ObservableCollection<RecentSequenceEntry>(recentSequences.Select(OnCreateRecentSequenceEntry));

		SequencerSettings.RecentSequencesChanged += OnRecentSequencesChanged;
	}

	private void OnRecentSequencesChanged(object? sender, RecentSequencesChangedEventArgs e) 
	{
		// Queued on the UI dispatcher so the clear and refill run there rather than on the event's
		// thread. The list is rebuilt in full, not diffed.
		UIDispatcher.QueueAction(() => 
		{
			RecentSequences.Clear();
			foreach (string item in e.RecentSequences) 
			{
				RecentSequences.Add(OnCreateRecentSequenceEntry(item));
			}
		}, UIDispatcherPriority.Normal);
	}

	private RecentSequenceEntry OnCreateRecentSequenceEntry(string filepath) 
	{
		// The same path returns the provider's shared cached object, which is later updated in
		// place when the file changes.
		var meta = BootstrapController.SequenceMetaProvider.GetSequenceMeta(filepath);
		return new RecentSequenceEntry(filepath, meta);
	}

	private ILogger Logger => _logger;

	private IBootstrapController BootstrapController => _bootstrapController;

	private ISequencerSettings SequencerSettings => BootstrapController.SequencerSettings;

	public ObservableCollection<RecentSequenceEntry> RecentSequences => _recentSequenceEntries;
}
