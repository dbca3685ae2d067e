/*
 * Runs an OSC listener that lets a remote device drive the show player through a fixed set of
 * addresses: a command sent to the Start address, cue selection, volume, master dimmer and input
 * triggers. The constructor subscribes to the OSC settings-changed event and starts the listener
 * if OSC is enabled. Every later settings change tears down and rebuilds the listener through
 * StartOscListener, which reports setting problems via the settings controller's error message.
 * Each handler checks and converts arguments on the listener's callback, then queues the actual
 * player change onto the UI dispatcher. Dispose unsubscribes and stops the listener.
 */
using ZenriVel.DotNetShared;
using ZenriVel.Tray.ShowControl;
using ZenriVel.UI.Threading;
using Microsoft.Extensions.Logging;
using Rug.Osc.Core;
using System.Net;
using System.Net.Sockets;

namespace ZenriVel.Tray.MobileComm
{
    public sealed class OscController : IDisposable
    {
        private readonly ILogger _logger;
        private readonly IBootstrapController _bootstrap;
        private readonly PlayerLib.IPlayerEvents _playerEvents;
        /// <summary>
        /// Null while OSC is disabled, after a settings check fails, or after a bind failure;
        /// replaced by a new instance on each restart.
        /// </summary>
        private OscListener? _oscListener;

        public OscController(
            ILogger logger,
            IBootstrapController bootstrapController,
            PlayerLib.IPlayerEvents playerEvents
        )
        {
            _logger = logger;
            _bootstrap = bootstrapController;
            _playerEvents = playerEvents;

            // Subscribing here means any later OSC setting change restarts the listener, including
            // turning it off.
            _bootstrap.TraySettings.Settings.OscSettingChanged += Settings_OscSettingChanged;

            if (_bootstrap.TraySettings.Settings.OscEnabled)
            {
                StartOscListener();
            }
        }


        /// <summary>
        /// Clears the old error and stops any existing listener first, so repeated calls never
        /// leave two listeners. The checks run in order: enabled, non-empty address, parseable
        /// address, free port. The first failure sets a message and returns with no listener. Being
        /// disabled sets no message.
        /// </summary>
        private void StartOscListener()
        {
            _bootstrap.SettingsController.OscErrorMessage = null;
            StopOscListener();

            if(!_bootstrap.TraySettings.Settings.OscEnabled)
            {
                return;
            }

            if (String.IsNullOrEmpty(_bootstrap.TraySettings.Settings.OscIpAddress))
            {
                _bootstrap.SettingsController.OscErrorMessage = Strings.ErrorEmptyOscAddress;
                return;
            }

            if(!IPAddress.TryParse(_bootstrap.TraySettings.Settings.OscIpAddress, out IPAddress? targetIpAddress))
            {
                _bootstrap.SettingsController.OscErrorMessage = Strings.ErrorInvalidOscAddress;
                return;
            }

            // Checking the port up front gives the user a settings message instead of only a
            // logged bind exception.
            if(NetworkUtils.IsPortInUse(_bootstrap.TraySettings.Settings.OscPort))
            {
                _bootstrap.SettingsController.OscErrorMessage = Strings.ErrorPortIsAlreadyInUse;
                return;
            }

            try
            {
                _oscListener = new OscListener(targetIpAddress, _bootstrap.TraySettings.Settings.OscPort);
                // Handlers are attached only after Connect succeeds, so a bind failure skips all
                // of them.
                _oscListener.Connect();

                _oscListener.Attach("/LMSPlayer/Start", Cmd_Start);
                _oscListener.Attach("/LMSPlayer/SelectCue", Cmd_SelectCue);
                _oscListener.Attach("/LMSPlayer/Volume", Cmd_Volume);
                _oscListener.Attach("/LMSPlayer/MasterDimmer", Cmd_MasterDimmer);
                _oscListener.Attach("/LMSPlayer/Trigger", Cmd_Trigger);

                _oscListener.UnknownAddress += _oscListener_UnknownAddress;
            }
            catch(Exception ex)
            {
                // Discards a partly built listener; this path only logs and leaves OscErrorMessage
                // null.
                StopOscListener();
                _logger.LogError(ex, $"Failed to bind {targetIpAddress} port {_bootstrap.TraySettings.Settings.OscPort}");
            }
        }

        /// <summary>
        /// The finally block clears the field even if Close or Dispose throws, so the next start
        /// always builds a fresh listener.
        /// </summary>
        private void StopOscListener()
        {
            if(_oscListener != null)
            {
                try
                {
                    _oscListener.Close();
                    _oscListener.Dispose();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to stop OSC Listener");
                }
                finally
                {
                    _oscListener = null;
                }
            }
        }

        /// <summary>
        /// Ignores any arguments and queues a call to the player controller's Stop on the UI
        /// dispatcher.
        /// </summary>
        private void Cmd_Start(OscMessage message)
        {
            UIDispatcher.QueueAction(() =>
            {
                _bootstrap.ShowPlayerController.Stop();
            });
        }

