// Replacement for the OSC library Rug.Osc.Core (not served): a UDP listener that parses OSC
// messages with int, float and string arguments and hands each to the handler attached to its
// address; other addresses raise UnknownAddress.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Rug.Osc.Core;

public enum OscPacketError
{
    None,
    MissingAddress,
    MissingTypeTag,
    UnknownArgumentType,
    ErrorParsingArgument
}

public sealed class OscMessage
{
    private readonly List<object> arguments;

    public OscMessage(string address, List<object> arguments, OscPacketError error)
    {
        Address = address;
        this.arguments = arguments;
        Error = error;
    }

    public string Address { get; }
    public OscPacketError Error { get; }
    public int Count => arguments.Count;
    public object this[int index] => arguments[index];

    /// <summary>Reads one OSC message: padded address, padded type tags, then big-endian arguments.</summary>
    public static OscMessage Parse(byte[] data)
    {
        var position = 0;
        // A bundle packet starts with "#bundle", so it fails the slash check below and reaches
        // UnknownAddress under that name, while Rug.Osc unpacks bundles and dispatches each
        // message inside.
        var address = ReadString(data, ref position);
        if (string.IsNullOrEmpty(address) || address[0] != '/')
            return new OscMessage(address ?? string.Empty, new List<object>(), OscPacketError.MissingAddress);
        var arguments = new List<object>();
        if (position >= data.Length)
            return new OscMessage(address, arguments, OscPacketError.None);
        var tags = ReadString(data, ref position);
        if (tags is null || !tags.StartsWith(','))
            return new OscMessage(address, arguments, OscPacketError.MissingTypeTag);
        // Only the i, f and s tags are read; any other tag, a blob included, ends the parse with
        // UnknownArgumentType, while Rug.Osc also reads blobs, doubles, 64-bit integers, time tags
        // and the other standard types.
        foreach (var tag in tags[1..])
        {
            if (tag is 'i' or 'f' && position + 4 > data.Length)
                return new OscMessage(address, arguments, OscPacketError.ErrorParsingArgument);
            switch (tag)
            {
                case 'i':
                    arguments.Add(System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(position)));
                    position += 4;
                    break;
                case 'f':
                    arguments.Add(System.Buffers.Binary.BinaryPrimitives.ReadSingleBigEndian(data.AsSpan(position)));
                    position += 4;
                    break;
                case 's':
                    var text = ReadString(data, ref position);
                    if (text is null)
                        return new OscMessage(address, arguments, OscPacketError.ErrorParsingArgument);
                    arguments.Add(text);
                    break;
                default:
                    return new OscMessage(address, arguments, OscPacketError.UnknownArgumentType);
            }
        }

        return new OscMessage(address, arguments, OscPacketError.None);
    }

    private static string? ReadString(byte[] data, ref int position)
    {
        var end = position < data.Length ? Array.IndexOf(data, (byte)0, position) : -1;
        if (end < 0)
            return null;
        var text = Encoding.ASCII.GetString(data, position, end - position);
        position = (end + 4) & ~3;
        return text;
    }
}

public sealed class UnknownAddressEventArgs : EventArgs
{
    public UnknownAddressEventArgs(string address)
    {
        Address = address;
    }

    public string Address { get; }
}

public sealed class OscListener : IDisposable
{
    private readonly IPEndPoint endPoint;
    private readonly ConcurrentDictionary<string, Action<OscMessage>> handlers = new();
    private readonly CancellationTokenSource cancel = new();
    private UdpClient? client;

    public OscListener(IPAddress address, int port)
    {
        endPoint = new IPEndPoint(address, port);
    }

    public event EventHandler<UnknownAddressEventArgs>? UnknownAddress;

    public void Connect()
    {
        client = new UdpClient(endPoint);
        _ = ReceiveAsync(client);
    }

    public void Attach(string address, Action<OscMessage> handler) => handlers[address] = handler;

    private async Task ReceiveAsync(UdpClient udp)
    {
        try
        {
            while (!cancel.IsCancellationRequested)
            {
                var received = await udp.ReceiveAsync(cancel.Token);
                var message = OscMessage.Parse(received.Buffer);
                if (handlers.TryGetValue(message.Address, out var handler))
                    handler(message);
                else
                    UnknownAddress?.Invoke(this, new UnknownAddressEventArgs(message.Address));
            }
        }
        catch (Exception e) when (e is OperationCanceledException or ObjectDisposedException or SocketException)
        {
        }
    }

    public void Close()
    {
        cancel.Cancel();
        client?.Dispose();
        client = null;
    }

    public void Dispose() => Close();
}
