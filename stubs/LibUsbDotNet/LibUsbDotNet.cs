// Stand-in for LibUsbDotNet, which no registry here serves: the members that the macOS printer
// path (Fit.ZenmeNix.Base.Printing.Ixvono IxvonoSdk/MacOS) calls. There is no USB device here: the context lists none and finds
// none, so that path reports no printer.
using LibUsbDotNet.Main;

namespace LibUsbDotNet.Main
{
    public enum WriteEndpointID : byte { Ep01 = 0x01 }

    public enum ReadEndpointID : byte { Ep02 = 0x82 }
}

namespace LibUsbDotNet.LibUsb
{
    public sealed class UsbContext : IDisposable
    {
        /// <summary>
        /// Every call returns a new, empty collection, so Find always gives null; LibUsbDotNet's
        /// UsbContext lists the USB devices that are attached.
        /// </summary>
        public UsbDeviceCollection List() => new();

        public IUsbDevice Find(Func<IUsbDevice, bool> predicate) => List().FirstOrDefault(predicate);

        /// <summary>
        /// Does nothing here, while LibUsbDotNet's UsbContext frees its native libusb context.
        /// </summary>
        public void Dispose() { }
    }

    public sealed class UsbDeviceCollection : List<UsbDevice>, IDisposable
    {
        public void Dispose() => Clear();
    }

    public interface IUsbDevice
    {
        IReadOnlyList<UsbConfigInfo> Configs { get; }
        void Open();
        void Close();
        bool ClaimInterface(int interfaceId);
        bool ReleaseInterface(int interfaceId);
        UsbEndpointWriter OpenEndpointWriter(WriteEndpointID endpointId);
        UsbEndpointReader OpenEndpointReader(ReadEndpointID endpointId);
    }

    public abstract class UsbDevice : IUsbDevice
    {
        public abstract byte PortNumber { get; }
        public abstract int VendorId { get; }
        public abstract int ProductId { get; }
        public abstract IReadOnlyList<UsbConfigInfo> Configs { get; }
        public abstract void Open();
        public abstract void Close();
        public abstract bool ClaimInterface(int interfaceId);
        public abstract bool ReleaseInterface(int interfaceId);
        public abstract UsbEndpointWriter OpenEndpointWriter(WriteEndpointID endpointId);
        public abstract UsbEndpointReader OpenEndpointReader(ReadEndpointID endpointId);
    }

    public record UsbConfigInfo(IReadOnlyList<UsbInterfaceInfo> Interfaces);

    public record UsbInterfaceInfo(int Number);

    public abstract class UsbEndpointWriter
    {
        public abstract void Write(byte[] buffer, int timeout, out int transferLength);
    }

    public abstract class UsbEndpointReader
    {
        public abstract void Read(byte[] buffer, int timeout, out int transferLength);
    }
}
