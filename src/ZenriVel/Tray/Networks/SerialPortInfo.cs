/*
 * Holds a fixed description of one serial port, including its number, name, top speed and usage
 * flags, and derives from those flags whether the port may be chosen.
 */
using System.Diagnostics;
using ZenriVel.DotNetShared;

namespace ZenriVel.Tray.Networks
{
    [DebuggerDisplay("{Name}")]
    public sealed class SerialPortInfo
    {
        private readonly int portNumber;
        private readonly string name;
        private readonly bool isAttached;
        private readonly LORNetworkSpeed maxSpeed;
        private readonly bool inUse;
        private readonly bool isCurrent;
        private readonly bool isAvailable;

        public SerialPortInfo(int number, string name, LORNetworkSpeed maxSpeed, bool isAttached, bool inUse, bool isCurrent)
        {
            this.portNumber = number;
            this.name = name;
            this.maxSpeed = maxSpeed;
            this.isAttached = isAttached;
            this.inUse = inUse;
            this.isCurrent = isCurrent;
            // A port counts as available if it is free, or if it is busy but is the current one;
            // for example, inUse true and isCurrent true gives true.
            this.isAvailable = isCurrent || !inUse;
        }

        public int PortNumber => this.portNumber;
        public string Name => this.name;
        public bool IsAttached => this.isAttached;
        public LORNetworkSpeed MaxSpeed => this.maxSpeed;
        public bool InUse => this.inUse;
        public bool IsCurrent => this.isCurrent;
        public bool IsAvailable => this.isAvailable;

        public override bool Equals(object? obj)
        {
            // Identity rests on the port number alone, so two entries with different names or
            // flags but the same number are equal; for null or another type, the lifted comparison
            // against a null int? yields false.
            return this.PortNumber == (obj as SerialPortInfo)?.PortNumber;
        }

        public override int GetHashCode()
        {
            // Hashes the same single field that Equals compares, which keeps equal ports in the
            // same hash bucket.
            return PortNumber.GetHashCode();
        }
    }
}
