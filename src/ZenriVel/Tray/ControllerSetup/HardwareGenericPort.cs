/*
 * Holds one generic controller channel's label and its chosen dimming curve, which is picked by
 * index from a fixed list of ten curve names that each instance builds for itself.
 */
namespace ZenriVel.Tray.ControllerSetup;

public class HardwareGenericPort
  {
  public HardwareGenericPort( string channelLabel, int curveIndex )
    {
    ChannelLabel = channelLabel;
    CurveIndex = curveIndex;
    CurveList = new List< string >
      {
      "LOR Standard", "On / Off Only", "Dim Curve 01", "Dim Curve 02", "Dim Curve 03", "Dim Curve 04", "Dim Curve 05", "Dim Curve 06", "Dim Curve 07", "Dim Curve 08"
      };

    // curveIndex must be 0 to 9, or the list indexer throws ArgumentOutOfRangeException; setting
    // CurveIndex later does not change Curve.
    Curve = CurveList[ curveIndex ];
    }

  public string ChannelLabel { get; }
  public string Curve { get; set; }
  public int CurveIndex { get; set; }
  public List< string > CurveList { get; }
  }
