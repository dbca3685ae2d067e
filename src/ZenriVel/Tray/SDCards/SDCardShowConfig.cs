/*
 * Reads and writes an SD card show configuration file made of a fixed 512-byte binary header, a
 * format ID and an XML body. ReadFileAsync checks the header size and accepts the format ID either
 * at its normal place or one byte later. It then parses the XML for show files, start and filler
 * files and card and port definitions, and applies the header last so that it can fill in the
 * selected card's ports. SaveFileAsync does the reverse for one chosen card, building the header
 * from that card's ports and the shared play, schedule and link settings. Both paths, and
 * GetSchedule and SetSchedule, share one seven-slot schedule array.
 */
using ZenriVel.DotNetShared;
using ZenriVel.PlayerLib;
using Microsoft.Extensions.Logging;
using System.Xml;
using ZenriVel.UI.Properties;
using System.Linq;


#nullable enable
namespace ZenriVel.Tray.SDCards;

public class SDCardShowConfig
{
    /// <summary>
    /// Card ordinals are 1-based. This is the ordinal used when the XML has no selectedIndex, and
    /// the lower bound ReadCardsAsync checks.
    /// </summary>
    private const int FirstCardNumber = 1;
    /// <summary>
    /// Highest fileversion accepted on read; it is also written into the root element of every
    /// saved file.
    /// </summary>
    private const int FileVersion = 2;

    /// <summary>
    /// Stays null when the shared log factory is absent, so every use goes through the
    /// null-conditional operator.
    /// </summary>
    private readonly ILogger? _logger = LogUtils.Instance.LogFactory?.CreateLogger<SDCardShowConfig>();
    /// <summary>
    /// One slot per DayOfWeek, indexed by its numeric value from Sunday 0 to Saturday 6. A null
    /// slot is skipped when the header is written, leaving its four bytes zero.
    /// </summary>
    private readonly ShowScheduleDef?[] _scheduleDef = new ShowScheduleDef[7];
    /// <summary>
    /// 1-based index into Cards of the card this file describes. It comes from selectedIndex when
    /// reading and from cardNumber plus one when saving.
    /// </summary>
    private int thisCardOrdinal = 1;
    public int ThisCardOrdinal
    {
        get => thisCardOrdinal;
        private set => thisCardOrdinal = value;
    }

    /// <summary>
    /// Only the header's card-type byte uses this, so the ordinal must already match the card being
    /// saved when GetHeaderAttribs runs.
    /// </summary>
    public bool IsFirstCard => ThisCardOrdinal == FirstCardNumber;

    /// <summary>
    /// Each entry keeps the number read from its ShowFile element, but saving renumbers entries by
    /// list position starting at 0.
    /// </summary>
    public List<SDSequenceFile> ShowFiles { get; } = new();

    public SDSequenceFile? FillerFile { get; set; }

    public SDSequenceFile? StartFile { get; set; }

    public bool Interruptable { get; set; }

    public bool IsLinkable { get; set; }

    public string? CardId { get; set; }
    
    public string? CreatedAt { get; set; }

    public bool G3OrNewer { get; set; }

    public SDBetweenShows BetweenShowOpt { get; set; }

    public SDScheduleType PlaySchedType { get; set; }

    public SDPlayType PlayType { get; set; }

    public List<Card> Cards { get; } = new();

    /// <summary>
    /// Becomes true only when ReadCardsAsync finishes with a valid ordinal; a file without a
    /// CardCollection element leaves it false.
    /// </summary>
    public bool CanEdit { get; private set; }
    /// <summary>
    /// When set, the first of several cards is written as type 0x02 instead of 0x01 in header byte
    /// 41.
    /// </summary>
    public bool ExternalSync { get; set; }

    /// <summary>
    /// Written directly after the header on save. On read, the ten bytes after the header are
    /// compared against it.
    /// </summary>
    private static readonly byte[] FormatId = "JSDSCFGV02"u8.ToArray();

