/*
 * Mirrors an incoming list of play items into an observable list of item view models that is
 * exposed read-only, and totals their playback duration. SyncItems works in two passes: it drops
 * items whose id no longer appears, then walks the incoming list in order, inserting, moving or
 * refreshing items so positions match. Item identity is the playback id.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ZenriVel.PlayerLib;
using ZenriVel.Tray.ShowControl;
using ZenriVel.Tray.Sequences;
using Playback;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PlaybackQueue
{
    internal sealed partial class PlaybackQueueViewModel : ObservableObject, IPlaybackQueue
    {
        public PlaybackQueueViewModel()
        {
            this.items = new ObservableCollection<IPlaybackItem>();
            // The wrapper reflects every change to items, so bound views see edits made only
            // through this class.
            this.readOnlyItems = new ReadOnlyObservableCollection<IPlaybackItem>(this.items);
        }

        private readonly ObservableCollection<IPlaybackItem> items;

        private readonly ReadOnlyObservableCollection<IPlaybackItem> readOnlyItems;

        public ReadOnlyObservableCollection<IPlaybackItem> Items => this.readOnlyItems;

        [ObservableProperty]
        private TimeSpan duration;

        public void SyncItems(ICollection<IPlayItemInfo> allPlayItems, ISequenceMetaProvider metaProvider)
        {
            // One timestamp is taken so every item updated in this sync gets the same time.
            DateTime now = DateTime.Now;
            int destIndex = 0;
            for (int i = 0; i < this.items.Count; i++)
            {
                PlaybackItemViewModel item = (PlaybackItemViewModel)this.items[i];
                
                destIndex = allPlayItems.IndexOf(playInfo => item.Id == playInfo.PlaybackId);

                if (destIndex == -1)
                {
                    this.items.RemoveAt(i);
                    // Stepping back keeps the item that shifted into slot i from being skipped.
                    i--;
                }
            }

            destIndex = 0;
            foreach (IPlayItemInfo newPlayInfo in allPlayItems)
            {
                int sourceIndex = this.items.IndexOf(playInfo => newPlayInfo.PlaybackId == playInfo.Id);

                if (sourceIndex == -1)
                {
                    // Items without a file path get an empty meta instead of a provider lookup.
                    SequenceMeta meta = new SequenceMeta(string.Empty);
                    if (!string.IsNullOrEmpty(newPlayInfo.Filepath))
                    {
                        meta = metaProvider.GetSequenceMeta(newPlayInfo.Filepath);
                    }
                    int index = Math.Min(destIndex, this.items.Count);
                    this.items.Insert(index, new PlaybackItemViewModel(newPlayInfo, meta, now));
                }

                else if (sourceIndex != destIndex)
                {
                    // Move needs an existing index, so the clamp is Count - 1. For items [A,C] and
                    // incoming [C,A], C moves from 1 to 0, giving [C,A].
                    int index = Math.Min(destIndex, this.items.Count - 1);
                    this.items.Move(sourceIndex, index);
                    ((PlaybackItemViewModel)this.items[index]).ApplyPlayItemInfo(newPlayInfo, now);
                }
                else
                {
                    ((PlaybackItemViewModel)this.items[destIndex]).ApplyPlayItemInfo(newPlayInfo, now);
                }

                destIndex++;
            }

            // Duration is the sum of all incoming items' durations, in milliseconds.
            this.Duration = TimeSpan.FromMilliseconds(allPlayItems.Sum(item => item.PlaybackDuration.TotalMilliseconds));
        }
    }
}
