using ZenriVel.DotNetShared.Networks;
using ZenriVel.DotNetShared.Shows;
using ZenriVel.PlayerLib;
using ZenriVel.Preview;
using ZenriVel.SequencerLib;
using ZenriVel.Tray.Properties;
using Microsoft.Win32;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace ZenriVel.Tray.Sequences
{
}
