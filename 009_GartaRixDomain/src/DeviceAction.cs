/*
 * Remote device commands numbered from 1, so the value 0 names no action.
 */
namespace GartaRix.Domain
{
    public enum DeviceAction
    {
        UpdateConfig = 1,
        Ping = 2,
        Reboot = 3,
        Unregister = 4,
        UpdateFirmware = 5,
    }
}
