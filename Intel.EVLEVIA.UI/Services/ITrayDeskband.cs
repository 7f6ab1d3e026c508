using System;
using System.Runtime.InteropServices;

namespace Intel.EVLEVIA.UI.Services
{
    /// <summary>
    /// The shell's taskbar deskband interface (ITrayDeskBand, shobjidl.h), created from
    /// CLSID_TrayDeskBand: whether the hybrid companion's deskband is shown on the taskbar.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("6D67E846-5B9C-4db8-9CBC-DDE12F4254F1")]
    internal interface ITrayDeskband
    {
        [PreserveSig]
        int ShowDeskBand(ref Guid clsid);

        [PreserveSig]
        int HideDeskBand(ref Guid clsid);

        /// <summary>
        /// S_OK when the deskband is shown, S_FALSE when it is not.
        /// </summary>
        [PreserveSig]
        int IsDeskBandShown(ref Guid clsid);

        [PreserveSig]
        int DeskBandRegistrationChanged();
    }

    /// <summary>
    /// The success HRESULTs the deskband answers with.
    /// </summary>
    internal enum HRESULT
    {
        S_OK = 0,
        S_FALSE = 1
    }
}
