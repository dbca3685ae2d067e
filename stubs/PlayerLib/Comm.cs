// Stand-ins for the maker's serial and network comm classes (ZenriVel.PlayerLib.Comm): the
// listener for controllers' messages binds a UDP socket on this machine and logs what arrives;
// the serial port is a device and no port is ever open.
using System.Net;
using System.Net.Sockets;
using ZenriVel.DotNetShared;

namespace ZenriVel.PlayerLib.Comm;

public sealed class Listener
{
    private readonly UdpClient client;

    /// <summary>
    /// Binds the comm listener port on 127.0.0.1 at once; a port in use throws SocketException.
    /// The backlog of the maker's TCP listener has no use over UDP.
    /// </summary>
    public Listener(CancellationTokenSource cancel, int backlog)
    {
        client = new UdpClient(new IPEndPoint(IPAddress.Loopback, NetworkPreferences.Instance.CommListenerPort));
        Active = true;
        _ = ReceiveAsync(cancel.Token);
    }

    public bool Active { get; private set; }

    private async Task ReceiveAsync(CancellationToken token)
    {
        try
        {
            while (!token.IsCancellationRequested)
            {
                var received = await client.ReceiveAsync(token);
                CommLog.Instance.Add(LoggingCategory.Comm, $"Received from {received.RemoteEndPoint}: {Convert.ToHexString(received.Buffer)}", Log.Level.Debug);
            }
        }
        catch (Exception e) when (e is OperationCanceledException or SocketException or ObjectDisposedException)
        {
        }
        finally
        {
            client.Dispose();
            Active = false;
        }
    }
}

public sealed class ComPortId
{
    public ComPortId(byte portNumber)
    {
        PortNumber = portNumber;
    }

    public byte PortNumber { get; }
    public string UnqualifiedName => "COM" + PortNumber;
}

public sealed class LORSerialBase
{
    public bool IsOpen => false;

    public void SendHeartBeat()
    {
    }

    public void Standalone(byte unitId, byte command, byte data)
    {
    }

    public void StandaloneData(byte unitId, byte command, byte data)
    {
    }
}
