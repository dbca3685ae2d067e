/*
 * Builds and caches a SequenceMeta per sequence file path. Each entry is made by reading the
 * sequence file, resolving the media file it names against the song library path, and pulling the
 * media's embedded artwork. Every GetSequenceMeta call also asks the watcher to watch the path.
 * When the watcher reports a change, the cached entry is rebuilt, or updated in place if it
 * already exists.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using ATL;
using ZenriVel.DotNetShared;
using ZenriVel.Sequence;
using Microsoft.Extensions.Logging;

namespace ZenriVel.Tray.Sequences;

public sealed class SequenceMetaProvider : ISequenceMetaProvider
{
	private readonly ILogger                          _logger;
	private readonly ILORPath                         _lorPath;
	private readonly ISequenceWatcher                 _sequenceWatcher;
	private readonly ConcurrentDictionary<string, SequenceMeta> _cache;

	public SequenceMetaProvider(ILogger logger, ILORPath lorPath, ISequenceWatcher sequenceWatcher)
	{
		_cache = new ConcurrentDictionary<string, SequenceMeta>();
		_logger = logger;
		_lorPath = lorPath;
		_sequenceWatcher = sequenceWatcher;
		// Subscribing here means change events can refresh entries as soon as the first path is
		// watched.
		SequenceWatcher.SequenceFileChanged += OnSequenceFileChanged;
	}

	public ILogger Logger => _logger;

	public ILORPath LORPath => _lorPath;

	public ISequenceWatcher SequenceWatcher => _sequenceWatcher;

	public SequenceMeta GetSequenceMeta(string filepath) 
	{
		// GetOrAdd builds metadata only on the first request for a path. The watch request below
		// is made on every call, and its task is discarded without being awaited.
		var meta = _cache.GetOrAdd(filepath, OnGetSequenceMeta);
		_ = SequenceWatcher.WatchFilesAsync(new[] { filepath }, CancellationToken.None);
		return meta;
	}

	private SequenceMeta OnGetSequenceMeta(string filepath) 
	{
		var sequence = GetSequenceInfo(filepath);
		(string mediaFilePath, byte[]? artworkImage) = GetSequenceMediaInfo(sequence);
		return new SequenceMeta(filepath, sequence, mediaFilePath, artworkImage);
	}

	/// <summary>
	/// Updates the existing instance instead of replacing it, so callers already holding this
	/// object see the new data.
	/// </summary>
	private SequenceMeta OnRefreshSequenceMeta(string filepath, SequenceMeta meta) 
	{
		var sequence = GetSequenceInfo(filepath);
		(string mediaFilePath, byte[]? artworkImage) = GetSequenceMediaInfo(sequence);
		meta.Update(sequence, mediaFilePath, artworkImage);
		return meta;
	}

	/// <summary>
	/// Returns null when the file is missing, its generation is neither New nor Legacy, or reading
	/// throws.
	/// </summary>
	private ISequenceInfo? GetSequenceInfo(string filepath) 
	{
		if (File.Exists(filepath)) 
		{
			try 
			{
				var generation = FileUtils.GetSequenceFileGeneration(filepath);
				if (generation == SequenceFileGeneration.New)
				{
					return new SequenceInfo(filepath, new LORResult());
				}
				if (generation == SequenceFileGeneration.Legacy)
				{
					return new LegacySequenceInfo(filepath, new LORResult());
				}
				Logger?.LogWarning("Unknown sequence file type: {0}", filepath);
			}
			catch (Exception reason) 
			{
				LogUtils.Instance.SendErrorToLOR(Logger, reason, "GetSequenceInfo: " + filepath);
			}
		}
		return null;
	}

	private (string mediaFilePath, byte[]? artworkImage) GetSequenceMediaInfo(ISequenceInfo? sequenceInfo) 
	{
		byte[]? artworkImage = null;
		// A null sequence, or one with no media file, resolves an empty string, so no artwork is
		// loaded.
		var mediaFilePath = LORPath.ResolveFilePath(sequenceInfo?.MediaFile ?? string.Empty, PathIds.SongLibraryPath);
		if (!string.IsNullOrEmpty(mediaFilePath)) 
		{
			artworkImage = LoadMediaArtwork(mediaFilePath);
		}
		return (mediaFilePath, artworkImage);
	}

	private byte[]? LoadMediaArtwork(string mediaFilePath) 
	{
		if (File.Exists(mediaFilePath)) 
		{
			try
			{
				var track = new Track(mediaFilePath, null, true);
				// Only the first embedded picture is used, and the result is null when the track
				// has none.
				return track.EmbeddedPictures.FirstOrDefault()?.PictureData;
			}
			catch (Exception reason) 
			{
				Logger?.LogWarning(reason, ": Error reading artwork file: {0}", mediaFilePath);
			}
		}
		return null;
	}

	private void OnSequenceFileChanged(object? sender, SequenceFileChangedEventArgs e) 
	{
		// An unseen path gets a fresh entry, while a cached path is refreshed in place.
		_cache.AddOrUpdate(e.Filepath, OnGetSequenceMeta, OnRefreshSequenceMeta);
	}
}
