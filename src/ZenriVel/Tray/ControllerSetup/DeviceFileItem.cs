/*
 * Holds one row of a comma-separated device file as twelve trimmed text fields, all kept as
 * strings with no numeric parsing. FromCsv splits a line, picks the fields by column position and
 * passes them in order to the constructor. After that the instance cannot change, and each field
 * is read through a matching property.
 */
namespace ZenriVel.Tray.ControllerSetup;

public class DeviceFileItem
{
  private readonly string _type;
  private readonly string _description;
  private readonly string _circuits;
  private readonly string _maxLoad;
  private readonly string _clock;
  private readonly string _xmit;
  private readonly string _ports;
  private readonly string _intensity;
  private readonly string _servo;
  private readonly string _ssr;
  private readonly string _input;
  private readonly string _ptype;

  public DeviceFileItem(string type, string description, string circuits, string maxLoad, string clock, string xmit, string ports, string intensity, string servo, string ssr, string input, string ptype)
  {
    _type = type;
    _description = description;
    _circuits = circuits;
    _maxLoad = maxLoad;
    _clock = clock;
    _xmit = xmit;
    _ports = ports;
    _intensity = intensity;
    _servo = servo;
    _ssr = ssr;
    _input = input;
    _ptype = ptype;
  }

  public string Type => _type;
  public string Description => _description;
  public string Circuits => _circuits;
  public string MaxLoad => _maxLoad;
  public string Clock => _clock;
  public string Xmit => _xmit;
  public string Ports => _ports;
  public string Intensity => _intensity;
  public string Servo => _servo;
  public string SSR => _ssr;
  public string Input => _input;
  public string Ptype => _ptype;

  /// <summary>
  /// Parse a CSV line from the device file.
  /// </summary>
  public static DeviceFileItem? FromCsv(string csvLine)
  {
    // The split happens at every comma and ignores quotes, so a value that contains a comma moves
    // every later column one place to the right.
    string[] parts = csvLine.Split(',');
    // A line with fewer than twelve fields returns null instead of throwing. Fields after the
    // twelfth are ignored, so a fourteen-field line keeps only columns 0 to 11.
    if (parts.Length < 12)
      return null;
    
    // Columns map by position, from 0 for type to 11 for ptype. Trimming removes the spaces around
    // each comma, so "a , b" gives "a" and "b".
    string type = parts[0].Trim();
    string description = parts[1].Trim();
    string circuits = parts[2].Trim();
    string maxLoad = parts[3].Trim();
    string clock = parts[4].Trim();
    string xmit = parts[5].Trim();
    string ports = parts[6].Trim();
    string intensity = parts[7].Trim();
    string servo = parts[8].Trim();
    string ssr = parts[9].Trim();
    string input = parts[10].Trim();
    string ptype = parts[11].Trim();
    
    return new DeviceFileItem(
      type, description, circuits, maxLoad, clock, xmit, 
      ports, intensity, servo, ssr, input, ptype);
  }
}
