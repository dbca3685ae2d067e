// Stand-in for the FTDI USB device driver (ZenriVel.FTDI, a device): it finds no devices.
namespace ZenriVel.FTDI;

public sealed class FTDI
{
    public enum FT_STATUS
    {
        FT_OK,
        FT_DEVICE_NOT_FOUND
    }

    public sealed class FT_DEVICE_INFO_NODE
    {
        public string SerialNumber { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
    }

    public FT_STATUS GetNumberOfDevices(ref uint deviceCount)
    {
        deviceCount = 0;
        return FT_STATUS.FT_OK;
    }

    public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] deviceList) => FT_STATUS.FT_OK;
}
