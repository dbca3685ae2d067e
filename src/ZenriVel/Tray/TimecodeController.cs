/*
 * Runs timecode sync for the tray in one of three modes: leader (sending), follower (receiving) or
 * none, over LTC audio or Art-Net. The constructor copies the stored tray settings into a
 * TimecodeSettings object and writes each later change back through its PropertyChanged handler;
 * it also subscribes to the player's SendTimecode events. SetMode starts the transport chosen in
 * the settings, and checks LTC before Art-Net. Timecode received over Art-Net goes into the shared
 * TimecodeState. In leader mode, player events set the next timecode to transmit there, and the
 * Art-Net transmitter and LtcAudio are both built with that same State. Dispose unhooks the
 * handlers, switches to None and disposes the transports.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ZenriVel.DotNetShared;
using ZenriVel.PlayerLib;
using ZenriVel.PlayerLib.Comm;
using ZenriVel.PlayerLib.Timecode;
using Microsoft.Extensions.Logging;
using System.Net;

namespace ZenriVel.Tray
{
    public class TimecodeController : IDisposable
    {
        private readonly TraySettings traySettings;
        private readonly PlayerLog playerLog;
        private readonly IOutputs outputs;
        private readonly IPlayerEvents playerEvents;
        /// <summary>
        /// Built with the shared State; it only sends once Start is called in the leader Art-Net
        /// branch of SetMode.
        /// </summary>
        private readonly ArtNetTransmitter artNetTransmitter;

        public TimecodeController(TraySettings traySettings, PlayerLog playerLog, IOutputs outputs, IPlayerEvents playerEvents)
        {
            this.traySettings = traySettings;
            this.playerLog = playerLog;
            this.outputs = outputs;
            this.playerEvents = playerEvents;

            State = new TimecodeState();
            artNetTransmitter = new ArtNetTransmitter(outputs, State, Global.LogFactory.CreateLogger<ArtNetTransmitter>());
            TimecodeSettings = new TimecodeSettings
            {
                LeaderFrameRate = traySettings.SyncLeaderFrameRate,
                LeaderArtNetEnabled = traySettings.SyncLeaderArtNetEnabled,
                LeaderArtNetIpAddress = traySettings.SyncLeaderArtNetIpAddress,
                LeaderLtcEnabled = traySettings.SyncLeaderLtcEnabled,
                LeaderLtcDevice = traySettings.SyncLeaderLtcDevice,
                FollowerFrameRate = traySettings.SyncFollowerFrameRate,
                FollowerArtNetEnabled = traySettings.SyncFollowerArtNetEnabled,
                FollowerArtNetIpAddress = traySettings.SyncFollowerArtNetIpAddress,
                FollowerLtcEnabled = traySettings.SyncFollowerLtcEnabled,
                FollowerLtcDevice = traySettings.SyncFollowerLtcDevice,
                FollowerTimeOut = traySettings.SyncFollowTimeOut
            };
            // Lazy, so LtcAudio is only built when an LTC mode is first entered; the None case and
            // Dispose check IsValueCreated so they never build it just to close it.
            LtcAudio = new Lazy<LtcAudio>(() => new LtcAudio(State, Global.LogFactory.CreateLogger<LtcAudio>()));

            // Both subscriptions made here are removed in Dispose.
            TimecodeSettings.PropertyChanged += TimecodeSettings_PropertyChanged;
            this.playerEvents.SendTimecode += PlayerEvents_SendTimecode;
        }

        public Lazy<LtcAudio> LtcAudio { get; }
        public TimecodeSettings TimecodeSettings { get; }
        public TimecodeState State { get; }

        /// <summary>
        /// A call with the current mode returns at once. Only the None case closes the LTC stream,
        /// stops the Art-Net transmitter and detaches the receive handler.
        /// </summary>
        public void SetMode(TimecodeMode newMode)
        {
            if (State.CurrentMode == newMode)
                return;

            State.CurrentMode = newMode;
            var dmx = outputs.OutputDMX;
            switch (State.CurrentMode)
            {
                case TimecodeMode.Follower:
                    // LTC is checked first, so the Art-Net branch runs only when LTC is disabled.
                    // If neither is enabled, the mode still changes, but nothing starts and
                    // nothing is logged.
                    if (TimecodeSettings.FollowerLtcEnabled)
                    {
                        // A negative index means no input device matches the configured name.
                        int deviceIndex = LtcAudio.Value.GetInputDeviceIndex(TimecodeSettings.FollowerLtcDevice);
                        if (deviceIndex >= 0)
                        {
                            LtcAudio.Value.InitReceiveMode(deviceIndex, TimecodeSettings.FollowerFrameRate);
                            LtcAudio.Value.Start();
                            var log = "Started listening for LTC audio on device: " + TimecodeSettings.FollowerLtcDevice;
                            playerLog.Add("TimecodeController", log);
                        }
                        else
                        {
                            var log = "Cannot start LTC timecode: audio device not found: " + TimecodeSettings.FollowerLtcDevice;
                            playerLog.Add("TimecodeController", log, LogLevel.Warning);
                        }
                    }
                    else if (TimecodeSettings.FollowerArtNetEnabled)
                    {
                        // Art-Net timecode runs through the DMX output, so without one only a
                        // warning is logged.
                        if (dmx == null)
                        {
                            var log = "Cannot start Art-Net timecode: no DMX output";
                            playerLog.Add("TimecodeController", log, LogLevel.Warning);
                        }
                        else if (IPAddress.TryParse(TimecodeSettings.FollowerArtNetIpAddress, out var address))
                        {
                            dmx.SetTimecodeMode(TimecodeMode.Follower, address);
                            // Received Art-Net timecode is passed to State through
                            // TimecodeReceived; the None case removes this handler.
                            dmx.TimecodeReceived += TimecodeReceived;
                            var log = "Started listening for Art-Net timecode on IP address: " + TimecodeSettings.FollowerArtNetIpAddress;
                            playerLog.Add("TimecodeController", log);
                        }
                        else
                        {
                            var log = "Cannot start Art-Net timecode: invalid IP address";
                            playerLog.Add("TimecodeController", log, LogLevel.Warning);
                        }
                    }
                    break;

                case TimecodeMode.Leader:
                    if (TimecodeSettings.LeaderLtcEnabled)
                    {
                        int deviceIndex = LtcAudio.Value.GetOutputDeviceIndex(TimecodeSettings.LeaderLtcDevice);
                        if (deviceIndex >= 0)
                        {
                            // Leader LTC starts at zero hours, minutes, seconds and frames at the
                            // leader frame rate.
                            var tc = Timecode.FromTime(0, 0, 0, 0, TimecodeSettings.LeaderFrameRate);
                            LtcAudio.Value.InitTransmitMode(deviceIndex, tc);
                            LtcAudio.Value.Start();
                            var log = "Started sending LTC audio on device: " + TimecodeSettings.LeaderLtcDevice;
                            playerLog.Add("TimecodeController", log);
                        }
                        else
                        {
                            var log = "Cannot start LTC timecode: audio device not found: " + TimecodeSettings.LeaderLtcDevice;
                            playerLog.Add("TimecodeController", log, LogLevel.Warning);
                        }
                    }
                    else if (TimecodeSettings.LeaderArtNetEnabled)
                    {
                        if (dmx == null)
                        {
                            var log = "Cannot start Art-Net timecode: no DMX output";
                            playerLog.Add("TimecodeController", log, LogLevel.Warning);
                        }
                        else if (IPAddress.TryParse(TimecodeSettings.LeaderArtNetIpAddress, out var address))
                        {
                            dmx.SetTimecodeMode(TimecodeMode.Leader, address);
                            var log = "Started sending Art-Net timecode to IP address: " + TimecodeSettings.LeaderArtNetIpAddress;
                            playerLog.Add("TimecodeController", log);
                            // The transmitter starts only after the DMX output has been switched
                            // to leader mode with the parsed target address.
                            artNetTransmitter.Start(TimecodeSettings.LeaderFrameRate);
                        }
                        else
                        {
                            var log = "Cannot start Art-Net timecode: invalid IP address";
                            playerLog.Add("TimecodeController", log, LogLevel.Warning);
                        }
                    }
                    break;

                case TimecodeMode.None:
                default:
                    // Teardown runs for None and for any unrecognised mode value.
                    if (LtcAudio.IsValueCreated)
                        LtcAudio.Value.CloseStream();
                    artNetTransmitter.Stop();
                    if (dmx != null)
                    {
                        dmx.SetTimecodeMode(TimecodeMode.None, null);
                        // Removing a handler that was never added has no effect, so this also runs
                        // when follower Art-Net was never started.
                        dmx.TimecodeReceived -= TimecodeReceived;
                    }
                    break;
            }
        }

        private void TimecodeReceived(object? sender, Timecode tc)
        {
            State.SetReceivedTimecode(tc);
        }

        /// <summary>
        /// Copies each changed setting into the tray property of the same meaning, so edits
        /// persist. The match is made by nameof on the property name; any other property name is
        /// ignored.
        /// </summary>
        private void TimecodeSettings_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(TimecodeSettings.LeaderFrameRate):
                    traySettings.SyncLeaderFrameRate = TimecodeSettings.LeaderFrameRate;
                    break;
                case nameof(TimecodeSettings.LeaderArtNetEnabled):
                    traySettings.SyncLeaderArtNetEnabled = TimecodeSettings.LeaderArtNetEnabled;
                    break;
                case nameof(TimecodeSettings.LeaderArtNetIpAddress):
                    traySettings.SyncLeaderArtNetIpAddress = TimecodeSettings.LeaderArtNetIpAddress;
                    break;
                case nameof(TimecodeSettings.LeaderLtcEnabled):
                    traySettings.SyncLeaderLtcEnabled = TimecodeSettings.LeaderLtcEnabled;
                    break;
                case nameof(TimecodeSettings.LeaderLtcDevice):
                    traySettings.SyncLeaderLtcDevice = TimecodeSettings.LeaderLtcDevice;
                    break;
                case nameof(TimecodeSettings.FollowerFrameRate):
                    traySettings.SyncFollowerFrameRate = TimecodeSettings.FollowerFrameRate;
                    break;
                case nameof(TimecodeSettings.FollowerArtNetEnabled):
                    traySettings.SyncFollowerArtNetEnabled = TimecodeSettings.FollowerArtNetEnabled;
                    break;
                case nameof(TimecodeSettings.FollowerArtNetIpAddress):
                    traySettings.SyncFollowerArtNetIpAddress = TimecodeSettings.FollowerArtNetIpAddress;
                    break;
                case nameof(TimecodeSettings.FollowerLtcEnabled):
                    traySettings.SyncFollowerLtcEnabled = TimecodeSettings.FollowerLtcEnabled;
                    break;
                case nameof(TimecodeSettings.FollowerLtcDevice):
                    traySettings.SyncFollowerLtcDevice = TimecodeSettings.FollowerLtcDevice;
                    break;
                case nameof(TimecodeSettings.FollowerTimeOut):
                    traySettings.SyncFollowTimeOut = TimecodeSettings.FollowerTimeOut;
                    break;

                default:
                    break;
            }
        }

        public void Dispose()
        {
            // The handlers are removed before SetMode(None), so no settings change or player event
            // reaches this object while the transports are being torn down.
            TimecodeSettings.PropertyChanged -= TimecodeSettings_PropertyChanged;
            playerEvents.SendTimecode -= PlayerEvents_SendTimecode;
            SetMode(TimecodeMode.None);
            if (LtcAudio.IsValueCreated)
                LtcAudio.Value.Dispose();
            artNetTransmitter.Dispose();
        }

        /// <summary>
        /// Only leader mode reacts to player timecode; in any other mode the event is ignored.
        /// </summary>
        private void PlayerEvents_SendTimecode(object? sender, TimecodeStatus e)
        {
            if (State.CurrentMode != TimecodeMode.Leader)
                return;

            // AutoIncrement is set only when PlayCount is exactly 1; any other count, including 0,
            // clears it.
            State.AutoIncrement = e.PlayCount == 1;

            var newTime = Timecode.FromTimeSpan(e.MaxTimecode, TimecodeSettings.LeaderFrameRate);
            // A jump is scheduled only when the new time differs from the current one by more than
            // one frame. For example, if the current timecode is at frame 100, a new time of 101
            // is left alone, while 103 sets NextTransmitTimecode. This way normal one-frame
            // progress does not reset the running timecode.
            if (Math.Abs(newTime.TotalFrames - State.CurrentTransmitTimecode.TotalFrames) > 1)
                State.NextTransmitTimecode = newTime;
        }
    }
}
