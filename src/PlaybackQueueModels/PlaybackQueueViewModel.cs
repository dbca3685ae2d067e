using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using CommunityToolkit.Mvvm.ComponentModel;

using ZenriVel.PlayerLib;
using ZenriVel.Tray.Sequences;
using ZenriVel.Tray.ShowControl;

namespace PlaybackQueueModels;

internal sealed partial class PlaybackQueueViewModel : ObservableObject, IPlaybackQueue
{
	public ReadOnlyObservableCollection<IPlaybackItem> Items { get; }

	private readonly ObservableCollection<IPlaybackItem> _items;

	public PlaybackQueueViewModel()
	{
		_items = new ObservableCollection<IPlaybackItem>();
		Items = new ReadOnlyObservableCollection<IPlaybackItem>(_items);
	}

	public void UpdateItems(ICollection<IPlayerItem> newPlayInfo, ISequenceMetaProvider provider)
	{
		// One timestamp is shared by every item added or refreshed in this pass.
		var playbackItemDate = DateTime.Now;
		int newPlayInfoIndex = 0;

		//remove every item that no longer appears in the new play info
		for (int i = 0; i < _items.Count; i++)
		{
			// The cast throws if the list holds any other IPlaybackItem type; only this method
			// adds items, always of this type.
			var item = (rBnYdltAzTXw21daFcnV.SequencePlaybackItem)_items[i];

			newPlayInfoIndex = newPlayInfo.IndexOf(playInfo => item.Id == playInfo.Id);

			if (newPlayInfoIndex == -1)
			{
				//we didn't find the info, so it is no longer playing
				_items.RemoveAt(i);

				//the next item has shifted into this position, so look at it again
				i--;
			}
		}

		// Reset because the removal loop overwrote it; from here it is the position in the new
		// list.
		newPlayInfoIndex = 0;
		// now we need to add new items or move present ones
		foreach (var item in newPlayInfo)
		{
			var currentPresentItemIndex = _items.IndexOf(playInfo => item.Id == playInfo.Id);

			if (currentPresentItemIndex == -1)
			{
				//not here yet, so add it at its position in the new list, or at the end if the list is shorter
				SequenceMeta meta = null;

				// Items without a file path get null meta.
				if (string.IsNullOrEmpty(item.Filepath) == false)
				{
					meta = provider.GetSequenceMeta(item.Filepath);
				}

				// Example: new list [A,B,C], present [C]: A goes in at 0, B at 1, then C already
				// sits at 2.
				var insertPos = Math.Min(newPlayInfoIndex, _items.Count);
				_items.Insert(insertPos, new rBnYdltAzTXw21daFcnV.SequencePlaybackItem(item, meta, playbackItemDate));
			}
			else if (currentPresentItemIndex != newPlayInfoIndex)
			{
				//we found the info, but it's out of the order is in the new playInfo list, so move it
				var movePos = Math.Min(newPlayInfoIndex, _items.Count - 1);
				_items.Move(currentPresentItemIndex, movePos);
				((rBnYdltAzTXw21daFcnV.SequencePlaybackItem)_items[movePos]).Eb3tmd0twPP(item, playbackItemDate);
			}
			else
			{
				//we found the info, and it's in the correct order, so just update it
				((rBnYdltAzTXw21daFcnV.SequencePlaybackItem)_items[newPlayInfoIndex]).Eb3tmd0twPP(item, playbackItemDate);
			}

			newPlayInfoIndex++;
		}

		// An empty list gives a zero duration.
		Duration = TimeSpan.FromMilliseconds(newPlayInfo.Sum((item) => item.PlaybackDuration.TotalMilliseconds));
	}

	[ObservableProperty]
	private TimeSpan _Duration;
}
