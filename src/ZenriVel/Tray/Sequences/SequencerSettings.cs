/*
 * Keeps a list of recent sequence file paths as numbered values under one registry key in the
 * current-user hive, and raises RecentSequencesChanged whenever that list changes. A
 * RegistryMonitor watches the key's values, and RegistryChanged re-reads the list and raises the
 * event. SetRecentSequences sets the writing flag while it rewrites the key, so those
 * notifications are ignored and the event is raised only once, after writing.
 */
using ZenriVel.DotNetShared;
using Microsoft.Win32;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.Versioning;
using Microsoft.Extensions.Logging.Abstractions;

namespace ZenriVel.Tray.Sequences
{
	[SupportedOSPlatform("windows7.0")]
	public sealed class SequencerSettings : ISequencerSettings
	{
		const int MaxRecentSequences = 50;

		readonly ILogger logger;
		readonly RegistryMonitor hkcuMonitor;
		readonly string sequencerRegistryKey;

		readonly string formatString;
		readonly int requiredLength;

		bool writing;

		public SequencerSettings(ILogger logger)
		{
			sequencerRegistryKey = LORRegistry.SEKeyName(@"Preferences\Sequences");

			this.logger = logger;

			// With 50 this is (int)1.69 + 1 = 2, so the format is "00" and names look like
			// RecentDocument07, which is 16 characters long.
			var digits = (int)Math.Log10(MaxRecentSequences) + 1;

			formatString = new string('0', digits);

			requiredLength = @"RecentDocument".Length + digits;

			hkcuMonitor = new RegistryMonitor(RegistryHive.CurrentUser, sequencerRegistryKey)
			{
				RegChangeNotifyFilter = RegChangeNotifyFilter.Value
			};

			hkcuMonitor.RegChanged += RegistryChanged;

			hkcuMonitor.Start();
		}

		public IEnumerable<string> GetRecentSequences()
		{
			try
			{
				using var registryKey = Registry.CurrentUser.OpenSubKey(sequencerRegistryKey);
				if (registryKey == null)
				{
					return Enumerable.Empty<string>();
				}

				var recentSequences = new List<string>();

				var recentSequenceNames = registryKey.GetValueNames();
				foreach (var recentSequenceName in recentSequenceNames)
				{
					// Checking both the exact length and the prefix skips names such as
					// RecentDocument7 or RecentDocument100.
					if (recentSequenceName.Length == requiredLength &&
						recentSequenceName.StartsWith(@"RecentDocument"))
					{
						var fileName = (string)registryKey.GetValue(recentSequenceName);

						// Paths whose file no longer exists are dropped without notice, so the
						// result can be shorter than what is stored.
						if ( !string.IsNullOrEmpty(fileName) && File.Exists(fileName))
						{
							try
							{
								recentSequences.Add(fileName);
							}
							catch (Exception)
							{
							}
						}
					}
				}

				return recentSequences;
			}
			catch (Exception e)
			{
				logger?.LogError(e, "Failed to get recent sequences");
				return Enumerable.Empty<string>();
			}
		}

		public void SetRecentSequences(ICollection<string> recentSequences)
		{
			try
			{
				// The finally block clears this flag even if writing fails.
				writing = true;
				using var registryKey = Registry.CurrentUser.CreateSubKey(sequencerRegistryKey);
				var countToCopy = Math.Min(recentSequences.Count, MaxRecentSequences);

				for (int sequenceIndex = 0; sequenceIndex < countToCopy; sequenceIndex++)
				{
					var recentSequenceName = @"RecentDocument" + sequenceIndex.ToString(formatString);
					registryKey.SetValue(recentSequenceName, recentSequences.ElementAt(sequenceIndex));
				}

				// Removes values left over from a longer earlier list, through index 50. Passing
				// false to DeleteValue means a missing name does not throw.
				for (int sequenceIndex = countToCopy; sequenceIndex <= MaxRecentSequences; ++sequenceIndex)
				{
					var recentSequenceName = @"RecentDocument" + sequenceIndex.ToString(formatString);
					registryKey.DeleteValue(recentSequenceName, false);
				}

				// Sends the list as read back from the registry, so files that no longer exist are
				// already filtered out.
				RecentSequencesChanged?.Invoke(this, new RecentSequencesChangedEventArgs(GetRecentSequences()));
			}
			catch (Exception e)
			{
				logger?.LogError(e, "Failed to set recent sequences");
			}
			finally
			{
				writing = false;
			}
		}

		void RegistryChanged(object sender, EventArgs e)
		{
			if (writing)
			{
				return;
			}

			RecentSequencesChanged?.Invoke(this, new RecentSequencesChangedEventArgs(GetRecentSequences()));
		}

		public event EventHandler<RecentSequencesChangedEventArgs> RecentSequencesChanged;
	}
}
