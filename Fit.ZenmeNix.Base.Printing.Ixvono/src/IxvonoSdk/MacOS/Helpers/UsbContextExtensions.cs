/*
 * Finds the first USB device on the context whose PortNumber equals the given byte, treating each
 * candidate as a UsbDevice.
 */
using LibUsbDotNet.LibUsb;

namespace Fit.ZenmeNix.Base.Printing.Ixvono.IxvonoSdk.MacOS.Helpers
{
    public static class UsbContextExtensions
    {
        public static IUsbDevice FindByPortNumber(this UsbContext context, byte portNumber)
        {
            return context.Find(x => (x as UsbDevice).PortNumber == portNumber);
        }
    }
}
