/*
 * Describes one director port as a bindable object. Generated properties hold the number,
 * protocol, port, speed, network and comment, and read-only display strings are derived from them.
 * NotifyPropertyChangedFor makes changes to DirectorNumber, PortProtocol, PortSpeed or
 * SequenceNetwork also raise notices for DirectorName, SpeedDesc or NetworkDesc. The copy
 * constructor assigns through the generated setters, so each copied value that differs raises its
 * own notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ZenriVel.DotNetShared;

namespace ZenriVel.Tray.SDCards;

public partial class DirectorPort : ObservableObject
{
	#region Member variables
	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(DirectorName))]
	private int _directorNumber;
	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(NetworkDesc))]
	[NotifyPropertyChangedFor(nameof(SpeedDesc))]
	private PortProtocol _portProtocol;
	[ObservableProperty]
	private int _portNumber;
	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(SpeedDesc))]
	private LORNetworkSpeed _portSpeed;
	[ObservableProperty]
	private string _comment = null!;
	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(NetworkDesc))]
	private int _sequenceNetwork;
	[ObservableProperty]
	private bool _requiresELOR;
	#endregion

	#region Constructor
	public DirectorPort()
	{
	}

	/// <summary>
	/// Parameterized Constructor.
	/// </summary>
	/// <param name="other">The other <see cref="DirectorPort"/> to copy.</param>
	public DirectorPort(DirectorPort other)
	{
		DirectorNumber	= other.DirectorNumber;
		PortNumber		= other.PortNumber;
		PortProtocol	= other.PortProtocol;
		PortSpeed		= other.PortSpeed;
		Comment			= other.Comment;
		SequenceNetwork	= other.SequenceNetwork;
		RequiresELOR	= other.RequiresELOR;
	}
	#endregion

	/// <summary>
	/// The display name, something like "Director 1" for <see cref="DirectorNumber"/> 1.
	/// </summary>
	public string DirectorName => $"Director {DirectorNumber}";

	/// <summary>
	/// LOR and ELOR both show the formatted port speed. Link and any other protocol get an empty
	/// string.
	/// </summary>
	public string SpeedDesc => PortProtocol switch
	{
		PortProtocol.DMX	=> "Dumb DMX",
		PortProtocol.LOR	=> NetworkPreferences.ToSpeedDesc(PortSpeed),
		PortProtocol.ELOR	=> NetworkPreferences.ToSpeedDesc(PortSpeed),
		_					=> string.Empty
	};

	public string NetworkDesc
	{
		get
		{
			// DMX shows the sequence network number inline. LOR and ELOR look up a name in the
			// shared NetworkPreferences instance. Protocols not listed fall to "N/A".
			return PortProtocol switch
			{
				PortProtocol.DMX	=> "Dumb DMX Security " + SequenceNetwork,
				PortProtocol.LOR	=> NetworkPreferences.Instance.GetLorNetName(SequenceNetwork),
				PortProtocol.ELOR	=> NetworkPreferences.Instance.GetLorNetName(SequenceNetwork),
				PortProtocol.Link	=> "Unsupported Link (Sequencer 2+ only)",
				_					=> "N/A",
			};
		}
	}
}
