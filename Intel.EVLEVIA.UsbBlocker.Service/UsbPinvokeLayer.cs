/*
 * Wraps Windows SetupAPI and configuration manager calls to list USB or HID devices, look one up
 * by instance ID, and disable, re-enable or reinstall it. InitializeDeviceList returns a device
 * information set handle. FindDevice, BlockDevice, EnableDevice and the
 * EnableDeviceWithKnownService overloads take that handle as input, and the caller frees it with
 * DestroyList. GetUsbDeviceList and ScanUsbDeviceList open and destroy their own set. Every
 * enumeration reads the same registry properties for each device, and swaps in the second hardware
 * ID when the instance ID ends with the device's address. The game flag switches the enumerator to
 * HID and keeps only devices whose description contains "game".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Text;
using Intel.EVLEVIA.ServiceManager.Common.constants;
using Intel.EVLEVIA.UsbBlocker.Service.pinvoke;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Diagnostics;
using System.Security.Principal;
using System.Threading;
using System.Management;

using DeviceInterfaceDetailData = Intel.EVLEVIA.UsbBlocker.Service.pinvoke.NativeMethods.SP_DEVICE_INTERFACE_DETAIL_DATA;
using DeviceInterfaceData = Intel.EVLEVIA.UsbBlocker.Service.pinvoke.NativeMethods.SP_DEVICE_INTERFACE_DATA;
using DeviceInfoData = Intel.EVLEVIA.UsbBlocker.Service.pinvoke.NativeMethods.SP_DEVINFO_DATA;
using System.Text.RegularExpressions;

namespace Intel.EVLEVIA.UsbBlocker.Service
{
    /// <summary>
    /// class to manage device information for USB
    /// </summary>
    [Export(typeof(IUsbPinvokeLayer))]
    public class UsbPinvokeLayer : IUsbPinvokeLayer
    {
        /// <summary>
        /// Directory of the executing assembly, used to find DeviceDriverInstaller.exe beside it.
        /// </summary>
        internal static readonly string AssemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// destroy the device info list
        /// </summary>
        public void DestroyList(IntPtr usbDev)
        {
            // Releases a set from InitializeDeviceList. After this call, any DevInfoData obtained
            // against the handle must not be passed back into the methods below.
            NativeMethods.SetupDiDestroyDeviceInfoList(usbDev);
        }

        /// <summary>
        /// disable device
        /// </summary>
        /// <param name="devInfoDataObject"></param>
        /// <param name="usbDev"></param>
        public bool BlockDevice(IntPtr usbDev, object devInfoDataObject)
        {
            // Disabling takes two SetupAPI steps. First a DIF_PROPERTYCHANGE parameter block with
            // DICS_DISABLE is attached to the device, then SetupDiChangeState applies it. The
            // method returns false if either step fails or if anything throws.
            try
            {
                // The object must be a boxed SP_DEVINFO_DATA, such as
                // USBInstanceInfoData.DevInfoData from FindDevice. Any other type throws
                // InvalidCastException, which is caught below and reported as false.
                var devInfoData = (DeviceInfoData)devInfoDataObject;

                bool output;
                var propChangeParams = new NativeMethods.SP_PROPCHANGE_PARAMS();
                // cbSize holds the size of the header alone, not of the whole
                // SP_PROPCHANGE_PARAMS. The full struct size goes separately as the last argument
                // of SetupDiSetClassInstallParams.
                propChangeParams.ClassInstallHeader.cbSize = Marshal.SizeOf(propChangeParams.ClassInstallHeader);
                propChangeParams.ClassInstallHeader.InstallFunction = NativeMethods.DIF_PROPERTYCHANGE;
                // Global scope applies the change across hardware profiles, which is why HwProfile
                // stays 0.
                propChangeParams.Scope = 1; // DICS_FLAG_GLOBAL
                propChangeParams.HwProfile = 0;
                propChangeParams.StateChange = NativeMethods.DICS_DISABLE;
                // The native call takes a pointer, so the struct is copied into unmanaged memory.
                // That memory is released only after both SetupAPI calls have run.
                var propChangeParamsPtr = Marshal.AllocHGlobal(Marshal.SizeOf(propChangeParams));
                Marshal.StructureToPtr(propChangeParams, propChangeParamsPtr, true);

                output = NativeMethods.SetupDiSetClassInstallParams(usbDev, ref devInfoData, propChangeParamsPtr, Marshal.SizeOf(typeof(NativeMethods.SP_PROPCHANGE_PARAMS)));
                Marshal.GetLastWin32Error();
                // SetupDiChangeState runs only when the parameters were attached, so output
                // reports the first step that failed.
                if (output)
                {
                    output = NativeMethods.SetupDiChangeState(usbDev, ref devInfoData);
                    Marshal.GetLastWin32Error();
                }
                Marshal.FreeHGlobal(propChangeParamsPtr);

                return output;
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// enable device
        /// </summary>
        /// <param name="devInfoDataObject"></param>
        /// <param name="usbDev"></param>
        public bool EnableDevice(IntPtr usbDev, object devInfoDataObject)
        {
            try
            {
                // Builds the same parameter block as BlockDevice, but with DICS_ENABLE.
                var devInfoData = (DeviceInfoData)devInfoDataObject;
                var propChangeParams = new NativeMethods.SP_PROPCHANGE_PARAMS();
                propChangeParams.ClassInstallHeader.cbSize = Marshal.SizeOf(propChangeParams.ClassInstallHeader);
                propChangeParams.ClassInstallHeader.InstallFunction = NativeMethods.DIF_PROPERTYCHANGE;
                propChangeParams.Scope = 1; // DICS_FLAG_GLOBAL
                propChangeParams.HwProfile = 0;
                propChangeParams.StateChange = NativeMethods.DICS_ENABLE;
                var propChangeParamsPtr = Marshal.AllocHGlobal(Marshal.SizeOf(propChangeParams));
                Marshal.StructureToPtr(propChangeParams, propChangeParamsPtr, true);
                // Only this call's result becomes the return value. The results of
                // SetupDiChangeState and of the reenumeration below are not checked.
                var output = NativeMethods.SetupDiSetClassInstallParams(usbDev, ref devInfoData, propChangeParamsPtr, Marshal.SizeOf(typeof(NativeMethods.SP_PROPCHANGE_PARAMS)));
                // The buffer is freed before SetupDiChangeState, because the pointer is only
                // handed to SetupDiSetClassInstallParams.
                Marshal.FreeHGlobal(propChangeParamsPtr);
                NativeMethods.SetupDiChangeState(usbDev, ref devInfoData);
                // Asks Plug and Play to re-examine the device node so that the enabled device is
                // picked up again.
                NativeMethods.CM_Reenumerate_DevNode((int)devInfoData.DevInst, 3); //forces reenumeration of device
                // Blocks the calling thread for one second, so every successful enable takes at
                // least that long to return.
                Thread.Sleep(1000);
                return output;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// enable device
        /// </summary>
        /// <param name="devInfoDataObject"></param>
        /// <param name="usbDev"></param>
        public bool EnableDeviceWithKnownService(IntPtr usbDev, object devInfoDataObject)
        {
            try
            {
                // Cycles the device by disabling and then enabling it. The disable result is
                // ignored, and only EnableDevice decides the return value.
                BlockDevice(usbDev, devInfoDataObject);
                return EnableDevice(usbDev, devInfoDataObject);

            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// enable device
        /// </summary>
        /// <param name="devInfoDataObject"></param>
        /// <param name="usbDev"></param>
        public bool EnableDeviceWithKnownService(IntPtr usbDev, object devInfoDataObject, string deviceId, string infPath)
        {
            try
            {
                // Cycles the device first, with both results ignored. Then it reads the hardware
                // ID and hands it, with the INF path, to an elevated installer process.
                BlockDevice(usbDev, devInfoDataObject);
                EnableDevice(usbDev, devInfoDataObject);

                uint usPropertyRegDataType;
                uint reqSize;
                // 260 bytes hold 130 UTF-16 characters. If the hardware ID list is longer, the
                // property call fails and the method returns false.
                byte[] driver = new byte[260];
                var devInfoData = (DeviceInfoData)devInfoDataObject;

                // Property 1 is SPDRP_HARDWAREID, a NUL-separated multi-string.
                bool ok = NativeMethods.SetupDiGetDeviceRegistryProperty(usbDev, ref devInfoData,
                 1, out usPropertyRegDataType, driver, 260, out reqSize);

                if (!ok)
                {
                    return false;
                }

                UnicodeEncoding unicode = new UnicodeEncoding();
                var driverName = unicode.GetString(driver);
                // Keeps only the first hardware ID. For example,
                // "USB\VID_1234&PID_5678&REV_0100\0USB\VID_1234&PID_5678\0" yields
                // "USB\VID_1234&PID_5678&REV_0100".
                driverName = Regex.Split(driverName, "\0")[0];

                Process p = new Process();
                // The "runas" verb only takes effect when the shell executes the file, so
                // UseShellExecute must be true. If elevation is refused, Start throws, and the
                // catch below turns that into false.
                p.StartInfo.UseShellExecute = true;
                p.StartInfo.FileName = Path.Combine(AssemblyFolder, "DeviceDriverInstaller.exe");
                // Both arguments are quoted so that paths with spaces stay whole. Environment
                // variables in infPath are expanded here, because the installer receives the text
                // literally.
                p.StartInfo.Arguments = "\"" + driverName + "\" \"" + Environment.ExpandEnvironmentVariables(infPath) + "\"";
                p.StartInfo.Verb = "runas";
                p.Start();
                // Waits with no timeout, so a hung installer blocks this call indefinitely.
                p.WaitForExit();
                var exitCode = p.ExitCode;
                p.Dispose();

                // The device is reenumerated whatever the installer's exit code, and only then is
                // the code checked. Exit code 0 is the only success.
                NativeMethods.CM_Reenumerate_DevNode((int)devInfoData.DevInst, 3); //forces reenumeration of device
                if (exitCode != 0)
                {
                    return false;
                }
                return true;

            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// RemoveDriver
        /// </summary>
        /// <param name="devInfoDataObject"></param>
        /// <param name="usbDev"></param>
        private bool RemoveDriver(IntPtr usbDev, object devInfoDataObject)
        {
            // Unlike the public methods, this has no try/catch, so a bad cast or native failure
            // reaches the caller as an exception.
            var devInfoData = (DeviceInfoData)devInfoDataObject;
            var output = NativeMethods.SetupDiRemoveDevice(usbDev, ref devInfoData);
            Marshal.GetLastWin32Error();
            return output;
        }
     
        /// <summary>
        /// Find Device ID by Name
        /// </summary>
        /// <returns></returns>
        public USBInstanceInfoData FindDevice(string deviceId, bool game, IntPtr usbDev)
        {
            // Walks the set by index until SetupDiEnumDeviceInfo returns false past the last
            // element. It returns the first device whose instance ID matches deviceId, or null
            // when nothing matches or the outer code throws.
            try
            {
                var devInfoData = new DeviceInfoData();
                // SetupAPI requires cbSize before the first enumeration call. The struct is reused
                // because each call overwrites its remaining fields.
                devInfoData.cbSize = (uint)Marshal.SizeOf(devInfoData);
                var uMemberIndex = 0u;
                var unicode = new UnicodeEncoding();

                while (NativeMethods.SetupDiEnumDeviceInfo(usbDev, uMemberIndex, ref devInfoData))
                {
                    try
                    {
                        int UnusedRequiredSize;

                        var deviceInstanceIdBuffer = new StringBuilder(256);
                        // The buffer holds 256 characters. If an instance ID is longer, the call
                        // fails and that device is skipped.
                        var rSuccess = NativeMethods.SetupDiGetDeviceInstanceId(usbDev, ref devInfoData, deviceInstanceIdBuffer, 256, out UnusedRequiredSize);

                        if (!rSuccess)
                        {
                            uMemberIndex++;
                            continue;
                        }
                        // The match ignores case using the current culture, so "usb\vid_1234"
                        // matches "USB\VID_1234".
                        if (!deviceInstanceIdBuffer.ToString().Equals(deviceId, StringComparison.CurrentCultureIgnoreCase))
                        {
                            uMemberIndex++;
                            continue;
                        }

                        //found device

                        uint usPropertyRegDataType;
                        uint reqSize;
                        byte[] driver = new byte[260];
                        // Property 0 is the device description. The result is not checked, so a
                        // failed read leaves a zeroed buffer, which decodes to an empty name and
                        // becomes "Unknown Device".
                        NativeMethods.SetupDiGetDeviceRegistryProperty(usbDev, ref devInfoData,
                            0,
                            out usPropertyRegDataType,
                            driver,
                            260,
                            out reqSize);

                        var deviceName = unicode.GetString(driver);
                        deviceName = Regex.Split(deviceName, "\0")[0];

                        if (deviceName.Length == 0)
                        {
                            deviceName = "Unknown Device";
                        }

                        driver = new byte[260];
                        // Property 2 holds the compatible IDs. GetClassId parses the class code
                        // from them, and 0 is used when the read fails.
                        rSuccess = NativeMethods.SetupDiGetDeviceRegistryProperty(usbDev, ref devInfoData,
                            2,
                            out usPropertyRegDataType,
                            driver,
                            260,
                            out reqSize);
                        var classIdNumber = 0u;

                        if (rSuccess)
                        {
                            classIdNumber = GetClassId(driver);
                        }

                        driver = new byte[260];
                        // Property 7 is the setup class name, stored as driverType.
                        NativeMethods.SetupDiGetDeviceRegistryProperty(usbDev, ref devInfoData,
                            7,
                            out usPropertyRegDataType,
                            driver,
                            260,
                            out reqSize);
                        var driverType = unicode.GetString(driver);

                        driver = new byte[260];
                        // Property 4 is the service name, stored as driverName.
                        NativeMethods.SetupDiGetDeviceRegistryProperty(usbDev, ref devInfoData,
                          4,
                          out usPropertyRegDataType,
                          driver,
                          260,
                          out reqSize);
                        var driverName = unicode.GetString(driver);

                        StringBuilder finalDeviceId;
                        try
                        {
                            // If the instance ID ends with "&" plus the device address, the second
                            // hardware ID replaces it. For example,
                            // "USB\VID_1234&PID_5678\5&2A3B&0&3" with address 3 is swapped, while
                            // the same ID with address 12 is kept. Any failure here leaves the
                            // instance ID unchanged.
                            if (IsDeviceIdUnique(usbDev, devInfoData, deviceInstanceIdBuffer.ToString()))
                            {
                                finalDeviceId = GetHardwareId(usbDev, ref devInfoData);
                                if (finalDeviceId != null)
                                {
                                    deviceInstanceIdBuffer = finalDeviceId;
                                }
                            }
                        }
                        catch (Exception) { }

                        UsbInfoObject usbDevice;
                        // In game mode, a matching device whose description lacks "game" makes the
                        // lookup return null at once without scanning further.
                        if (game)
                        {
                            if (deviceName.ToLowerInvariant().Contains("game"))
                            {
                                // Game devices are always tagged ApplicationSpecific with the flag
                                // set to true, whatever their compatible-ID class.
                                usbDevice = new UsbInfoObject(deviceInstanceIdBuffer.ToString(), deviceName,
                                    UsbEnums.USB_DCLASS_ID.ApplicationSpecific, driverType, driverName, true);
                            }
                            else
                            {
                                return null;
                            }
                        }
                        else
                        {
                            // The raw class number is cast into the enum. A number with no named
                            // member passes through as that number.
                            usbDevice = new UsbInfoObject(deviceInstanceIdBuffer.ToString(), deviceName,
                                       (UsbEnums.USB_DCLASS_ID)classIdNumber, driverType, driverName, false);
                        }

                        uint ulStatus;
                        uint ulProblemNumber;
                        // The call's return code is ignored. Only the problem number reaches the
                        // result, as Status.
                        NativeMethods.CM_Get_DevNode_Status(
                            out ulStatus,
                            out ulProblemNumber,
                            devInfoData.DevInst,
                            0);

                        // Devs is the same handle the caller passed in, and it stays owned by the
                        // caller.
                        return new USBInstanceInfoData
                        {
                            DevInfoData = devInfoData,
                            Devs = usbDev,
                            usbInfoObject = usbDevice,
                            Status = ulProblemNumber
                        };
                    }
                    catch (Exception)
                    {
                        // An exception while reading one element skips that element and continues
                        // with the next index.
                        uMemberIndex++;
                    }
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Property key that GetStringPropertyForDevice uses to read the device address for
        /// IsDeviceIdUnique.
        /// </summary>
        private static readonly NativeMethods.DEVPROPKEY DevpkeyDeviceAddress = new NativeMethods.DEVPROPKEY { fmtid = new Guid(0xa45c254e, 0xdf1c, 0x4efd, 0x80, 0x20, 0x67, 0xd1, 0x46, 0xa8, 0x50, 0xe0), pid = 30 };

        /// <summary>
        /// Checks if deviceId is unique
        /// </summary>
        /// <returns></returns>
        private static bool IsDeviceIdUnique(IntPtr usbDev, DeviceInfoData devInfoData, string deviceId)
        {
            // Returns true only when an address was read and the instance ID ends with "&"
            // followed by its decimal value. Exceptions from the read propagate to the caller's
            // catch.
            var location = GetStringPropertyForDevice(usbDev, devInfoData, DevpkeyDeviceAddress);

            return location != -1 && deviceId.EndsWith("&" + location);
        }


        /// <summary>
        /// Gets integer property
        /// </summary>
        /// <returns></returns>
        private static int GetStringPropertyForDevice(IntPtr info, DeviceInfoData devdata, NativeMethods.DEVPROPKEY key)
        {
            // Reads the property into a 512-byte unmanaged buffer. It returns the first four bytes
            // as a little-endian Int32, or -1 when the call reports zero bytes.
            uint type;
            uint requiredSize;
            var buffer = IntPtr.Zero;
            try
            {
                var size = (uint)(512);
                buffer = Marshal.AllocHGlobal((int)size);
                NativeMethods.SetupDiGetDevicePropertyW(info, ref devdata, ref key, out type, buffer, size, out requiredSize, 0);
                // requiredSize is trusted as the byte count written, whatever the native call
                // returned. A property shorter than four bytes makes BitConverter throw.
                var bufferByteArray = new Byte[requiredSize];
                if (requiredSize > 0)
                {
                    Marshal.Copy(buffer, bufferByteArray, 0, (int)requiredSize);
                    Marshal.GetLastWin32Error();
                    return BitConverter.ToInt32(bufferByteArray, 0);
                }
                return -1;

            }
            finally
            {
                // finally frees the buffer even when the copy or the conversion throws.
                if (buffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
        }

        /// <summary>
        /// get USB devices list handle
        /// </summary>
        /// <returns></returns>
        public IntPtr InitializeDeviceList(bool game)
        {
            // Game mode lists devices under the HID enumerator, and otherwise under USB.
            var dev = "USB";
            if (game)
            {
                dev = "HID";
            }

            // DIGCF_ALLCLASSES with an enumerator name limits the set to that enumerator across
            // every setup class. Without DIGCF_PRESENT, devices that are not present are included
            // too. The caller must free the handle with DestroyList.
            var usbDev = NativeMethods.SetupDiGetClassDevs(IntPtr.Zero, dev, IntPtr.Zero, NativeMethods.DIGCF_ALLCLASSES);

            // INVALID_HANDLE_VALUE is -1. Comparing through ToInt64 works for both 32-bit and
            // 64-bit handles.
            if ((usbDev.ToInt64()) == -1)
            {
                throw new Exception("UsbPinvokeLayer.InitializeDeviceList error");
            }
            return usbDev;
        }

        /// <summary>
        /// get USB list
        /// </summary>
        /// <returns></returns>
        public List<UsbInfoObject> GetUsbDeviceList(bool game)
        {

            // Collects devices into returnValue as it goes. On any outer exception it returns
            // whatever was gathered so far.
            var returnValue = new List<UsbInfoObject>();
            try
            {
                var dev = "USB";
                if (game)
                {
                    dev = "HID";
                }

                var usbDev = NativeMethods.SetupDiGetClassDevs(IntPtr.Zero, dev, IntPtr.Zero, NativeMethods.DIGCF_ALLCLASSES);

                if ((usbDev.ToInt64()) == -1)
                {
                    throw new Exception("UsbPinvokeLayer.GetUsbDeviceList error");
                }

                var devInfoData = new DeviceInfoData();
                devInfoData.cbSize = (uint)Marshal.SizeOf(devInfoData);
                var uMemberIndex = 0u;

                var unicode = new UnicodeEncoding();
                while (NativeMethods.SetupDiEnumDeviceInfo(usbDev, uMemberIndex, ref devInfoData))
                {
                    uint ulStatus;
                    uint ulProblemNumber;

                    int CMret = NativeMethods.CM_Get_DevNode_Status(out ulStatus, out ulProblemNumber, devInfoData.DevInst, 0);
                    // The status call returns 0xd for elements that ScanUsbDeviceList treats as
                    // not present, and those are skipped here.
                    if (CMret == 0xd) // we only want real devices connected
                    {
                        // next device
                        uMemberIndex++;
                        continue;
                    }
                    try
                    {
                        int UnusedRequiredSize;

                        var deviceInstanceIdBuffer = new StringBuilder(256);
                        var rSuccess = NativeMethods.SetupDiGetDeviceInstanceId(usbDev, ref devInfoData, deviceInstanceIdBuffer, 256, out UnusedRequiredSize);

                        if (!rSuccess)
                        {
                            uMemberIndex++;
                            continue;
                        }

                        // ignoring System Root
                        if (deviceInstanceIdBuffer.ToString().ToUpperInvariant().Contains("ROOT"))
                        {
                            uMemberIndex++;
                            continue;
                        }

                        uint usPropertyRegDataType;
                        uint reqSize;
                        byte[] driver = new byte[260];
                        NativeMethods.SetupDiGetDeviceRegistryProperty(usbDev, ref devInfoData,
                            0,
                            out usPropertyRegDataType,
                            driver,
                            260,
                            out reqSize);

                        var deviceName = unicode.GetString(driver);
                        deviceName = Regex.Split(deviceName, "\0")[0];

                        driver = new byte[260];
                        rSuccess = NativeMethods.SetupDiGetDeviceRegistryProperty(usbDev, ref devInfoData,
                            2,
                            out usPropertyRegDataType,
                            driver,
                            260,
                            out reqSize);
                        var classIdNumber = 0u;

                        if (rSuccess)
                        {
                            classIdNumber = GetClassId(driver);
                        }

                        driver = new byte[260];
                        NativeMethods.SetupDiGetDeviceRegistryProperty(usbDev, ref devInfoData,
                            7,
                            out usPropertyRegDataType,
                            driver,
                            260,
                            out reqSize);
                        var driverType = unicode.GetString(driver);

                        driver = new byte[260];
                        NativeMethods.SetupDiGetDeviceRegistryProperty(usbDev, ref devInfoData,
                          4,
                          out usPropertyRegDataType,
                          driver,
                          260,
                          out reqSize);
                        var driverName = unicode.GetString(driver);

                        StringBuilder finalDeviceId = null;
                        try
                        {
                            if (IsDeviceIdUnique(usbDev, devInfoData, deviceInstanceIdBuffer.ToString()))
                            {
                                finalDeviceId = GetHardwareId(usbDev, ref devInfoData);
                                if (finalDeviceId != null)
                                {
                                    deviceInstanceIdBuffer = finalDeviceId;
                                }
                            }
                        }
                        catch (Exception) { }


                        // Unlike FindDevice, a non-game device in game mode is just left out, and
                        // the scan goes on.
                        if (game)
                        {
                            if (deviceName.ToLowerInvariant().Contains("game"))
                            {
                                var usbDevice = new UsbInfoObject(deviceInstanceIdBuffer.ToString(), deviceName,
                                    UsbEnums.USB_DCLASS_ID.ApplicationSpecific, driverType, driverName, true);
                                returnValue.Add(usbDevice);
                            }

                        }
                        else
                        {
                            var usbDevice = new UsbInfoObject(deviceInstanceIdBuffer.ToString(), deviceName,
                                       (UsbEnums.USB_DCLASS_ID)classIdNumber, driverType, driverName, false);
                            returnValue.Add(usbDevice);

                        }
                    }
                    catch (Exception) { }

                    // The index advances and a fresh struct with cbSize is made for the next
                    // element. Every skip path above increments the index itself before continue,
                    // so no element is read twice.
                    uMemberIndex++;
                    devInfoData = new DeviceInfoData();
                    devInfoData.cbSize = (uint)Marshal.SizeOf(devInfoData);
                }

                // On normal completion the set is destroyed here, so handles are never returned
                // from this method.
                NativeMethods.SetupDiDestroyDeviceInfoList(usbDev);
                return returnValue;
            }
            catch (Exception)
            {
                return returnValue;
            }
        }

        /// <summary>
        /// Gets hardware Id of device, instead of device ID, since we look for location address of device
        /// </summary>
        /// <returns>StringBuilder</returns>
        /// <param name="usbDev">Device info</param>
        /// <param name="devInfoData">devInfoData passed to find in registry</param>
        private static StringBuilder GetHardwareId(IntPtr usbDev, ref DeviceInfoData devInfoData)
        {
            // Reads the hardware ID multi-string and returns its second entry, or null if the read
            // fails. For example, "USB\VID_1234&PID_5678&REV_0100\0USB\VID_1234&PID_5678\0" yields
            // "USB\VID_1234&PID_5678".
            uint usPropertyRegDataType;
            uint reqSize;
            var driver = new byte[260];
            var ok = NativeMethods.SetupDiGetDeviceRegistryProperty(usbDev, ref devInfoData, 1, out usPropertyRegDataType, driver, 260, out reqSize);
            if (ok)
            {
                var unicode = new UnicodeEncoding();
                var driverName = unicode.GetString(driver);
                driverName = Regex.Split(driverName, "\0")[1];

                return new StringBuilder(driverName);
            }
            return null;
        }
        /// <summary>
        /// enum USB devices
        /// </summary>
        /// <returns></returns>
        public bool EnumUsbDevices()
        {
            try
            {
                var rootDevice = 0;
                // Finds the root device node by passing a null device ID.
                var ret = NativeMethods.CM_Locate_DevNodeA(ref rootDevice, null, 0);
                if (ret == 0)
                {
                    // Asks for the whole device tree under the root to be reenumerated, retrying
                    // installation of devices. The method returns true only when both calls return
                    // 0.
                    ret = NativeMethods.CM_Reenumerate_DevNode(rootDevice, NativeMethods.CM_REENUMERATE.CM_REENUMERATE_RETRY_INSTALLATION);
                }

                return ret == 0;

            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs lazily as an iterator, so the set is opened, and an open failure thrown, only on
        /// the first MoveNext. It yields every non-root device, present or not, with Connected,
        /// Status and the shared handle in Devs. The handle is destroyed only after the last
        /// device, so Devs is valid only during iteration.
        /// </summary>
        public IEnumerable<USBInstanceInfoData> ScanUsbDeviceList(bool game, bool connected)
        {
            var dev = "USB";
            if (game)
            {
                dev = "HID";
            }

            var usbDev = NativeMethods.SetupDiGetClassDevs(IntPtr.Zero, dev, IntPtr.Zero, NativeMethods.DIGCF_ALLCLASSES);

            if ((usbDev.ToInt64()) == -1)
            {
                throw new Exception("UsbPinvokeLayer.GetUsbDeviceList error");
            }

            var devInfoData = new DeviceInfoData();
            devInfoData.cbSize = (uint)Marshal.SizeOf(devInfoData);
            var uMemberIndex = 0u;

            var unicode = new UnicodeEncoding();
            while (NativeMethods.SetupDiEnumDeviceInfo(usbDev, uMemberIndex, ref devInfoData))
            {
                int UnusedRequiredSize;

                var deviceInstanceIdBuffer = new StringBuilder(256);
                var rSuccess = NativeMethods.SetupDiGetDeviceInstanceId(usbDev, ref devInfoData, deviceInstanceIdBuffer, 256, out UnusedRequiredSize);

                if (!rSuccess)
                {
                    uMemberIndex++;
                    continue;
                }

                // ignoring System Root
                if (deviceInstanceIdBuffer.ToString().ToUpperInvariant().Contains("ROOT"))
                {
                    uMemberIndex++;
                    continue;
                }

                uint usPropertyRegDataType;
                uint reqSize;
                byte[] driver = new byte[260];
                NativeMethods.SetupDiGetDeviceRegistryProperty(usbDev, ref devInfoData,
                    0,
                    out usPropertyRegDataType,
                    driver,
                    260,
                    out reqSize);

                var deviceName = unicode.GetString(driver);
                deviceName = Regex.Split(deviceName, "\0")[0];

                driver = new byte[260];
                rSuccess = NativeMethods.SetupDiGetDeviceRegistryProperty(usbDev, ref devInfoData,
                    2,
                    out usPropertyRegDataType,
                    driver,
                    260,
                    out reqSize);
                var classIdNumber = 0u;

                if (rSuccess)
                {
                    classIdNumber = GetClassId(driver);
                }

                driver = new byte[260];
                NativeMethods.SetupDiGetDeviceRegistryProperty(usbDev, ref devInfoData,
                    7,
                    out usPropertyRegDataType,
                    driver,
                    260,
                    out reqSize);
                var driverType = unicode.GetString(driver);

                driver = new byte[260];
                NativeMethods.SetupDiGetDeviceRegistryProperty(usbDev, ref devInfoData,
                  4,
                  out usPropertyRegDataType,
                  driver,
                  260,
                  out reqSize);
                var driverName = unicode.GetString(driver);

                // Stays null for non-game devices in game mode, yet those devices are still
                // yielded.
                UsbInfoObject usbDevice = null;
                try
                {
                    if (IsDeviceIdUnique(usbDev, devInfoData, deviceInstanceIdBuffer.ToString()))
                    {
                        var finalDeviceId = GetHardwareId(usbDev, ref devInfoData);
                        if (finalDeviceId != null)
                        {
                            deviceInstanceIdBuffer = finalDeviceId;
                        }
                    }
                }
                catch (Exception) { }


                if (game)
                {
                    if (deviceName.ToLowerInvariant().Contains("game"))
                    {
                        usbDevice = new UsbInfoObject(deviceInstanceIdBuffer.ToString(), deviceName,
                            UsbEnums.USB_DCLASS_ID.ApplicationSpecific, driverType, driverName, true);
                    }

                }
                else
                {
                    usbDevice = new UsbInfoObject(deviceInstanceIdBuffer.ToString(), deviceName,
                               (UsbEnums.USB_DCLASS_ID)classIdNumber, driverType, driverName, false);
                }

                var newDevice = new USBInstanceInfoData();
                newDevice.DevInfoData = devInfoData;
                newDevice.Devs = usbDev;
                newDevice.usbInfoObject = usbDevice;

                uint ulStatus;
                uint ulProblemNumber;
                int CMret = NativeMethods.CM_Get_DevNode_Status(out ulStatus, out ulProblemNumber, devInfoData.DevInst, 0);
                // 0xd marks a device that is not present, so Connected is false. Every other
                // return code counts as connected.
                if (CMret == 0xd) // device is not present
                {
                    newDevice.Connected = false;
                }
                else
                {
                    newDevice.Connected = true;
                }
                newDevice.Status = ulProblemNumber;

                // Execution pauses here until the consumer asks for the next item.
                yield return newDevice;

                uMemberIndex++;
                devInfoData = new DeviceInfoData();
                devInfoData.cbSize = (uint)Marshal.SizeOf(devInfoData);
            }

            // Reached only when the consumer iterates past the last device.
            NativeMethods.SetupDiDestroyDeviceInfoList(usbDev);
            // A final null item follows all devices, so consumers must check for null.
            yield return null;
        }
        /// <summary>
        ///  Get the device class
        /// </summary>
        /// <returns>uint</returns>
        /// <param name="classId">class device identifier</param>
        private static uint GetClassId(byte[] classId)
        {
            // Searches the whole decoded compatible-ID string for the first "CLASS_" in any case,
            // then parses the two characters after it as hex. For example,
            // "USB\Class_08&SubClass_06&Prot_50" gives pos 4, then "08", then 8.
            try
            {
                var classIdNumber = 0u;
                var unicode = new UnicodeEncoding();
                var driverName = unicode.GetString(classId);
                var pos = driverName.IndexOf("CLASS_", StringComparison.OrdinalIgnoreCase);
                // pos > 0 leaves a match at index 0 unparsed. Compatible IDs begin with an
                // enumerator prefix such as "USB\", so the text comes later.
                if (pos > 0)
                {
                    var subClass = driverName.Substring(pos + 6, 2);
                    classIdNumber = uint.Parse(subClass, System.Globalization.NumberStyles.AllowHexSpecifier);
                }
                return classIdNumber;
            }
            catch (Exception)
            {
                // A missing or unparsable class code gives 0, so callers never see an exception
                // from this method.
                return 0;
            }
        }


    }
}
