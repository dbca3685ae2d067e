/*
 * Adds a serial port number and baud rate to the network base type, carrying both through the copy
 * constructor and into equality checks.
 */
using System;

namespace ZenriVel.Tray.Networks;

public abstract class SerialNetwork : NetworkBase, IEquatable<SerialNetwork>
{
    private int _portNumber;

    private int _baudRate;

    protected SerialNetwork()
            : base()
    {
    
    }

    protected SerialNetwork(SerialNetwork copy)
            : base(copy)
    {
        PortNumber = copy.PortNumber;
        BaudRate = copy.BaudRate;
    }

    public int PortNumber
    {
        get => _portNumber;
        set => SetProperty(ref _portNumber, value);
    }

    public int BaudRate
    {
        get => _baudRate;
        set => SetProperty(ref _baudRate, value);
    }

    /// <summary>
    /// The hash comes from the base alone, so changing the port number or baud rate does not change
    /// it.
    /// </summary>
    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    public bool Equals(SerialNetwork? obj)
    {
        // A null argument counts as unequal.
        if (obj is null)
        {
            return false;
        }

        return (base.Equals(obj) && 
                PortNumber == obj.PortNumber &&
                BaudRate == obj.BaudRate);
    }
}
