using Microsoft.Extensions.Logging;

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using System.Linq;
using ZenriVel.DotNetShared;

namespace ZenriVel.Tray.ShowControl;

/// <summary>
/// A show that's been created in the cue builder
/// </summary>
public class CueShow
{
    private readonly ILogger? logger;

    /// <summary>
    /// The logger stays null when no log factory is set, so every use goes through a null check.
    /// </summary>
    private CueShow()
    {
        logger = LogUtils.Instance.LogFactory?.CreateLogger<CueShow>();

        cues = new List<Cue>();
        // Cues wraps the same list, so additions from Load and ReplaceAllCues show through it.
        Cues = cues.AsReadOnly();
    }

    /// <summary>
    /// Creates a new show that hasn't been saved before
    /// </summary>
    public static CueShow Create(string name)
    {
        var newShow = new CueShow { Name = name };
        // A new show's creation and modification times are the same instant.
        newShow.Created = newShow.LastModified = DateTime.UtcNow;
        return newShow;
    }

    /// <summary>
    /// Loads a show from the specified filepath
    /// </summary>
    public static CueShow Load(string filepath)
    {
        var file = new FileInfo(filepath);
        // The times come from the file system, not from the XML.
        var newShow = new CueShow
        {
            Created = file.CreationTimeUtc,
            LastModified = file.LastWriteTimeUtc
        };

        using var r = XmlReader.Create(filepath);
        while (r.Read())
        {
            if (r.IsStartElement())
            {
                switch (r.Name)
                {
                    case "cueshow":
                        newShow.Name = r.GetAttribute(@"name") ?? string.Empty;

                        break;

                    case "cue":
                        // Disposing the subtree reader leaves r on the cue's end tag, so reading
                        // carries on with the next element.
                        using (var cueReader = r.ReadSubtree())
                        {
                            newShow.cues!.Add(Cue.FromXml(cueReader));
                        }

                        break;
                }
            }
        }

        return newShow;
    }

    /// <summary>
    /// Replaces all cues with a new IEnumerable of cues
    /// </summary>
    public void ReplaceAllCues(IEnumerable<Cue> newCues)
    {
        // The list is cleared before newCues is enumerated, so newCues must not be a lazy view
        // over Cues.
        cues!.Clear();
        cues.AddRange(newCues);
    }

    /// <summary>
    /// Saves the show
    /// </summary>
    public void Save(string filepath)
    {
        logger?.LogInformation("Saving show to " + filepath);

        // An existing file is never written over directly. The XML goes to a ".lock" file beside
        // it, then File.Replace swaps it in and keeps the previous contents as ".bak". A new file
        // is written in place.
        var lockfile = filepath;
        if (File.Exists(lockfile))
        {
            lockfile += ".lock";
        }

        var settings = new XmlWriterSettings
        {
            Indent = true,
        };

        using (var xml = XmlWriter.Create(lockfile, settings))
        {
            xml.WriteStartDocument();
            xml.WriteStartElement("cueshow");
            xml.WriteAttributeString("name", Name);
            foreach (var cue in Cues)
            {
                xml.WriteStartElement("cue");
                cue.WriteXml(xml);
                xml.WriteEndElement();
            }
            xml.WriteEndElement();
            xml.WriteEndDocument();
        }

        if (lockfile.EndsWith(".lock"))
        {
            logger?.LogInformation("Replacing show file " + lockfile);
            File.Replace(lockfile, filepath, filepath + ".bak");
        }

        // Read back from disk after writing so it matches the file's actual timestamp.
        LastModified = File.GetLastWriteTimeUtc(filepath);
    }

    private readonly List<Cue>? cues;

    /// <summary>
    /// The user-specified name of the show
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// The date/time the show was created in UTC form
    /// </summary>
    public DateTime Created { get; private set; }

    /// <summary>
    /// The date/time the show was last written to disk in UTC form
    /// </summary>
    public DateTime LastModified { get; private set; }

    /// <summary>
    /// All cues in the show, in order added
    /// </summary>
    public IReadOnlyList<Cue> Cues { get; }
}
