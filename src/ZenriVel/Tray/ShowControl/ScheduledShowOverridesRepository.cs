/*
 * Keeps named show overrides, each with a list of sequences, as records in the settings object of
 * a JSON settings manager, and converts them to and from the public ScheduledShowOverride and
 * OverrideSequence types on every read and write. Sequence file paths pass through MakeRelative
 * when stored and ResolveFilePath when read, both keyed on PathIds.Sequences. Each change edits
 * the in-memory list, calls Save, and only then raises Added, Updated or Removed, so handlers run
 * even when saving failed and was only logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using ZenriVel.DotNetShared;
using Microsoft.Extensions.Logging;

namespace ZenriVel.Tray.ShowControl;

/// <summary>
/// Repository for managing scheduled show overrides.
/// </summary>
public sealed class ScheduledShowOverridesRepository : IScheduleShowOverrideRepository
{
   private class ScheduleShowOverridesSettings
   {
      public List<ScheduleShowOverrideRecord> Overrides { get; set; } = new();
   }

   private class ScheduleShowOverrideRecord
   {
      public Guid Id { get; set; }
      public string Name { get; set; } = string.Empty;
      public OverrideType Type { get; set; }

      public List<OverrideSequenceRecord> Sequences { get; set; } = new();

      /// <summary>
      /// System.Text.Json puts any JSON properties without a matching member here on read and
      /// writes them back out on save.
      /// </summary>
      [JsonExtensionData]
      public Dictionary<string, JsonElement>? ExtensionData { get; set; }
   }


   private class OverrideSequenceRecord
   {
      public Guid Id { get; set; }
      public string Name { get; set; } = string.Empty;
      public string Filepath { get; set; } = string.Empty;
      /// <summary>
      /// These initializers stay in effect when a stored sequence omits the property, so a missing
      /// RunTimes or RepeatTimes reads as 1 and a missing LightsOffAtEnd as true.
      /// </summary>
      public bool LightsOffAtEnd { get; set; } = true;
      public int RunTimes { get; set; } = 1;
      public int RepeatTimes { get; set; } = 1;
      public TimeSpan? MarkIn { get; set; }
      public TimeSpan? MarkOut { get; set; }

      [JsonExtensionData]
      public Dictionary<string, JsonElement>? ExtensionData { get; set; }
   }

   private readonly JsonSettingsManager<ScheduleShowOverridesSettings> _settingsManager = new();
   private readonly ILogger? _logger;


   public ScheduledShowOverridesRepository(ILogger logger)
   {
      _logger = logger;
   }

   /// <inheritdoc />
   public IEnumerable<ScheduledShowOverride> GetAll()
   {
      // ToArray converts every record immediately, so callers get a snapshot that later Add or
      // Remove calls on the stored list do not change.
      return _settingsManager.Settings.Overrides.Select(Convert).ToArray();
   }

   /// <inheritdoc />
   public event EventHandler<ScheduledShowOverrideChangedEventArgs>? Added;

   /// <inheritdoc />
   public event EventHandler<ScheduledShowOverrideChangedEventArgs>? Updated;

   /// <inheritdoc />
   public event EventHandler<ScheduledShowOverrideChangedEventArgs>? Removed;

   /// <inheritdoc />
   public void Remove(IEnumerable<Guid> overrideIds)
   {
      var applied = new List<ScheduledShowOverride>();
      foreach (var id in overrideIds)
      {
         // A duplicate id in the input finds -1 the second time, because the first match was
         // already removed, and is skipped.
         var matchIndex = _settingsManager.Settings.Overrides.IndexOf(o => o.Id == id);
         if (matchIndex != -1)
         {
            var match = _settingsManager.Settings.Overrides[matchIndex];
            applied.Add(Convert(match));
            _settingsManager.Settings.Overrides.RemoveAt(matchIndex);
         }
      }

      // Save runs even when no id matched; the event is raised only when at least one override was
      // removed.
      Save();

      if (applied.Any())
      {
         Removed?.Invoke(this, new ScheduledShowOverrideChangedEventArgs(applied));
      }
   }

   /// <inheritdoc />
   public void AddOrUpdate(ScheduledShowOverride showOverride)
   {
      var updated = new List<ScheduledShowOverride>();
      var added = new List<ScheduledShowOverride>();

      // The id alone decides the branch: a match is replaced in place, keeping its position in the
      // list, otherwise the record is appended, so only one of the two lists ends up with an
      // entry.
      var oldIndex = _settingsManager.Settings.Overrides.IndexOf(o => o.Id == showOverride.Id);
      if (oldIndex != -1)
      {
         // The event args carry the caller's object rather than the converted record.
         updated.Add(showOverride);
         _settingsManager.Settings.Overrides[oldIndex] = Convert(showOverride);
      }
      else
      {
         added.Add(showOverride);
         _settingsManager.Settings.Overrides.Add(Convert(showOverride));
      }

      Save();

      if (added.Any())
      {
         Added?.Invoke(this, new ScheduledShowOverrideChangedEventArgs(added));
      }

      if (updated.Any())
      {
         Updated?.Invoke(this, new ScheduledShowOverrideChangedEventArgs(updated));
      }
   }

   private void Save()
   {
      try
      {
         _settingsManager.Save();
      }
      catch (Exception e)
      {
         // All exceptions are logged and swallowed, so callers and event handlers never see a
         // failed save while the in-memory list keeps the change.
         _logger?.LogError(e, @"Error saving scheduled show overrides (may be a result of shutdown or of read-only disks)");
      }
   }

   private static ScheduledShowOverride Convert(ScheduleShowOverrideRecord record)
   {
      return new ScheduledShowOverride(record.Id, record.Name, record.Type, record.Sequences.Select(s => new OverrideSequence(s.Id, s.Name, LORPath.Instance.ResolveFilePath(s.Filepath, PathIds.Sequences), s.LightsOffAtEnd, s.RunTimes, s.RepeatTimes, s.MarkIn, s.MarkOut)));
   }

   private static ScheduleShowOverrideRecord Convert(ScheduledShowOverride showOverride)
   {
      return new ScheduleShowOverrideRecord
      {
         Id = showOverride.Id,
         Name = showOverride.Name,
         Type = showOverride.Type,
         Sequences = showOverride.Sequences.Select(s => new OverrideSequenceRecord
         {
            Id = s.Id,
            Name = s.Name,
            Filepath = LORPath.Instance.MakeRelative(s.Filepath, PathIds.Sequences),
            LightsOffAtEnd = s.LightsOffAtEnd,
            RunTimes = s.RunTimes,
            RepeatTimes = s.RepeatTimes,
            MarkIn = s.MarkIn,
            MarkOut = s.MarkOut
         }).ToList()
      };
   }
}