        private void Cmd_SelectCue(OscMessage message)
        {
            // Cue selection is honoured only while the player is in Live mode; otherwise the
            // message is dropped without logging.
            if (message.Count > 0
                && message.Error == OscPacketError.None
                && _bootstrap.ShowPlayerController.Status.PlayerMode == PlayerMode.Live
            )
            {
                try
                {
                    // Zero-based index: 0 plays the first cue, and an index equal to the cue count
                    // is ignored. A float argument is rounded, so 2.7 selects index 3; a
                    // non-numeric argument throws and is logged.
                    int cueIndex = Convert.ToInt32(message[0]);
                    if (cueIndex >= 0 && cueIndex < _bootstrap.ShowPlayerController.Status.CueList.Count)
                    {
                        // The cue is fetched now, so the queued action plays this item even if the
                        // list changes before it runs.
                        CueListItem cue = _bootstrap.ShowPlayerController.Status.CueList[cueIndex];

                        UIDispatcher.QueueAction(() =>
                        {
                            _bootstrap.ShowPlayerController.PlayCue(cue);
                        });
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to convert cue index from OSC");
                }
            }
        }

        /// <summary>
        /// Any address not attached above, including a wrong prefix or a different case, ends up
        /// here and is only logged.
        /// </summary>
        private void _oscListener_UnknownAddress(object? sender, UnknownAddressEventArgs e)
        {

            _logger.LogWarning("Unknown OSC Address: " + e.Address);
        }

        private void Cmd_Volume(OscMessage message)
        {
            if (message.Count > 0 && message.Error == OscPacketError.None)
            {
                try
                {
                    float fraction = Convert.ToSingle(message[0]);
                    // The argument is a fraction scaled to a percentage: 0.5 gives 50, 1.2 gives
                    // 120 and is dropped. Convert rounds half to even, so 0.125 gives 12. NaN
                    // throws and lands in the catch.
                    int value = Convert.ToInt32(fraction * 100.0f);

                    if(value >= 0 && value <= 100)
                    {
                        UIDispatcher.QueueAction(() =>
                        {
                            _bootstrap.ShowPlayerController.Volume = value;
                        });
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to convert volume value from OSC");
                }
            }
        }

        private void Cmd_MasterDimmer(OscMessage message)
        {
            if (message.Count > 0 && message.Error == OscPacketError.None)
            {
                try
                {
                    float fraction = Convert.ToSingle(message[0]);
                    // Uses the same fraction-to-percentage scaling and 0 to 100 range as volume.
                    int value = Convert.ToInt32(fraction * 100.0f);

                    if (value >= 0 && value <= 100)
                    {
                        UIDispatcher.QueueAction(() =>
                        {
                            _bootstrap.ShowPlayerController.MasterDimmer = value;
                        });
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to convert master dimmer value from OSC");
                }
            }
        }

        /// <summary>
        /// For example, the arguments 0, 1, 5 raise a trigger for network 0, unit 1, input 5,
        /// provided at least one network is configured.
        /// </summary>
        private void Cmd_Trigger(OscMessage message)
        {
            // The network, unit and input arguments are read; any further argument is ignored.
            if (message.Count > 2 && message.Error == OscPacketError.None)
            {
                try
                {
                    // Convert.ToByte and Convert.ToInt16 throw on values out of their range, so
                    // those land in the catch below instead of the range check.
                    byte network = Convert.ToByte(message[0]);
                    byte unitId = Convert.ToByte(message[1]);
                    short inputNumber = Convert.ToInt16(message[2]);

                    // The network must be below the configured network count; unit ids above 240
                    // and input numbers below 0 or above 512 are rejected.
                    if(network < NetworkPreferences.Instance.TotalLorNetworks 
                        && unitId <= 240
                        && inputNumber >= 0
                        && inputNumber <= 512
                        )
                    {
                        UIDispatcher.QueueAction(() =>
                        {
                            // The trigger carries no fourth value, and it is raised on the UI
                            // thread like the other commands.
                            _playerEvents.RaiseTriggerEvent(new DotNetShared.Shows.Trigger(network, unitId, inputNumber, null));
                        });
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to convert trigger values from OSC");
                }
            }
        }

        /// <summary>
        /// Any OSC setting change rebuilds the listener with the current values. A disabled setting
        /// just stops it.
        /// </summary>
        private void Settings_OscSettingChanged(object? sender, EventArgs e)
        {
            StartOscListener();
        }

        public void Dispose()
        {
            // Unsubscribing before the stop keeps a settings change that is raised later from
            // recreating the listener.
            _bootstrap.TraySettings.Settings.OscSettingChanged -= Settings_OscSettingChanged;
            StopOscListener();
            _oscListener?.Dispose();
        }
    }
}
