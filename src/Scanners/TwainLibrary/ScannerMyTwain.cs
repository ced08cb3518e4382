using System;
using System.Windows.Forms;
using System.Drawing;

namespace Resources.Scanners.TwainLibrary {
    #region Public Enumerators

    /// <summary>
    /// <b>TwainCommand</b> is an enumerator use to send
    /// commands from your application to the Source association 
    /// with the Acquire method.
    /// </summary>
    public enum TwainCommand {
        /// <summary>
        /// These values are the codes returned to the application by the message filter during
        /// acquisition.
        /// </summary>
        Not = -1,
        Null = 0,
        TransferReady = 1,
        CloseRequest = 2,
        CloseOk = 3,
        DeviceEvent = 4
    };
    #endregion

    #region Twain constants
    /// <summary>Identifies the format of captured data</summary>
    internal enum TwCap : short
    {
        /// <summary>
        /// These numbers are TWAIN capability identifiers passed directly to the data source, so
        /// they must not be changed.
        /// </summary>
        XferCount = 0x0001,
        ICompression = 0x0100,
        IPixelType = 0x0101,
        IUnits = 0x0102,     // Units of measurement for ICAP_FRAMES 
        IXferMech = 0x0103,
    }

    /// <summary>
    /// These are TWAIN container type codes describing how a capability value is packed.
    /// </summary>
    internal enum TwOn : short
    {
        Array = 0x3,
        Enum = 0x4,
        One = 0x5,
        Range = 0x6,
        DontCare = -1,
    }

    /// <summary>
    /// Data groups are bit flags and can be combined.
    /// </summary>
    [Flags]
    internal enum TwDG : short
    {
        Control = 0x0001,
        Image = 0x0002,
        Audio = 0x0004,
    }
    /// <summary>
    /// Pack = 2 makes this struct match the TWAIN layout of the native TW_EVENT, where the message
    /// field follows the pointer.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 2)]
    internal struct TwEvent
    {
        public IntPtr EventPtr;
        public Int16 Message;
    }
    #endregion
}
