/*
 * Describes a serial port network speed with a display name, used as the debugger label.
 */
using System.Diagnostics;
using ZenriVel.DotNetShared;

namespace ZenriVel.Tray;

[DebuggerDisplay("{Name}")]
public sealed class LORSerialPortSpeedInfo
{
	private readonly LORNetworkSpeed _speed;

	private readonly string _name;

	public LORNetworkSpeed Speed => _speed;

	public string Name => _name;

	public LORSerialPortSpeedInfo(LORNetworkSpeed speed, string name)
	{
		_speed = speed;
		_name = name;
	}

	/// <summary>
	/// Equality and hashing depend only on Speed and ignore Name, so entries with the same speed
	/// but different names compare equal.
	/// </summary>
	public override bool Equals(object? obj)
	{
		return Speed == (obj as LORSerialPortSpeedInfo)?.Speed;
	}

	public override int GetHashCode()
	{
		return Speed.GetHashCode();
	}
}
