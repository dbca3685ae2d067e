/*
 * Describes a pixel controller port in one of two shapes: a plain port with one label,
 * colour-order choice and reverse flag, or a port with props that has two labelled sub-ports and a
 * selectable prop. HasProps records which constructor built the object. The fields of the other
 * shape get empty labels, empty lists, zero and false, so none of them are left null.
 */
using System.Collections.Immutable;

namespace ZenriVel.Tray.ControllerSetup;

public class HardwarePixiePort
  {
  public HardwarePixiePort(
    string portLabel1,
    List< string > colorOrderList1,
    int colorOrderCurrent1,
    bool reverseCheck1,
    ImmutableArray< string > propList,
    int propCurrent,
    string portLabel2,
    List< string > colorOrderList2,
    int colorOrderCurrent2,
    bool reverseCheck2 )
    {
    PortLabel1 = portLabel1;
    ColorOrderList1 = colorOrderList1;
    ColorOrderCurrent1 = colorOrderCurrent1;
    ReverseCheck1 = reverseCheck1;

    PortLabel2 = portLabel2;
    ColorOrderList2 = colorOrderList2;
    ColorOrderCurrent2 = colorOrderCurrent2;
    ReverseCheck2 = reverseCheck2;

    HasProps = true;
    PropList = propList;

    // A propCurrent of 255 becomes 0, so the prop selection starts at the first entry; any other
    // value is kept as given.
    if( propCurrent == 255 )
      {
      PropCurrent = 0;
      }
    else
      {
      PropCurrent = propCurrent;
      }

    PortLabel = String.Empty;
    ColorOrderList = [];
    ColorOrderCurrent = 0;
    ReverseCheck = false;
    }

  /// <summary>
  /// Builds the shape without props: PropList is empty, PropCurrent is 0, and both sub-port groups
  /// are blank.
  /// </summary>
  public HardwarePixiePort( string portLabel, List< string > colorOrderList, int colorOrderCurrent, bool reverseCheck )
    {
    PortLabel = portLabel;
    ColorOrderList = colorOrderList;
    ColorOrderCurrent = colorOrderCurrent;
    ReverseCheck = reverseCheck;
    HasProps = false;

    PropList = [];
    PropCurrent = 0;

    PortLabel1 = String.Empty;
    ColorOrderList1 = [];
    ColorOrderCurrent1 = 0;
    ReverseCheck1 = false;

    PortLabel2 = String.Empty;
    ColorOrderList2 = [];
    ColorOrderCurrent2 = 0;
    ReverseCheck2 = false;
    }

  public string PortLabel { get; }
  public List< string > ColorOrderList { get; }
  public int ColorOrderCurrent { get; set; }
  public bool ReverseCheck { get; set; }

  /// <summary>
  /// True only when the constructor that takes two sub-ports and a prop list was used.
  /// </summary>
  public bool HasProps { get; }
  public ImmutableArray< string > PropList { get; }
  public int PropCurrent { get; set; }

  public string PortLabel1 { get; }
  public List< string > ColorOrderList1 { get; }
  public int ColorOrderCurrent1 { get; set; }
  public bool ReverseCheck1 { get; set; }

  public string PortLabel2 { get; }
  public List< string > ColorOrderList2 { get; }
  public int ColorOrderCurrent2 { get; set; }
  public bool ReverseCheck2 { get; set; }
  }
