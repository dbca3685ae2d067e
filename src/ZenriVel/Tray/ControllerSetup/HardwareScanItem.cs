/*
 * Represents one device found by a hardware scan: eight descriptive strings fixed at construction,
 * plus a selection flag. Setting IsSelected raises Selected only when the flag changes to true,
 * and clearing it raises nothing. ConfigInfo exposes the same eight values as an ordered list.
 */
using System;
using System.Collections.Generic;

namespace ZenriVel.Tray.ControllerSetup;

public class HardwareScanItem
{
  private bool _isSelected;
  private readonly string _deviceName;
  private readonly string _firmwareVersion;
  private readonly string _unitId;
  private readonly string _unitIdString;
  private readonly string _comPort;
  private readonly string _networkType;
  private readonly string _networkSpeed;
  private readonly string _networkIndex;
  /// <summary>
  /// Filled once, in constructor-parameter order. ConfigInfo returns this same list instance, so
  /// changes a caller makes to it show up for every caller but do not touch the separate fields.
  /// </summary>
  private readonly List<string> _configInfo;

  public event EventHandler? Selected;

  public HardwareScanItem(string deviceName, string firmwareVersion, string unitId, string unitIdString, 
    string comPort, string networkType, string networkSpeed, string networkIndex)
  {
    _deviceName = deviceName;
    _firmwareVersion = firmwareVersion;
    _unitId = unitId;
    _unitIdString = unitIdString;
    _comPort = comPort;
    _networkType = networkType;
    _networkSpeed = networkSpeed;
    _networkIndex = networkIndex;
    
    _configInfo = new List<string> 
    { 
      deviceName, firmwareVersion, unitId, unitIdString, comPort, 
      networkType, networkSpeed, networkIndex 
    };
  }

  public bool IsSelected
  {
    get => _isSelected;
    set
    {
      // Assigning the current value does nothing, so setting true twice raises Selected only once.
      if (_isSelected != value)
      {
        _isSelected = value;
        // Only a change from false to true raises the event; going from true to false updates the
        // flag without notifying anyone.
        if (_isSelected)
          Selected?.Invoke(this, EventArgs.Empty);
      }
    }
  }
  
  public string DeviceName => _deviceName;
  public string FirmwareVersion => _firmwareVersion;
  public string UnitId => _unitId;
  public string UnitIdString => _unitIdString;
  public string ComPort => _comPort;
  public string NetworkType => _networkType;
  public string NetworkSpeed => _networkSpeed;
  public string NetworkIndex => _networkIndex;
  
  /// <summary>
  /// Get all hardware information as a list of strings
  /// </summary>
  public List<string> ConfigInfo => _configInfo;
}