    /// <summary>
    /// Throws FileFormatException for files under 512 bytes and IOException if the header cannot be
    /// read in full. A missing, non-numeric or too-new fileversion also throws. A file whose format
    /// ID does not match returns defaults, with an empty Cards list and no header applied.
    /// </summary>
    public static async Task<SDCardShowConfig> ReadFileAsync(string filepath)
    {
        FileInfo info = new(filepath);
        if (info.Length < 512)
        {
            throw new FileFormatException(Resources.SDCardConfigTooShort);
        }

        SDCardShowConfig newCfg = new();
        newCfg._logger?.LogInformation($"Opening file: {filepath}");
        await using (FileStream fs = info.OpenRead())
        {
            byte[] buffer = new byte[512];
            if (await fs.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false) != 512)
            {
                throw new IOException(Resources.SDCardCannotReadHeader);
            }

            // If the stream ends before ten ID bytes arrive, the defaults are returned unchanged.
            byte[] formatID = new byte[FormatId.Length];
            if (await fs.ReadAsync(formatID, 0, formatID.Length).ConfigureAwait(false) != formatID.Length)
            {
                return newCfg;
            }

            // Tests for the ID shifted one byte later: read bytes 1 to 9 must equal ID bytes 0 to
            // 8. In that case the one-byte read below consumes the ID's last byte, so the XML
            // reader starts right after the ID.
            bool isMatch = true;
            for (int ndx = 1; ndx < formatID.Length && isMatch; ndx++)
            {
                isMatch = formatID[ndx] == FormatId[ndx - 1];
            }

            if (isMatch)
            {
                await fs.ReadAsync(formatID, 0, 1).ConfigureAwait(false);
            }
            else if (!Enumerable.SequenceEqual(formatID, FormatId))
            {
                // Neither the shifted nor the exact layout matched, so nothing after the header is
                // parsed.
                return newCfg;
            }

            using XmlReader reader = XmlReader.Create(fs, new XmlReaderSettings { Async = true });
            // Only start elements are handled. Unknown names fall through the switch, and any of
            // the known elements may be absent.
            while (await reader.ReadAsync().ConfigureAwait(false))
            {
                if (!reader.IsStartElement())
                {
                    continue;
                }
                switch (reader.Name)
                {
                case "JSDSCFGV2":
                    string? fileVerAttrib = reader.GetAttribute("fileversion");
                    newCfg.CardId = reader.GetAttribute("cardUUID");
                    newCfg.CreatedAt = reader.GetAttribute("dateStamp");
                    // A missing or non-integer fileversion rejects the file. Any version up to
                    // FileVersion, including lower ones, is accepted.
                    if (fileVerAttrib == null)
                    {
                        throw new FileFormatException(Resources.SDCardMissingFileVersion);
                    }

                    if (!int.TryParse(fileVerAttrib, out int fileVer))
                    {
                        throw new FileFormatException(Resources.SDCardInvalidFileVersion);
                    }

                    switch (fileVer)
                    {
                    case > FileVersion:
                        throw new InvalidOperationException(Resources.SDCardCreatedWithLaterVersion);
                    }

                    break;

                case "ShowFiles":
                    // ReadSubtree confines ReadToFollowing to this element, so the search for
                    // ShowFile cannot run into later sections.
                    using (XmlReader sfReader = reader.ReadSubtree())
                    {
                        await sfReader.MoveToContentAsync().ConfigureAwait(false);
                        while (sfReader.ReadToFollowing("ShowFile"))
                        {
                            string? name = sfReader.GetAttribute("name");
                            string? dir = sfReader.GetAttribute("dir");
                            string? numStr = sfReader.GetAttribute("number");
                            // Entries lacking a name, a directory or an integer number are dropped
                            // silently instead of failing the read.
                            if (!string.IsNullOrEmpty(name)
                             && !string.IsNullOrEmpty(dir)
                             && int.TryParse(numStr, out int num))
                            {
                                newCfg.ShowFiles.Add(new SDSequenceFile(num, name, dir));
                            }
                        } // while another show file found
                    } // within child reader

                    break;

                case "StartFile":
                    string? sFile = reader.GetAttribute("filename");
                    string? sDir = reader.GetAttribute("filedir");
                    // An empty or missing filename or directory leaves StartFile null.
                    if (string.IsNullOrEmpty(sFile) || string.IsNullOrEmpty(sDir))
                    {
                        break;
                    }

                    // Start and filler files always get number 0; only show files carry a
                    // position.
                    newCfg.StartFile = new SDSequenceFile(0, sFile, sDir);
                    break;

                case "FillerFile":
                    string? fFile = reader.GetAttribute("filename");
                    string? fDir = reader.GetAttribute("filedir");
                    if (string.IsNullOrEmpty(fFile) || string.IsNullOrEmpty(fDir))
                    {
                        break;
                    }

                    newCfg.FillerFile = new SDSequenceFile(0, fFile, fDir);
                    break;

                case "CardCollection":
                    // ReadCardsAsync also sets ThisCardOrdinal and CanEdit, and checks the ordinal
                    // against the cards it reads.
                    using (XmlReader cardColl = reader.ReadSubtree())
                    {
                        await newCfg.ReadCardsAsync(cardColl).ConfigureAwait(false);
                    }

                    break;
                }
            } // find next node

            // Ensures at least one card, so when there is no CardCollection the default ordinal 1
            // still selects a card that LoadHeaderAttribs can give ports to.
            if (newCfg.Cards.Count == 0)
            {
                newCfg.Cards.Add(new Card());
            }

            // Must run after the XML, because it needs ThisCardOrdinal and Cards and only adds
            // header ports to a selected card the XML left without ports.
            newCfg.LoadHeaderAttribs(buffer);
        } // Open header file
        return newCfg;
    }

    /// <summary>
    /// cardNumber is 0-based and picks which card's ports fill the header. File.Create replaces any
    /// existing file, and a cancellation between sections leaves a partly written file.
    /// </summary>
    public async Task SaveFileAsync(string filepath, int cardNumber, CancellationToken cancellationToken)
    {
        if (cardNumber < 0 || cardNumber >= Cards.Count)
        {
            throw new ArgumentOutOfRangeException(nameof(cardNumber));
        }
        // Must be set before GetHeaderAttribs, whose card-type byte depends on IsFirstCard.
        ThisCardOrdinal = cardNumber + 1;

        _logger?.LogInformation($"Creating file: {filepath}");
        await using (FileStream fs =
            File.Create(filepath, 4096, FileOptions.Asynchronous))
        {
            byte[] header = GetHeaderAttribs(Cards[cardNumber]);
            await fs.WriteAsync(header, cancellationToken).ConfigureAwait(false);
            cancellationToken.ThrowIfCancellationRequested();

            // Always written at its normal place, immediately after the 512-byte header, never in
            // the shifted form.
            await fs.WriteAsync(FormatId, cancellationToken).ConfigureAwait(false);
            cancellationToken.ThrowIfCancellationRequested();

            await using var outputXml = XmlWriter.Create(fs, new XmlWriterSettings { Async = true });

            await outputXml.WriteStartElementAsync(null, "JSDSCFGV2", null)
               .ConfigureAwait(false);
            outputXml.WriteAttributeString("fileversion", XmlConvert.ToString(FileVersion));
            outputXml.WriteAttributeString("dateStamp", CreatedAt);
            outputXml.WriteAttributeString("cardUUID", CardId);
            await outputXml.WriteStartElementAsync(null, "ShowFiles", null)
               .ConfigureAwait(false);
            outputXml.WriteAttributeString("total", XmlConvert.ToString(ShowFiles.Count - 1));

            // Numbers are written from the list index starting at 0, so numbers read from an
            // earlier file are not kept.
            foreach (int ndx in Enumerable.Range(0, ShowFiles.Count))
            {
                cancellationToken.ThrowIfCancellationRequested();

                SDSequenceFile showFile = ShowFiles[ndx];
                await outputXml.WriteStartElementAsync(null, "ShowFile", null)
                   .ConfigureAwait(false);
                outputXml.WriteAttributeString("number", XmlConvert.ToString(ndx));
                outputXml.WriteAttributeString("name", showFile.Filename);
                outputXml.WriteAttributeString("dir", showFile.FileDirectory);
                await outputXml.WriteEndElementAsync().ConfigureAwait(false);
            } // Write all ShowFiles

            await outputXml.WriteEndElementAsync().ConfigureAwait(false);

            await outputXml.WriteStartElementAsync(null, "StartFile", null)
               .ConfigureAwait(false);
            outputXml.WriteAttributeString("filename", StartFile?.Filename);
            outputXml.WriteAttributeString("filedir", StartFile?.FileDirectory);
            await outputXml.WriteEndElementAsync().ConfigureAwait(false);
            await outputXml.WriteStartElementAsync(null, "FillerFile", null)
               .ConfigureAwait(false);
            outputXml.WriteAttributeString("filename", FillerFile?.Filename);
            outputXml.WriteAttributeString("filedir", FillerFile?.FileDirectory);
            await outputXml.WriteEndElementAsync().ConfigureAwait(false);

            outputXml.WriteStartElement("CardCollection");
            outputXml.WriteAttributeString("total", XmlConvert.ToString(Cards.Count));
            outputXml.WriteAttributeString("selectedIndex", XmlConvert.ToString(ThisCardOrdinal));
            foreach (int ndx in Enumerable.Range(0, Cards.Count))
            {
                Card card = Cards[ndx];
                outputXml.WriteStartElement("Card");

                // Written 1-based. ReadCardsAsync only needs the number to parse as an integer,
                // and copies it into each port's DirectorNumber.
                outputXml.WriteAttributeString("number", XmlConvert.ToString(ndx + 1));
                outputXml.WriteStartElement("Ports");
                outputXml.WriteAttributeString("total", XmlConvert.ToString(card.Ports.Count));
                foreach (int portNdx in Enumerable.Range(0, card.Ports.Count))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    DirectorPort port = card.Ports[portNdx];
                    outputXml.WriteStartElement("Port");
                    outputXml.WriteAttributeString("number", XmlConvert.ToString(portNdx + 1));
                    // bool.ToString gives "True" or "False", which is why ReadCardsAsync
                    // lowercases the value before XmlConvert.ToBoolean.
                    outputXml.WriteAttributeString("isLinked", (port.PortProtocol == PortProtocol.Link).ToString());
                    // Link and None ports are both written as -1. On reading, isLinked restores
                    // Link, and any other value without a match becomes None.
                    outputXml.WriteAttributeString("protocol", XmlConvert.ToString((int)GetProtocol(port.PortProtocol)));
                    outputXml.WriteAttributeString("network", XmlConvert.ToString(port.SequenceNetwork));
                    outputXml.WriteAttributeString("portSpeed", XmlConvert.ToString((int)port.PortSpeed));
                    outputXml.WriteAttributeString("tracecmp", port.Comment);
                    await outputXml.WriteEndElementAsync();
                } // for each port

                // Closes Ports; the next call closes Card.
                await outputXml.WriteEndElementAsync().ConfigureAwait(false);

                await outputXml.WriteEndElementAsync().ConfigureAwait(false);
            } // For each card config

            // Closes CardCollection; the next call closes the root element.
            await outputXml.WriteEndElementAsync().ConfigureAwait(false);

            await outputXml.WriteEndElementAsync().ConfigureAwait(false);
        } // Open write file
    } // save header file

    /// <summary>
    /// Returns null for a day never set. After ReadFileAsync applies a header, all seven days hold
    /// a value.
    /// </summary>
    public ShowScheduleDef? GetSchedule(DayOfWeek dayOfWeek)
    {
        return _scheduleDef[(int)dayOfWeek];
    }

    public void SetSchedule(DayOfWeek dayOfWeek, ShowScheduleDef? scheduleDef)
    {
        _scheduleDef[(int)dayOfWeek] = scheduleDef;
    }

    /// <summary>
    /// A set link flag overrides the protocol number. Both eLOR20 and eLOR18 load as ELOR, and ELOR
    /// is saved as eLOR20, so eLOR18 comes back as eLOR20 after a load and save.
    /// </summary>
    private static PortProtocol ConvertToPortProtocol(bool link, int number)
    {
        return (link ? PortProtocol.Link :
            number switch
            {
                (int)LoaderLOROrDMX.DMX => PortProtocol.DMX,
                (int)LoaderLOROrDMX.LOR => PortProtocol.LOR,
                (int)LoaderLOROrDMX.eLOR20 or (int)LoaderLOROrDMX.eLOR18 => PortProtocol.ELOR,
                _ => PortProtocol.None
            });
    }

    /// <summary>
    /// Protocols with no loader value, including Link and None, become -1 cast to the enum.
    /// </summary>
    private static LoaderLOROrDMX GetProtocol(PortProtocol value)
    {
        return (value switch
        {
            PortProtocol.LOR => LoaderLOROrDMX.LOR,
            PortProtocol.ELOR => LoaderLOROrDMX.eLOR20,
            PortProtocol.DMX => LoaderLOROrDMX.DMX,
            _ => (LoaderLOROrDMX)(-1)
        });
    }

    #region Inner byte reader class queue

    /// <summary>
    /// DequeueByte packs two queued values into one byte, the first as the low nibble and the
    /// second as the high nibble. Example: speeds 3 then 5 give 0x53. An empty queue yields 0, so
    /// missing ports pad with zeros, and values beyond the fourth are never dequeued.
    /// </summary>
    private class NibbleQueue : Queue<byte>
    {
        /// <summary>
        /// Returns the full byte without masking. DequeueByte masks each value to four bits, while
        /// the protocol bytes use this method directly.
        /// </summary>
        public byte DequeueNibble() => Count > 0 ? Dequeue() : (byte)0;

        public byte DequeueByte()
        {
            int lowNibble = DequeueNibble() & 0x0f;
            return (byte)(((DequeueNibble() & 0x0f) << 4) | lowNibble);
        }
    }

    #endregion

    #region 512 byte file header

    /// <summary>
    /// Byte 0 must be 0x25 and bytes 1 to 3 must be defined enum values, or the file is rejected.
    /// Byte 5 holds the interrupt flag and byte 6 the generation level. Bytes 4 and 7 hold port
    /// speeds, and bytes 8 to 35 hold the weekly schedule.
    /// </summary>
    private void LoadHeaderAttribs(byte[] buffer)
    {
        if (buffer.Length != 512)
        {
            throw new ArgumentException(Resources.SDCardInvalidBufferLength, $"{nameof(buffer)}.{nameof(buffer.Length)}");
        }

        const int JbtFormatCode = 0x25;
        if (buffer[0] != JbtFormatCode)
        {
            throw new FileFormatException(Resources.SDCardInvalidFormatCode);
        }

        if (!Enum.IsDefined(typeof(SDPlayType), (int)buffer[1]))
        {
            throw new FileFormatException(Resources.SDCardInvalidPlayType);
        }
        PlayType = (SDPlayType)buffer[1];

        if (!Enum.IsDefined(typeof(SDScheduleType), (int)buffer[2]))
        {
            throw new FileFormatException(Resources.SDCardInvalidScheduleType);
        }

        PlaySchedType = (SDScheduleType)buffer[2];

        if (!Enum.IsDefined(typeof(SDBetweenShows), (int)buffer[3]))
        {
            throw new FileFormatException(Resources.SDCardInvalidBetweenShowOption);
        }
        BetweenShowOpt = (SDBetweenShows)buffer[3];
        // Zero means interruptable, matching GetHeaderAttribs, which writes 0 for true and 1 for
        // false.
        Interruptable = buffer[5] == 0;
        // Level 3 sets both flags and level 2 sets only G3OrNewer; anything below 2 clears both.
        G3OrNewer = buffer[6] >= 2;
        IsLinkable = buffer[6] >= 3;

        Card? selected = ThisCardOrdinal >= 1 && ThisCardOrdinal <= Cards.Count
            ? Cards[ThisCardOrdinal - 1]
            : null;
        // Header speeds become ports only when the XML gave the selected card none. Byte 4
        // supplies the first two ports and byte 7 the next two, and each port gets only a speed.
        if (selected is { Ports.Count: 0 })
        {
            selected.Ports.Add(new DirectorPort
            {
                PortSpeed = (LORNetworkSpeed)buffer[4].NibbleLower()
            });
            selected.Ports.Add(new DirectorPort
            {
                PortSpeed = (LORNetworkSpeed)buffer[4].NibbleUpper()
            });
            selected.Ports.Add(new DirectorPort
            {
                PortSpeed = (LORNetworkSpeed)buffer[7].NibbleLower()
            });
            selected.Ports.Add(new DirectorPort
            {
                PortSpeed = (LORNetworkSpeed)buffer[7].NibbleUpper()
            });
        }

        const int HeaderAttribLen = 4;
        for (int ndx = (int)DayOfWeek.Sunday; ndx <= (int)DayOfWeek.Saturday; ndx++)
        {
            // Each day takes four bytes from offset 8: start hour, start minute, end hour, end
            // minute. Example: Wednesday (3) uses bytes 20 to 23, and Saturday (6) uses bytes 32
            // to 35.
            int offset = 8 + HeaderAttribLen * ndx;
            _scheduleDef[ndx] = new ShowScheduleDef(
                buffer[offset].BcdToInt(),
                buffer[offset + 1].BcdToInt(),
                buffer[offset + 2].BcdToInt(),
                buffer[offset + 3].BcdToInt());
        }
    }

    /// <summary>
    /// Bytes that are never assigned stay zero, including 36 and 42 onward. Link ports are left out
    /// of both queues, so later ports move forward into the speed and protocol slots.
    /// </summary>
    private byte[] GetHeaderAttribs(Card selected)
    {
        byte[] buffer = new byte[512];

        NibbleQueue speedOfPorts = new();
        NibbleQueue protocolOfPorts = new();

        foreach (DirectorPort port in selected.Ports)
        {
            switch (port.PortProtocol)
            {
            case PortProtocol.LOR:
                speedOfPorts.Enqueue((byte)port.PortSpeed);
                protocolOfPorts.Enqueue((byte)PortProtocol.LOR);
                break;
            case PortProtocol.ELOR:
                speedOfPorts.Enqueue((byte)port.PortSpeed);
                protocolOfPorts.Enqueue((byte)PortProtocol.ELOR);
                break;
            case PortProtocol.DMX:
                // DMX ports always record speed 0x05, whatever their PortSpeed.
                speedOfPorts.Enqueue(0x05);
                protocolOfPorts.Enqueue((byte)PortProtocol.DMX);
                break;

            // don't bother with "Link"
            case PortProtocol.Link:
                break;

            default:
                speedOfPorts.Enqueue(0x00);
                protocolOfPorts.Enqueue(0x00);
                break;
            }
        }

        const int JbtFormatCode = 0x25;
        buffer[0] = JbtFormatCode;
        buffer[1] = (byte)PlayType;
        buffer[2] = (byte)PlaySchedType;
        buffer[3] = (byte)BetweenShowOpt;
        buffer[5] = Interruptable
            ? (byte)0
            : (byte)1;
        // Writes the highest level that applies, so IsLinkable with G3OrNewer clear still writes 3
        // and reads back with both flags true.
        if (IsLinkable)
        {
            buffer[6] = 0x03;
        }
        else if (G3OrNewer)
        {
            buffer[6] = 0x02;
        }
        else
        {
            buffer[6] = 0x01;
        }
        // Ports one and two share byte 4, and ports three and four share byte 7, counted after
        // link ports are dropped.
        buffer[4] = speedOfPorts.DequeueByte();
        buffer[7] = speedOfPorts.DequeueByte();

        const int HeaderAttribLen = 4;
        // Range(0, 7) covers Sunday through Saturday.
        foreach (int ndx in Enumerable.Range((int)DayOfWeek.Sunday, (int)DayOfWeek.Saturday + 1))
        {
            int offset = 8 + HeaderAttribLen * ndx;
            ShowScheduleDef? scheduleDef = _scheduleDef[ndx];
            if (scheduleDef == null)
            {
                continue;
            }

            // Only the hours and minutes components are stored, so any days component of the
            // TimeSpan is dropped.
            buffer[offset] = scheduleDef.StartTime.Hours.ByteToBcd();
            buffer[offset + 1] = scheduleDef.StartTime.Minutes.ByteToBcd();
            buffer[offset + 2] = scheduleDef.EndTime.Hours.ByteToBcd();
            buffer[offset + 3] = scheduleDef.EndTime.Minutes.ByteToBcd();
        }

        // Bytes 37 to 40 hold one whole PortProtocol byte per port, with 0 for empty slots.
        // LoadHeaderAttribs never reads them back; protocols return through the XML.
        const int ProtocolOfPortStart = 37;
        buffer[ProtocolOfPortStart] = protocolOfPorts.DequeueNibble();
        buffer[ProtocolOfPortStart + 1] = protocolOfPorts.DequeueNibble();
        buffer[ProtocolOfPortStart + 2] = protocolOfPorts.DequeueNibble();
        buffer[ProtocolOfPortStart + 3] = protocolOfPorts.DequeueNibble();

        const int CardTypeOffset = 41;
        // Byte 41 is 0 for a single card, 1 for the first of several unless ExternalSync is set,
        // and 2 otherwise. LoadHeaderAttribs does not read it.
        if (Cards.Count <= 1)
        {
            buffer[CardTypeOffset] = 0x00; // only card
        }
        else
        {
            buffer[CardTypeOffset] = IsFirstCard && !ExternalSync
                ? (byte)0x01
                : (byte)0x02;
        }

        return buffer;
    }

    #endregion

    #region Time Schedule Def

    /// <summary>
    /// Seconds are fixed at zero. TimeSpan carries overflowing minutes into hours, so 1 hour 75
    /// minutes becomes 2:15.
    /// </summary>
    public class ShowScheduleDef
    {
        private readonly TimeSpan startTime;
        private readonly TimeSpan endTime;

        public ShowScheduleDef(int startHour, int startMinute, int endHour, int endMinute)
        {
            startTime = new TimeSpan(startHour, startMinute, 0);
            endTime = new TimeSpan(endHour, endMinute, 0);
        }

        public TimeSpan StartTime => startTime;

        public TimeSpan EndTime => endTime;
    }

    #endregion

    #region Xml Stuff

    /// <summary>
    /// Port order matters: it decides which header speed and protocol slots each port fills.
    /// </summary>
    public class Card
    {
        public List<DirectorPort> Ports { get; } = new();
    }

    /// <summary>
    /// Expects a reader positioned on CardCollection. selectedIndex is 1-based and defaults to 1;
    /// XmlConvert.ToInt32 throws on non-numeric text.
    /// </summary>
    private async Task ReadCardsAsync(XmlReader reader)
    {
        await reader.MoveToContentAsync().ConfigureAwait(false);

        string? curVal = reader.GetAttribute("selectedIndex");
        ThisCardOrdinal = string.IsNullOrEmpty(curVal)
            ? FirstCardNumber
            : XmlConvert.ToInt32(curVal);

        while (reader.ReadToFollowing("Card"))
        {
            // A card with a missing or non-numeric number is skipped with all its ports and does
            // not count toward the ordinal check.
            if (!int.TryParse(reader.GetAttribute("number"), out int directorNumber))
            {
                continue;
            }

            Card newCard = new();
            using (var subReader = reader.ReadSubtree())
            {
                await subReader.MoveToContentAsync().ConfigureAwait(false);

                while (subReader.ReadToFollowing("Port"))
                {
                    string? portAttrib = subReader.GetAttribute("number");
                    string? linkedAttrib = subReader.GetAttribute("isLinked") ?? "false";
                    string? networkAttrib = subReader.GetAttribute("network");
                    string? portSpeedAttrib = subReader.GetAttribute("portSpeed");
                    string? protocolAttrib = subReader.GetAttribute("protocol");
                    string? commentAttrib = subReader.GetAttribute("tracecmp");
                    // A port is skipped unless network and portSpeed are present and number and
                    // protocol parse as integers. A network or speed that is present but not
                    // numeric still throws from XmlConvert below.
                    if (networkAttrib == null || portSpeedAttrib == null
                                              || !int.TryParse(portAttrib, out int portVal)
                                              || !int.TryParse(protocolAttrib, out int protocolVal))
                    {
                        continue;
                    }


                    // Lowercased because XmlConvert.ToBoolean accepts only lowercase true or
                    // false, or 1 or 0, while saving writes "True" or "False".
                    bool isLink = XmlConvert.ToBoolean(linkedAttrib.ToLowerInvariant());
                    DirectorPort newPort = new()
                    {
                        DirectorNumber = directorNumber,
                        PortNumber = portVal,
                        PortProtocol = ConvertToPortProtocol(isLink, protocolVal),
                        SequenceNetwork = XmlConvert.ToInt32(networkAttrib),
                        PortSpeed = (LORNetworkSpeed)XmlConvert.ToInt32(portSpeedAttrib),
                        Comment = commentAttrib ?? string.Empty
                    };
                    newCard.Ports.Add(newPort);

                }
            }

            Cards.Add(newCard);
        } // Cards

        // Also throws when no card was read, since the ordinal is at least 1. Example:
        // selectedIndex 3 with two cards throws.
        if (ThisCardOrdinal < FirstCardNumber
         || ThisCardOrdinal > Cards.Count)
        {
            throw new IndexOutOfRangeException(Resources.SDCardInvalidCardNumber);
        }

        CanEdit = true;
    }

    #endregion
}
