// Stand-in for the cloud relay server (a host): a SignalR hub on this machine that pairs a tray
// with phone clients and passes commands and replies between them. Every message to a client is
// ConnectResponse(type, token, message).
using System.Collections.Concurrent;
using Microsoft.AspNetCore.SignalR;

namespace RelayServer;

/// <summary>Who is connected: trays by pairing key, phones by connection id with their key.</summary>
public sealed class RelayState
{
    public ConcurrentDictionary<string, string> Trays { get; } = new();
    public ConcurrentDictionary<string, string> Phones { get; } = new();
}

public sealed class RelayHub : Hub
{
    private const string Response = "ConnectResponse";
    private readonly RelayState state;

    public RelayHub(RelayState state)
    {
        this.state = state;
    }

    private static string PairKey(string holder, string key, string displayNumber) => $"{holder}\n{key}\n{displayNumber}";

    /// <summary>
    /// From a tray: signs it in under its licence holder, key and display number. ConnectResult
    /// carries its token, or an empty token when holder or key is missing; "Paired" follows when a
    /// phone is already waiting for it.
    /// </summary>
    public async Task Pair(string holder, string key, string displayNumber, string extra)
    {
        if (string.IsNullOrEmpty(holder) || string.IsNullOrEmpty(key))
        {
            await Clients.Caller.SendAsync(Response, "ConnectResult", string.Empty, "No licence holder or key");
            return;
        }

        var pairKey = PairKey(holder, key, displayNumber);
        state.Trays[pairKey] = Context.ConnectionId;
        await Clients.Caller.SendAsync(Response, "ConnectResult", Context.ConnectionId, "Connected");
        if (state.Phones.Values.Contains(pairKey))
            await Clients.Caller.SendAsync(Response, "Paired", Context.ConnectionId, string.Empty);
    }

    /// <summary>
    /// From a phone: asks the tray signed in with these details to pair; the tray's empty reply
    /// reaches the phone as "Paired". False when no such tray is connected.
    /// </summary>
    public async Task<bool> Connect(string holder, string key, string displayNumber)
    {
        var pairKey = PairKey(holder, key, displayNumber);
        if (!state.Trays.TryGetValue(pairKey, out var tray))
            return false;
        state.Phones[Context.ConnectionId] = pairKey;
        await Clients.Client(tray).SendAsync(Response, "PairRequest", Context.ConnectionId, string.Empty);
        return true;
    }

    /// <summary>From a phone: a command {Type, Command, Request} for its tray, sent as "Command".</summary>
    public async Task<bool> Command(string message)
    {
        if (!state.Phones.TryGetValue(Context.ConnectionId, out var pairKey) || !state.Trays.TryGetValue(pairKey, out var tray))
            return false;
        await Clients.Client(tray).SendAsync(Response, "Command", Context.ConnectionId, message);
        return true;
    }

    /// <summary>From a tray: a reply for one of its phones; an empty reply acknowledges pairing.</summary>
    public async Task UpdateToCloud(string token, string message)
    {
        if (state.Phones.TryGetValue(token, out var pairKey) && state.Trays.TryGetValue(pairKey, out var tray) && tray == Context.ConnectionId)
            await Clients.Client(token).SendAsync(Response, message.Length == 0 ? "Paired" : "Response", tray, message);
    }

    /// <summary>A phone that leaves unpairs its tray; a tray that leaves unpairs its phones.</summary>
    public override async Task OnDisconnectedAsync(Exception? exception)
    {
        var id = Context.ConnectionId;
        if (state.Phones.TryRemove(id, out var pairKey) && state.Trays.TryGetValue(pairKey, out var tray))
            await Clients.Client(tray).SendAsync(Response, "Unpaired", id, string.Empty);
        foreach (var entry in state.Trays.Where(t => t.Value == id))
        {
            state.Trays.TryRemove(entry);
            var phones = state.Phones.Where(p => p.Value == entry.Key).Select(p => p.Key).ToList();
            await Clients.Clients(phones).SendAsync(Response, "Unpaired", id, string.Empty);
        }

        await base.OnDisconnectedAsync(exception);
    }
}
