/*
 * Wraps a DriveInfo for a drive list. Capacity text and FAT detection are computed once in the
 * constructor, while name, label and format are read from the DriveInfo each time. Only
 * FAT-formatted drives can be used in a director, so IsSelected stays false for every other drive.
 */
using ByteSizeLib;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;

namespace ZenriVel.Tray.SDCards;

public class DriveItem : INotifyPropertyChanged
{
	#region Member variables
	private readonly DriveInfo	_driveInfo;
	private readonly string		_capacityString;
	private readonly bool		_isFat;
	private readonly bool		_canBeUsedInDirector;
	private bool				_isSelected;
	#endregion

	#region Constructor
	public DriveItem(DriveInfo driveInfo)
	{
		_driveInfo				= driveInfo;
		// TotalSize is read here, so a drive that is not ready makes this constructor throw.
		_capacityString			= ByteSize.FromBytes(driveInfo.TotalSize).ToString()!;

		// Ordinal prefix match accepts FAT, FAT32 and similar names, and Linux names FAT cards vfat or
		// msdos; other formats such as NTFS or exFAT cannot be used in a director.
		_isFat					= driveInfo.DriveFormat.StartsWith("FAT", StringComparison.Ordinal) || driveInfo.DriveFormat is "vfat" or "msdos";
		_canBeUsedInDirector	= IsFATFormat;
	}
	#endregion

	#region Events
	public event PropertyChangedEventHandler? PropertyChanged;
	#endregion

	#region Properties
	public DriveInfo DriveInfo => _driveInfo;

	public string Name			=> _driveInfo.Name;

	public string Capacity		=> _capacityString;

	public string VolumeName	=> _driveInfo.VolumeLabel;

	public string Format		=> _driveInfo.DriveFormat;

	public bool IsFATFormat		=> _isFat;

	public bool CanUseInDirector => _canBeUsedInDirector;

	public bool IsSelected
	{
		get => _isSelected;
		set
		{
			// Assigning the current value raises no event. For a drive that cannot be used, every
			// assignment is ignored.
			if (_isSelected != value && CanUseInDirector)
			{
				_isSelected = value;
				OnPropertyChanged(nameof(IsSelected));
			}
		}
	}
	#endregion

	protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}
