/*
 * Hosts an optional HTTP server through which remote clients read and change the show player's
 * state. The constructor subscribes to the tray's REST settings event and starts the server if it
 * is enabled. Each settings change stops and disposes any running server before a new one is built
 * on the configured port, so restApi holds at most the latest instance. Endpoints sit under one
 * route group. Several write endpoints hand their change to UIDispatcher.QueueActionAsync, while
 * the sequence endpoints call the scheduler's player directly.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using System.Linq;
using System.Threading.Tasks;
using ZenriVel.PlayerLib;
using Microsoft.Extensions.Logging;
using System.Text.Json.Serialization;
using System.Text.Json;
using Swashbuckle.AspNetCore.SwaggerUI;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using ZenriVel.Tray.ShowControl;
using ZenriVel.UI.Threading;
using System;
using ZenriVel.DotNetShared.Shows;
using ZenriVel.DotNetShared;
using System.Globalization;

namespace ZenriVel.Tray.MobileComm;

#pragma warning disable ASPDEPR003 // Only for dev work

public sealed class RestApiController : IAsyncDisposable
{
    private readonly ILogger logger;
    private readonly IBootstrapController bootstrapController;
    private readonly IPlayerEvents playerEvents;
    private readonly JsonSerializerOptions jsonOptions;

    private WebApplication? restApi;

    public RestApiController(ILogger logger, IBootstrapController bootstrapController, IPlayerEvents playerEvents)
    {
        // Camel-case property names, with enums written as camel-case strings; only the status,
        // sequences, overrides and cues responses pass these options, while mute, volume and
        // dimmer serialize without them.
        jsonOptions = new()
        {
            Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase) },
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        };

        this.logger = logger;
        this.bootstrapController = bootstrapController;
        this.playerEvents = playerEvents;

        // Subscribing before the first start means later changes to the enabled flag or port
        // restart the server; DisposeAsync removes this handler again.
        bootstrapController.TraySettings.Settings.RestApiSettingsChanged += Settings_RestApiSettingsChanged;

        if (bootstrapController.TraySettings.Settings.RestApiEnabled)
        {
            Start();
        }
    }

    /// <summary>
    /// Changes are applied by restarting rather than reconfiguring: the current server is stopped
    /// and disposed first, freeing its port before Start binds again, and if the setting is now off
    /// the server simply stays down.
    /// </summary>
    private async void Settings_RestApiSettingsChanged(object? sender, EventArgs e)
    {
        await StopAsync();

        if (bootstrapController.TraySettings.Settings.RestApiEnabled)
        {
            Start();
        }
    }

    /// <summary>
    /// Builds a fresh web application on each call, listening on every network interface at the
    /// configured port, with Swagger document generation and the Swagger UI enabled.
    /// </summary>
    public void Start()
    {
        int port = bootstrapController.TraySettings.Settings.RestApiPort;

        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseKestrel(x => x.ListenAnyIP(port));

        builder.Services.AddEndpointsApiExplorer();
        builder.Services.AddSwaggerGen();

        restApi = builder.Build();

        restApi.UseSwagger();
        restApi.UseSwaggerUI();

        // nameof yields "IPlayerController", so every route below is prefixed with
        // "/iplayercontroller", for example "/iplayercontroller/status".
        var player = restApi.MapGroup($"/{nameof(IPlayerController)}".ToLowerInvariant()); 

        MapPlayerCommands(player);

        // StartAsync is not awaited, so Start returns before the server listens; the continuation
        // logs a startup failure, such as a port already in use, or logs the listening port on
        // success.
        restApi.StartAsync().ContinueWith(t =>
        {
            if (t.IsFaulted)
                logger.LogError(t.Exception, "REST API failed to start on port " + port);
            else
                logger.LogInformation(UI.Strings.Tray_Rest_API_Server_Listening + port.ToString());
        });
    }

    /// <summary>
    /// Stops, disposes and clears the server; calling it when nothing is running does nothing,
    /// which lets the settings handler call it unconditionally.
    /// </summary>
    public async Task StopAsync()
    {
        if (restApi is not null)
        {
            await restApi.StopAsync();
            await restApi.DisposeAsync();
            restApi = null;
        }
    }

    private void MapPlayerCommands(IEndpointRouteBuilder player)
    {
        player.MapGet("/status", () => Results.Json(bootstrapController.ShowPlayerController.Status, jsonOptions));

        player.MapGet("/mute", () => Results.Json(new MuteState(bootstrapController.ShowPlayerController.IsMuted)));

        // The flag has no route segment, so it binds from the query string, as in
        // "/mute?enabled=true".
        player.MapPut("/mute", async (bool enabled) =>
        {
            await UIDispatcher.QueueActionAsync(() => bootstrapController.ShowPlayerController.IsMuted = enabled);

            return TypedResults.Ok();
        });

        player.MapGet("/volume", () => Results.Json(new VolumeState(bootstrapController.ShowPlayerController.Volume)));

        // Accepts 0 to 100 inclusive: 100 is applied, while 101 or -1 returns 400 without touching
        // the player.
        player.MapPut("/volume", async (int volumeValue) =>
        {
            if (volumeValue < 0 || volumeValue > 100)
            {
                return Results.BadRequest();
            }

            await UIDispatcher.QueueActionAsync(() => bootstrapController.ShowPlayerController.Volume = volumeValue);

            return Results.Ok();
        });

        player.MapGet("/dimmer", () => Results.Json(new DimmerState(bootstrapController.ShowPlayerController.MasterDimmer)));

        player.MapPut("/dimmer", async (int dimmerValue) =>
        {
            if (dimmerValue < 0 || dimmerValue > 100)
            {
                return Results.BadRequest();
            }

            await UIDispatcher.QueueActionAsync(() => bootstrapController.ShowPlayerController.MasterDimmer = dimmerValue);

            return Results.Ok();
        });

        // Stop is allowed in any mode except Disabled; the option name is matched to StopOption
        // ignoring case.
        player.MapPut("/stop", async (string stopOption) =>
        {
            if (bootstrapController.ShowPlayerController.Status.PlayerMode != PlayerMode.Disabled && Enum.TryParse(stopOption, true, out StopOption stopOptionValue))
            {
                await UIDispatcher.QueueActionAsync(() => bootstrapController.ShowPlayerController.Stop(stopOptionValue));
                return Results.Ok();
            }

            return Results.BadRequest();
        });

        // Pause is allowed only in Show mode and takes its option from the same StopOption enum as
        // stop.
        player.MapPut("/pause", async (string pauseOption) =>
        {
            if (bootstrapController.ShowPlayerController.Status.PlayerMode == PlayerMode.Show && Enum.TryParse(pauseOption, true, out StopOption stopOptionValue))
            {
                await UIDispatcher.QueueActionAsync(() => bootstrapController.ShowPlayerController.Pause(stopOptionValue));
                return Results.Ok();
            }

            return Results.BadRequest();
        });

        // Resume needs both Show mode and a paused status; otherwise the request gets 400.
        player.MapPut("/resume", async () =>
        {
            if (bootstrapController.ShowPlayerController.Status.PlayerMode == PlayerMode.Show && bootstrapController.ShowPlayerController.Status.IsPaused)
            {
                await UIDispatcher.QueueActionAsync(() => bootstrapController.ShowPlayerController.Resume());
                return Results.Ok();
            }

            return Results.BadRequest();
        });

        // Next has no mode check and always returns 200 once queued.
        player.MapPut("/next", async () =>
        {
            await UIDispatcher.QueueActionAsync(() => bootstrapController.ShowPlayerController.Next());

            return Results.Ok();
        });

        // Returns 400 outside Show mode and 404 when no show is active; otherwise it lists the
        // active show's musical sequences that implement IPlayerItemRestApi.
        player.MapGet("/sequences", () =>
        {
            if (bootstrapController.ShowPlayerController.Status.PlayerMode != PlayerMode.Show)
            {
                return Results.BadRequest();
            }

            var playingShow = bootstrapController.ShowScheduler.Player.ActiveShow;

            if (playingShow is null)
            {
                return Results.NotFound();
            }

            // Because the sequence is typed as IPlayerItemRestApi, the serializer writes each item
            // using that interface's members rather than the full runtime type.
            return Results.Json(playingShow.MusicalSequences.OfType<IPlayerItemRestApi>(), jsonOptions);
        });

        player.MapPut("/sequences/repeat", () =>
        {
            if (bootstrapController.ShowPlayerController.Status.PlayerMode != PlayerMode.Show)
            {
                return Results.BadRequest();
            }

            bootstrapController.ShowScheduler.Player.RepeatMusical();

            return Results.Ok();
        });

        // Runs PlayNext on the scheduler's player only in Show mode with an id that parses as a
        // Guid; any other request gets 400.
        player.MapPut("/sequences/{id}", (string id) =>
        {
            if (bootstrapController.ShowPlayerController.Status.PlayerMode == PlayerMode.Show &&
                Guid.TryParse(id, out Guid guid))
            {
                bootstrapController.ShowScheduler.Player.PlayNext(guid);
                return Results.Ok();
            }

            return Results.BadRequest();
        });

        // The body binds as JSON to SequenceList, and its Ids array is passed to ResetQueue.
        player.MapPost("/sequences/queue", (SequenceList list) =>
        {
            if (bootstrapController.ShowPlayerController.Status.PlayerMode != PlayerMode.Show)
            {
                return Results.BadRequest();
            }

            bootstrapController.ShowScheduler.Player.ResetQueue(list.Ids);

            return Results.Ok();
        });

        player.MapGet("/overrides", () =>Results.Json(bootstrapController.ShowPlayerController.GetShowOverrides(), jsonOptions));

        player.MapPut("/overrides/{id}", async (string id) =>
        {
            if (Guid.TryParse(id, out Guid guid))
            {
                await UIDispatcher.QueueActionAsync(() => bootstrapController.ShowPlayerController.PlayOverride(guid));
                return Results.Ok();
            }

            return Results.BadRequest();
        });

        // Each cue list entry is projected to its Cue, so only the cue objects are serialized.
        player.MapGet("/cues", () => Results.Json(bootstrapController.ShowPlayerController.Status.CueList.Select(x => x.Cue), jsonOptions));

        player.MapPut("/cues/{id}", async (string id) =>
        {
            if (bootstrapController.ShowPlayerController.Status.PlayerMode != PlayerMode.Live)
            {
                return Results.BadRequest();
            }

            if (Guid.TryParse(id, out Guid guid))
            {
                // Only Live mode is accepted; the first entry whose cue matches the id and is
                // active is played, and an unknown or inactive id gets the same 400 as a malformed
                // one.
                var cue = bootstrapController.ShowPlayerController.Status.CueList.FirstOrDefault(x => x.Cue.Id == guid && x.Cue.IsActive);

                if (cue is not null)
                {
                    await UIDispatcher.QueueActionAsync(() => bootstrapController.ShowPlayerController.PlayCue(cue));
                    return Results.Ok();
                }
            }

            return Results.BadRequest();
        });

        // Fires an input trigger in Show mode. The network may be a number or a name, the unit id
        // is hexadecimal and the input is decimal: network "0", unit "F0" (240) and input "12"
        // pass, while unit "F1" (241) or input "513" return 400.
        player.MapPut("/trigger/{network}/{unitId}/{inputNumber}", async (string network, string unitId, string inputNumber) =>
        {
            if (bootstrapController.ShowPlayerController.Status.PlayerMode != PlayerMode.Show)
            {
                return Results.BadRequest();
            }

            if (!byte.TryParse(network, out byte networkValue))
            {
                // A network that is not a plain byte is looked up by name, and whatever comes back
                // is still checked against the configured network count below.
                networkValue = NetworkPreferences.GetLorNetNumber(network);
            }

            if (!(byte.TryParse(unitId, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out byte unitIdValue) &&
                short.TryParse(inputNumber, out short inputNumberValue)))
            {
                return Results.BadRequest();
            }

            if (networkValue >= NetworkPreferences.Instance.TotalLorNetworks || 
                unitIdValue > 240 ||
                inputNumberValue < 0 ||
                inputNumberValue > 512)
            {
                return Results.BadRequest();
            }

            // The trigger is raised on the UI dispatcher with null as its last argument.
            await UIDispatcher.QueueActionAsync(() => playerEvents.RaiseTriggerEvent(new Trigger(networkValue, unitIdValue, inputNumberValue, null)));

            return Results.Ok();
        });
    }

    public async ValueTask DisposeAsync()
    {
        // Unsubscribing first keeps a late settings change from starting a new server after
        // disposal.
        bootstrapController.TraySettings.Settings.RestApiSettingsChanged -= Settings_RestApiSettingsChanged;

        if (restApi is not null)
        {
            await restApi.DisposeAsync();
            restApi = null;
        }
    }

    /// <summary>
    /// Small wrappers so the GET endpoints return a named JSON field instead of a bare value.
    /// </summary>
    private record struct DimmerState(int DimmingLevel);

    private record struct VolumeState(int VolumeLevel);

    private record struct MuteState(bool IsMuted);

    /// <summary>
    /// Request body for the queue endpoint, carrying sequence ids in order.
    /// </summary>
    public record SequenceList(Guid[] Ids);
}
