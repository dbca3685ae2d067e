/*
 * Keeps an observable, read-only list of playback items in step with the player's current queue.
 * SyncPlaybackQueue edits the private collection in place. It first drops items whose Id is no
 * longer in the new queue. It then walks the new queue in order, inserting new items or moving
 * existing ones to the matching position and syncing them, and finally recomputes the total
 * Duration.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

using CommunityToolkit.Mvvm.ComponentModel;

using ZenriVel.Tray.Sequences;

using ZenriVel.PlayerLib;

namespace ZenriVel.Tray.ShowControl {
    internal sealed partial class PlaybackQueue : ObservableObject, IPlaybackQueue, INotifyPropertyChanged {
        private readonly ObservableCollection<IPlaybackItem> items = [];

        [ObservableProperty]
        private TimeSpan duration;

        public PlaybackQueue() {
            // Callers get only this read-only wrapper, so the list changes only through
            // SyncPlaybackQueue.
            Items = new ReadOnlyObservableCollection<IPlaybackItem>(items);
        }

        public ReadOnlyObservableCollection<IPlaybackItem> Items { get; }

        public void SyncPlaybackQueue(ICollection<IPlayerItem> newQueue, ISequenceMetaProvider sequenceMetaProvider) {
            // One timestamp is shared by every item created or synced in this call.
            DateTime now = DateTime.Now;
            int currentIndex = 0;

            // remove items that are no longer in the newQueue
            for (int itemIndex = 0; itemIndex < items.Count; itemIndex++) {
                IPlaybackItem item = items[itemIndex];
                currentIndex = newQueue.IndexOf(playInfo => item.Id == playInfo.Id);

                if (currentIndex == -1) {
                    items.RemoveAt(itemIndex);
                    // Step back so the item that shifted into this slot after RemoveAt is not
                    // skipped.
                    itemIndex--;
                }
            }

            currentIndex = 0;

            // currentIndex is the position in the new queue. Example: items [A,B,C] and new queue
            // [C,A]; the removal pass leaves [A,C], then C (found at 1, wanted at 0) moves to 0,
            // and A is already at 1, giving [C,A].
            foreach (IPlayerItem newPlayInfo in newQueue) {
                int existingIndex = items.IndexOf(playInfo => newPlayInfo.Id == playInfo.Id);

                if (existingIndex == -1) {
                    SequenceMeta sequenceMeta = null;

                    if (!string.IsNullOrEmpty(newPlayInfo.Filepath)) {
                        sequenceMeta = sequenceMetaProvider.GetSequenceMeta(newPlayInfo.Filepath);
                    }

                    // insert it at our current index
                    int itemInsertIndex = Math.Min(currentIndex, items.Count);
                    items.Insert(itemInsertIndex, new PlaybackItem(newPlayInfo, sequenceMeta, now));
                } else {
                    if (existingIndex != currentIndex) {
                        int itemMoveIndex = Math.Min(currentIndex, items.Count - 1);
                        items.Move(existingIndex, itemMoveIndex);
                        ((PlaybackItem)items[itemMoveIndex]).Sync(newPlayInfo, now);
                    } else {
                        ((PlaybackItem)items[currentIndex]).Sync(newPlayInfo, now);
                    }
                }

                currentIndex++;
            }

            // The total is summed from the new queue itself, not from the item list.
            Duration = TimeSpan.FromMilliseconds(newQueue.Sum(item => item.PlaybackDuration.TotalMilliseconds));
        }
    }
}
