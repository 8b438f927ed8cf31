using System.Runtime.InteropServices;
using System;

namespace OPCToolKitWrapper
{
    /// <summary>
    /// Quality_Flags adds additional quality information.
    /// </summary>
    public enum OPC_Quality
    {
        /// <summary>
        /// The OPC_QUALITY_GOOD quality is described in the OPC DA2.0 specification as follows:
        /// The data value is considered to be of good quality. Typically, this means that communication 
        /// between the server and the underlying hardware is operating normally, the hardware is functioning
        /// without faults and the device is active. Although it is commonly assumed that all data should be
        /// OPC_QUALITY_GOOD, this is usually not the cause. For example, an analog input 
        /// subject to conditions such as OPC_QUALITY_EGU_EXCEEDED.
        /// </summary>
        OPC_QUALITY_GOOD = 0xC0,

        /// <summary>
        /// The OPC_QUALITY_LOCAL_OVERRIDE quality is described in the OPC DA2.0 specification as follows:
        /// The data value has been overridden. Typically this means the input has been disconnected and a 
        /// manually entered value has been 'forced'.
        /// This quality has been grouped with the OPC_QUALITY_GOOD quality (sub-qualities 0xC0 and 0xD8).
        /// </summary>
        OPC_QUALITY_LOCAL_OVERRIDE = 0xD8,

        /// <summary>
        /// The OPC_QUALITY_UNCERTAIN quality is described in the OPC DA2.0 specification as follows:
        /// There is no specific reason why the data value is uncertain. A uncertain can also result from 
        /// the value of the data item having to be extrapolated.
        /// </summary>
        OPC_QUALITY_UNCERTAIN = 0x40,

        /// <summary>
        /// The OPC_QUALITY_LAST_USABLE quality is described in the OPC DA2.0 specification as follows:
        /// Whatever was writing this value has stopped doing so and returned to the channel could not be used 
        /// because it has expired or it is being held.
        /// This quality has been grouped with the OPC_QUALITY_UNCERTAIN quality (sub-qualities 0x40-0x54).
        /// </summary>
        OPC_QUALITY_LAST_USABLE = 0x44,

        /// <summary>
        /// The OPC_QUALITY_SENSOR_CAL quality is described in the OPC DA2.0 specification as follows:
        /// Either the value has pegged at one of the sensor limits or the sensor is otherwise known to be out 
        /// of calibration via some form of internal diagnostics.
        /// This quality has been grouped with the OPC_QUALITY_UNCERTAIN quality (sub-qualities 0x40-0x54).
        /// </summary>
        OPC_QUALITY_SENSOR_CAL = 0x50,

        /// <summary>
        /// The OPC_QUALITY_EGU_EXCEEDED quality is described in the OPC DA2.0 specification as follows:
        /// The returned value is outside the limits defined for this parameter. Note that in this case the
        /// ‘Limits’ bits in the quality field indicate the high or low limit state as apposed to the 
        /// quality sub-status group.
        /// This quality has been grouped with the OPC_QUALITY_UNCERTAIN quality (sub-qualities 0x40-0x54).
        /// </summary>
        OPC_QUALITY_EGU_EXCEEDED = 0x54,

        /// <summary>
        /// The OPC_QUALITY_SUB_NORMAL quality is described in the OPC DA2.0 specification as follows:
        /// The value is derived from multiple sources and has less than the required number of Good sources.
        /// This quality has been grouped with the OPC_QUALITY_UNCERTAIN quality (sub-qualities 0x40-0x54).
        /// </summary>
        OPC_QUALITY_SUB_NORMAL = 0x58,

        /// <summary>
        /// The OPC_QUALITY_BAD quality is described in the OPC DA2.0 specification as follows:
        /// The value is not useful for reasons indicated in the quality sub-status, typically for a reason not
        /// related to the primary connection to the underlying hardware. For example a calculated value may 
        /// be OPC_QUALITY_BAD because an input the calculation is dependent upon is OPC_QUALITY_BAD.
        /// </summary>
        OPC_QUALITY_BAD = 0x00,

        /// <summary>
        /// The OPC_QUALITY_CONFIG_ERROR quality is described in the OPC DA2.0 specification as follows:
        /// There is some server specific problem with the configuration. For example the item in question has
        /// been deleted from the configuration.
        /// This quality has been grouped with the OPC_QUALITY_BAD quality (sub-qualities 0x00-0x18).
        /// </summary>
        OPC_QUALITY_CONFIG_ERROR = 0x04,

        /// <summary>
        /// The OPC_QUALITY_NOT_CONNECTED quality is described in the OPC DA2.0 specification as follows:
        /// The input is required to be logically connected to something but is not. This quality may reflect
        /// that no value is available at this time, for example, because a value has not been received or the
        /// value does not exist.
        /// This quality has been grouped with the OPC_QUALITY_BAD quality (sub-qualities 0x00-0x18).
        /// </summary>
        OPC_QUALITY_NOT_CONNECTED = 0x08,

        /// <summary>
        /// The OPC_QUALITY_DEVICE_FAILURE quality is described in the OPC DA2.0 specification as follows:
        /// A device failure has been detected.
        /// This quality has been grouped with the OPC_QUALITY_BAD quality (sub-qualities 0x00-0x18).
        /// </summary>
        OPC_QUALITY_DEVICE_FAILURE = 0x0C,

        /// <summary>
        /// The OPC_QUALITY_SENSOR_FAILURE quality is described in the OPC DA2.0 specification as follows:
        /// A sensor failure has been detected (the ‘Limits’ field carries additional diagnostic information and will
        /// typically indicate Low or High). 
        /// This quality has been grouped with the OPC_QUALITY_BAD quality (sub-qualities 0x00-0x18).
        /// </summary>
        OPC_QUALITY_SENSOR_FAILURE = 0x10,

        /// <summary>
        /// The OPC_QUALITY_LAST_KNOWN quality is described in the OPC DA2.0 specification as follows:
        /// Communications have failed. However, the last known value is available. Note that the ‘age’ of the 
        /// value may be determined from the TIMESTAMP in the OPCITEMSTATE structure.
        /// This quality has been grouped with the OPC_QUALITY_BAD quality (sub-qualities 0x00-0x18).
        /// </summary>
        OPC_QUALITY_LAST_KNOWN = 0x14,

        /// <summary>
        /// The OPC_QUALITY_COMM_FAILURE quality is described in the OPC DA2.0 specification as follows:
        /// Communications have failed. There is no last known value available.
        /// This quality has been grouped with the OPC_QUALITY_BAD quality (sub-qualities 0x00-0x18).
        /// </summary>
        OPC_QUALITY_COMM_FAILURE = 0x18,

        /// <summary>
        /// The OPC_QUALITY_OUT_OF_SERVICE quality is described in the OPC DA2.0 specification as follows:
        /// The block is off-scan or otherwise locked. This quality is also used when the active state of the item
        /// or the group containing the item is InActive.
        /// This quality has been grouped with the OPC_QUALITY_BAD quality (sub-qualities 0x00-0x18).
        /// </summary>
        OPC_QUALITY_OUT_OF_SERVICE = 0x1C,

        Good = OPC_QUALITY_GOOD,

        Bad = OPC_QUALITY_BAD
    }

    /// <summary>
    /// Each level is a single bit in the upper 16 bits of a UInt32, running from bit 16
    /// (ACCESSLEVEL1) to bit 31 (ACCESSLEVEL16). NONE is zero. CreateSecureTag takes these as plain
    /// UInt32 read and write levels.
    /// </summary>
    public enum OPC_ACCESS_LEVEL : uint
    {
        ACCESSLEVELNONE = 0,
        ACCESSLEVEL1 = 0x00010000,
        ACCESSLEVEL2 = 0x00020000,
        ACCESSLEVEL3 = 0x00040000,
        ACCESSLEVEL4 = 0x00080000,
        ACCESSLEVEL5 = 0x00100000,
        ACCESSLEVEL6 = 0x00200000,
        ACCESSLEVEL7 = 0x00400000,
        ACCESSLEVEL8 = 0x00800000,
        ACCESSLEVEL9 = 0x01000000,
        ACCESSLEVEL10 = 0x02000000,
        ACCESSLEVEL11 = 0x04000000,
        ACCESSLEVEL12 = 0x08000000,
        ACCESSLEVEL13 = 0x10000000,
        ACCESSLEVEL14 = 0x20000000,
        ACCESSLEVEL15 = 0x40000000,
        ACCESSLEVEL16 = 0x80000000
    }

    /// <summary>
    /// Numbering starts at 1, not 0, and the following members count up from it. Don't reorder
    /// them, because the enum is passed to SetServerState by value.
    /// </summary>
    public enum OPCSERVERSTATE
    {
        OPC_STATUS_RUNNING = 1,
        OPC_STATUS_FAILED,
        OPC_STATUS_NOCONFIG,
        OPC_STATUS_SUSPENDED,
        OPC_STATUS_TEST
    }

    /// <summary>
    /// The callback delegates below are marshaled to native function pointers. The caller must keep
    /// each delegate instance referenced for as long as the DLL may call it, or the garbage
    /// collector can reclaim it.
    /// </summary>
    public delegate void UnknownItemProcess(string path, string name);

    public delegate void ItemRemovedProcess(IntPtr hTag, string Path, string Name);

    public delegate void DisconnectProcess(UInt32 numbr);

    /// <summary>
    /// NewValue is passed by ref and DeviceError is an out parameter. Both are written back to the
    /// native caller, so the callback must assign DeviceError on every path.
    /// </summary>
    public delegate void WriteNotifyProcess(System.IntPtr handle, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(VariantMarshaler))] ref Object NewValue, out UInt32 DeviceError);

    public delegate void WriteNotifyProcess2(System.IntPtr handle, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(VariantMarshaler))] ref Object newValue, out UInt32 deviceError, string user);

    public delegate void EventMsgProcess(string msg);

    public delegate void RateChangeProcess(System.IntPtr hItem, UInt32 Rate);

    /// <summary>
    /// All three out values must be set before returning. Quality is the raw ushort, not
    /// OPC_Quality, and Timestamp is a FILETIME (see ConvertToFILETIME).
    /// </summary>
    public delegate void DeviceReadProcess(IntPtr hItem, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(VariantMarshaler))] out Object Value, out ushort Quality, out System.Runtime.InteropServices.ComTypes.FILETIME Timestamp);

    

    /// <summary>
    /// Managed surface of the server wrapper. Every bool result means the underlying native call
    /// returned non-zero.
    /// </summary>
    public interface OPCInterface
    {
        ushort GetSvrRevision();

        bool DoSetThreadingModel(UInt32 COMInit);

        bool DoInitWTOPCsvr(UInt32 ServerRate);

        bool DoUninitWTOPCsvr();

        bool DoResetServerRate(UInt32 ServerRate);

        bool DoUpdateRegistry(String Name, String Descr, String ExePath);

        bool DoAddLocalServiceKeysToRegistry(String Name);

        bool DoUnregisterServer(String Name);

        void DoSetVendorInfo(String VendorInfo);

        bool DoSetCaseSensitivity(bool bOn);

        char DoSetWtOPCsvrQualifier(Char qualifier);

        IntPtr DoCreateTag(String Name, Object Value, OPC_Quality InitialQuality, bool IsWritable);

        bool DoUpdateTag(System.IntPtr tagHandle, Object Value, OPC_Quality Quality);

        bool DoUpdateTagWithTimeStamp(System.IntPtr tagHandle, Object Value, OPC_Quality Quality, System.DateTime TimeStamp);

        bool DoSetTagProperties(System.IntPtr tagHandle, UInt32 PropertyID, String Description, Object Value);

        bool DoReadTag(IntPtr tagHandle, out Object Value);

        bool DoReadTagWithTimeStamp(IntPtr tagHandle, out Object Value, out OPC_Quality Quality, out DateTime Timestamp);

        bool DoSuspendTagUpdates(System.IntPtr tagHandle, bool OnOff);

        bool DoRemoveTag(System.IntPtr tagHandle);

        void DoSetServerState(OPCSERVERSTATE ServerState);

        UInt64 DoSetHashing(UInt64 sizeHash);

        bool DoStartUpdateTags();

        bool DoUpdateTagToList(System.IntPtr tagHandle, Object Value, OPC_Quality Quality);

        bool DoUpdateTagWithTimeStampToList(System.IntPtr tagHandle, Object Value, OPC_Quality Quality, System.DateTime Timestamp);

        bool DoEndUpdateTags();

        Int32 DoNumbrClientConnections();

        void DoRequestDisconnect();

        bool DoRefreshAllClients();
    }

    /// <summary>
    /// A thin wrapper over WtOPCSvr.dll. Every Int32-returning native call is mapped to bool as
    /// "non-zero means success", so false is the only failure signal and no error code is kept.
    /// </summary>
    public class OPCWrapper : OPCInterface
    {
        private const string WINTECH_LICENSE_STRING = "YOUR-LICENSE-KEY";

        /// <summary>
        /// This one CLSID is passed to InitWTOPCsvr, UpdateRegistry and UnregisterServer. It must
        /// be the same across runs for the registry entries to match the running server. The
        /// parameterless constructor makes a new Guid each time, so pass a fixed Guid when the
        /// registration has to persist.
        /// </summary>
        private Guid ID;

        #region internal dll calls

        [DllImport("WtOPCSvr.dll")]
        internal static extern UInt16 WTOPCsvrRevision();

        [DllImport("WtOPCSvr.dll")]
        internal static extern Int32 SetThreadingModel([In] UInt32 dwCoInit);

        [DllImport("WtOPCSvr.dll")]
        internal static extern Int32 InitWTOPCsvr([In] Byte[] pCLSID_Svr, [In] UInt32 ServerRate);

        [DllImport("WtOPCSvr.dll")]
        internal static extern Int32 UninitWTOPCsvr();

        [DllImport("WtOPCSvr.dll")]
        internal static extern Int32 ResetServerRate([In] UInt32 ServerRate);

        [DllImport("WtOPCSvr.dll")]
        internal static extern Int32 UpdateRegistry([In] Byte[] pCLSID_Svr, [In] String Name, [In] String Descr, [In] String ExePath);

        [DllImport("WtOPCSvr.dll")]
        internal static extern Int32 WTUpdateRegistry([In] Byte[] pCLSID_Svr, [In] String Name, [In] String Descr, [In] String ExePath);

        [DllImport("WtOPCSvr.dll")]
        internal static extern Int32 AddLocalServiceKeysToRegistry([In] String Name);

        [DllImport("WtOPCSvr.dll")]
        internal static extern Int32 UnregisterServer([In] Byte[] pCLSID_Svr, [In] String Name);

        [DllImport("WtOPCSvr.dll")]
        internal static extern void SetVendorInfo([In] String VendorInfo);

        /* Set whether tag names are case sensitive or not.
         * Default is not case sensitive.
         * bOn = 0 - names are not case senstivie.
         * bOn != 0 - names are case sensitive. 
         */
        [DllImport("WtOPCSvr.dll")]
        internal static extern Int32 SetCaseSensitivity([In] Int32 bOn);

        /* Set the qualifer that is used for WtOPCsvr tags, which are tags containing
         * a '$' qualifier in the name.  Default value is '$'
         */
        [DllImport("WtOPCSvr.dll")]
        internal static extern Char SetWtOPCsvrQualifier([In] char qualifier);

        /// <summary>
        /// Quality is passed as a raw ushort. Callers go through DoCreateTag, which casts from
        /// OPC_Quality.
        /// </summary>
        [DllImport("WtOPCSvr.dll")]
        internal static extern System.IntPtr CreateTag([In] String Name, [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(VariantMarshaler))] Object Value, [In] ushort InitialQuality,
            [In] Int32 IsWritable);

        [DllImport("WtOPCSvr.dll")]
        internal static extern Int32 UpdateTag([In] IntPtr TagHandle, [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(VariantMarshaler))] Object Value, [In] ushort Quality);

        [DllImport("WtOPCSvr.dll")]
        internal static extern Int32 UpdateTagWithTimeStamp([In] IntPtr TagHandle, [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(VariantMarshaler))] Object Value, [In] ushort Quality,
            [In] System.Runtime.InteropServices.ComTypes.FILETIME timestamp);

        [DllImport("WtOPCSvr.dll")]
        internal static extern Int32 UpdateTagByName([In] String Name, [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(VariantMarshaler))] Object Value, [In] ushort Quality);

        [DllImport("WtOPCSvr.dll")]
        internal static extern Int32 SetTagProperties([In] IntPtr TagHandle, [In] UInt32 PropertyID, [In] String Description,
            [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(VariantMarshaler))] Object Value);

        [DllImport("WtOPCSvr.dll")]
        internal static extern Int32 ReadTag([In] System.IntPtr TagHandle, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(VariantMarshaler))] out Object pValue);

        /// <summary>
        /// All three out values are filled by the native side. The FILETIME is converted by
        /// ConvertToDateTime.
        /// </summary>
        [DllImport("WtOPCSvr.dll")]
        internal static extern Int32 ReadTagWithTimeStamp([In] IntPtr TagHandle, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(VariantMarshaler))] out Object pValue, out ushort pQuality, out System.Runtime.InteropServices.ComTypes.FILETIME pTimestamp);

        [DllImport("WtOPCSvr.dll")]
        internal static extern Int32 SuspendTagUpdates([In] IntPtr TagHandle, [In] Int32 OnOff);

        [DllImport("WtOPCSvr.dll")]
        internal static extern Int32 RemoveTag([In] IntPtr TagHandle);

        [DllImport("WtOPCSvr.dll")]
        internal static extern void SetServerState([In] OPCSERVERSTATE ServerState);

        [DllImport("WtOPCSvr.dll")]
        internal static extern UInt64 SetHashing([In] UInt64 sizeHash);

        [DllImport("WtOPCSvr.dll")]
        internal static extern Int32 StartUpdateTags();

        [DllImport("WtOPCSvr.dll")]
        internal static extern Int32 UpdateTagToList([In] IntPtr tagHandle, [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(VariantMarshaler))] Object Value, [In] ushort Quality);

        [DllImport("WtOPCSvr.dll")]
        internal static extern Int32 UpdateTagWithTimeStampToList([In] IntPtr myTag, [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(VariantMarshaler))] Object Value, [In] ushort Quality,
            [In] System.Runtime.InteropServices.ComTypes.FILETIME Timestamp);

        [DllImport("WtOPCSvr.dll")]
        internal static extern Int32 EndUpdateTags();

        // light server/client interface
        [DllImport("WtOPCSvr.dll")]
        // returns NumbrConnections
        internal static extern Int32 NumbrClientConnections();

        [DllImport("WtOPCSvr.dll")]
        // void
        internal static extern void RequestDisconnect();

        [DllImport("WtOPCSvr.dll")]
        // returns ErrorCode
        internal static extern Int32 RefreshAllClients();

        #endregion

        #region ToolKit callback function methods

        /* Used executable to notify the server of a write to the server.  The Execuatble
         * is called after the value has been written to the WtOPCsvr's tag.  If for some
         * reason the tag was not updated, then the Executable should update the received value
         * and return the error code.  If no additional error occurred, then a 0 should be
         * returned by the Executable.
         */
        [DllImport("WtOPCSvr.dll")]
        public static extern Int32 EnableWriteNotification([In, MarshalAs(UnmanagedType.FunctionPtr)] WriteNotifyProcess Callback, [In] Int32 ConvertToNativeType);

        [DllImport("WtOPCSvr.dll")]
        public static extern Int32 EnableUnknownItemNotification([In, MarshalAs(UnmanagedType.FunctionPtr)] UnknownItemProcess Callback);

        [DllImport("WtOPCSvr.dll")]
        public static extern Int32 EnableItemRemovalNotification([In, MarshalAs(UnmanagedType.FunctionPtr)] ItemRemovedProcess lpCallback);

        [DllImport("WtOPCSvr.dll")]
        public static extern Int32 EnableDisconnectNotification([In, MarshalAs(UnmanagedType.FunctionPtr)] DisconnectProcess Callback);

        [DllImport("WtOPCSvr.dll")]
        public static extern Int32 EnableEventMsgs([In, MarshalAs(UnmanagedType.FunctionPtr)] EventMsgProcess Callback);

        [DllImport("WtOPCSvr.dll")]
        public static extern Int32 EnableRateNotification([In, MarshalAs(UnmanagedType.FunctionPtr)] RateChangeProcess Callback);

        [DllImport("WtOPCSvr.dll")]
        public static extern Int32 EnableDeviceRead([In, MarshalAs(UnmanagedType.FunctionPtr)] DeviceReadProcess Callback);

        /* Used executable to notify the server of a write to the server.  The Execuatble
         * is called after the value has been written to the WtOPCsvr's tag.  If for some
         * reason the tag was not updated, then the Executable should update the received value
         * and return the error code.  If no additional error occurred, then a 0 should be
         * returned by the Executable. New version that also passes the name of the client.
         */
        [DllImport("WtOPCSvr.dll")]
        public static extern Int32 EnableWriteNotification2([In, MarshalAs(UnmanagedType.FunctionPtr)] WriteNotifyProcess2 Callback, [In] Int32 ConvertToNativeType);

        /*   NT Security related functions.

         *   EnableNTSecurity - Enable Security checking for the OPC tags.  If Security privileges are enabled,
         *     then the ReadAccessLevel and WriteAccessLevel values for the tag will be used to determine
         *     the security privileges required to read or write to the tag.  An OPC synchronous write
         *     or an OPC synchronous read will fail if the client does not have the minimum security 
         *     access levels for the desired function.  Since the OPC Sync API does not have a feature
         *     to set passwords, an ACL list must be set for the client, or Everyone must have the
         *     appropriate access to the nodes.  If the network does not have DCOM enabled between the
         *     Server and the client, then none of the OPC Sync function calls will work.  This has been
         *     the primary problem.
         *
         *    EnableNTSecurity([In] Int32 EnableSecurity, [In] UInt32 MinImpersonationLevel);
         *         EnableSecurity  - 0 if Disabled, non 0 if Enabled
         *         MinImpersonationLevel  - What is the minimum impersonation level to permit?
         *               0 = Not Supported (ie - no security checking
         *               1 = Anonymous.
         *               2 = Identify.  - minimum supported by NT
         *               3 = Impersonate - more secure option
         *
         *       Returns 0 if OK, otherwise an error code.
         * 
         *   CreateSecureTag([In] String Name, [In] Object Value, [In] ushort InitialQuality, [In] UInt32 ReadAccessLevel, [In] UInt32 WriteAccessLevel);
         *
         *    - This routine is called much like the CreateTag routine with and additional ReadAccessLevel and
         *      and WriteAccessLevel value.  The ReadAccess value indicates the minimum NT Security setting that 
         *      is required to read the tag.  WriteAccessLevel indicates the minimum NT Security setting value 
         *      that is required to write to the tag.
         *
         *        Valid WriteAccessLevel and ReadAccess Values:
         *           ACCESSLEVELNONE
         *           ACCESSLEVEL1
         *           ACCESSLEVEL2
         *           ACCESSLEVEL3
         *           ACCESSLEVEL4
         *           ACCESSLEVEL5
         *           ACCESSLEVEL6
         *           ACCESSLEVEL7
         *           ACCESSLEVEL8
         *           ACCESSLEVEL9
         *           ACCESSLEVEL10
         *           ACCESSLEVEL11
         *           ACCESSLEVEL12
         *           ACCESSLEVEL13
         *           ACCESSLEVEL14
         *           ACCESSLEVEL15
         *           ACCESSLEVEL16
         */
        [DllImport("WtOPCSvr.dll")]
        public static extern Int32 EnableNTSecurity([In] Int32 EnableSecurity, [In] UInt32 MinImpersonationLevel);

        /// <summary>
        /// ReadAccessLevel and WriteAccessLevel take OPC_ACCESS_LEVEL values cast to UInt32.
        /// </summary>
        [DllImport("WtOPCSvr.dll")]
        public static extern System.IntPtr CreateSecureTag(
          [In] String Name,
          [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(VariantMarshaler))] Object Value,
          [In] ushort InitialQuality,
          [In] UInt32 ReadAccessLevel,
          [In] UInt32 WriteAccessLevel
        );

        [DllImport("WtOPCSvr.dll")]
        public static extern Int32 Deactivate30MinTimer(
             [In] String Authorization
        );
        #endregion

        #region public methods

        /// <summary>
        /// Each instance gets a fresh random CLSID. Use OPCWrapper(Guid) when the server is
        /// registered once and started many times.
        /// </summary>
        public OPCWrapper()
        {
            this.ID = Guid.NewGuid();
            // Deactivate30MinTimer is called on every construction with the license string. Its
            // return value is not checked.
            Deactivate30MinTimer(WINTECH_LICENSE_STRING);
        }

        /// <summary>
        /// Use a constant Guid here so registration, init and unregistration all refer to the same
        /// server.
        /// </summary>
        public OPCWrapper(Guid newID)
        {
            this.ID = newID;
            Deactivate30MinTimer(WINTECH_LICENSE_STRING);
        }

        public ushort GetSvrRevision()
        {
            return WTOPCsvrRevision();
        }

        public bool DoSetThreadingModel(uint COMInit)
        {
            int rtn = SetThreadingModel(COMInit);
            return (rtn != 0);
        }

        public bool DoInitWTOPCsvr(uint ServerRate)
        {
            // The Guid's 16-byte little-endian layout from ToByteArray is what is passed as the
            // CLSID.
            Int32 rtn = InitWTOPCsvr(this.ID.ToByteArray(), ServerRate);
            return (rtn != 0);
        }

        public bool DoUninitWTOPCsvr()
        {
            Int32 rtn = UninitWTOPCsvr();
            return (rtn != 0);
        }

        public bool DoResetServerRate(uint ServerRate)
        {
            Int32 rtn = ResetServerRate(ServerRate);
            return (rtn != 0);
        }

        public bool DoUpdateRegistry(String Name, String Descr, String ExePath)
        {
            // The registry is written under the same CLSID used by DoInitWTOPCsvr.
            int rtn = UpdateRegistry(this.ID.ToByteArray(), Name, Descr, ExePath);
            return (rtn != 0);
        }

        public bool DoAddLocalServiceKeysToRegistry(String Name)
        {
            int rtn = AddLocalServiceKeysToRegistry(Name);
            return (rtn != 0);
        }

        public bool DoUnregisterServer(String Name)
        {
            // The CLSID must match the one used by DoUpdateRegistry, or a different entry is
            // targeted.
            Int32 rtn = UnregisterServer(this.ID.ToByteArray(), Name);
            return (rtn != 0);
        }

        public void DoSetVendorInfo(String VendorInfo)
        {
            SetVendorInfo(VendorInfo);
        }

        public bool DoSetCaseSensitivity(bool bOn)
        {
            // Convert.ToInt32 gives exactly 1 or 0. The native side treats any non-zero value as
            // on.
            Int32 onD = Convert.ToInt32(bOn);
            Int32 rtn = SetCaseSensitivity(onD);
            return (rtn != 0);
        }

        public char DoSetWtOPCsvrQualifier(Char qualifier)
        {
            return SetWtOPCsvrQualifier(qualifier);
        }

        /// <summary>
        /// Returns the native tag handle unchanged. Its value is not checked here, so callers must
        /// test it before use.
        /// </summary>
        public IntPtr DoCreateTag(String Name, Object Value, OPC_Quality InitialQuality, bool IsWritable)
        {
            // The quality is narrowed to the ushort the DLL expects, and IsWritable becomes 1 or
            // 0. The returned handle is the key for every later update, read, property, suspend
            // and remove call.
            return CreateTag(Name, Value, (ushort)InitialQuality, Convert.ToInt32(IsWritable));
        }

        public bool DoUpdateTag(System.IntPtr tagHandle, Object Value, OPC_Quality Quality)
        {
            Int32 rtn = UpdateTag(tagHandle, Value, (ushort)Quality);

            return (rtn != 0);
        }

        /// <summary>
        /// Splits a DateTime into the two 32-bit halves of a FILETIME (100 ns ticks since
        /// 1601-01-01 UTC). ConvertToDateTime reverses this, so a round trip keeps the instant but
        /// returns a UTC DateTime.
        /// </summary>
        public System.Runtime.InteropServices.ComTypes.FILETIME ConvertToFILETIME(System.DateTime dt)
        {
            System.Runtime.InteropServices.ComTypes.FILETIME ft;

            // ToFileTimeUtc converts a Local DateTime to UTC and treats Utc and Unspecified as
            // already UTC. Dates before 1601 throw ArgumentOutOfRangeException.
            long lft = dt.ToFileTimeUtc();

            // The masked value can exceed Int32.MaxValue, and the cast keeps the bit pattern. For
            // example, 0x0000_0001_8000_0000 gives low = int.MinValue and high = 1.
            ft.dwLowDateTime = (Int32)(lft & 0xFFFFFFFF);
            ft.dwHighDateTime = (Int32)(lft >> 32);
            return ft;
        }

        /// <summary>
        /// The timestamp is converted to UTC FILETIME. An Unspecified DateTime is sent as if it
        /// were already UTC.
        /// </summary>
        public bool DoUpdateTagWithTimeStamp(IntPtr tagHandle, Object Value, OPC_Quality Quality, DateTime TimeStamp)
        {
            System.Runtime.InteropServices.ComTypes.FILETIME ft = ConvertToFILETIME(TimeStamp);

            Int32 rtn = UpdateTagWithTimeStamp(tagHandle, Value, (ushort)Quality, ft);

            return (rtn != 0);
        }

        public bool DoSetTagProperties(IntPtr tagHandle, UInt32 PropertyID, String Description, Object Value)
        {
            Int32 rtn = SetTagProperties(tagHandle, PropertyID, Description, Value);

            return (rtn != 0);
        }

        public bool DoReadTag(System.IntPtr tagHandle, out Object Value)
        {
            Int32 rtn = ReadTag(tagHandle, out Value);
            return (rtn != 0);
        }

        public System.DateTime ConvertToDateTime(System.Runtime.InteropServices.ComTypes.FILETIME ft)
        {
            // FILETIME declares both halves as Int32, so the low half is cast to uint first;
            // otherwise a low word with its top bit set would sign-extend and subtract 2^32 from
            // the result. For example, high = 1 and low = unchecked((int)0x80000000) give
            // 0x1_8000_0000, not 0x0_8000_0000.
            long lft = ((long)ft.dwHighDateTime << 32) + (uint)ft.dwLowDateTime;
            // The result has DateTimeKind.Utc. Values beyond DateTime.MaxValue throw
            // ArgumentOutOfRangeException.
            return System.DateTime.FromFileTimeUtc(lft);
        }

        /// <summary>
        /// On success, Quality and Timestamp come from the native call. On failure they are forced
        /// to OPC_QUALITY_BAD and DateTime.MinValue, while Value is whatever the native call left
        /// in it.
        /// </summary>
        public bool DoReadTagWithTimeStamp(IntPtr tagHandle, out object Value, out OPC_Quality Quality, out DateTime Timestamp)
        {
            System.Runtime.InteropServices.ComTypes.FILETIME ft;

            ushort q;

            // The native quality comes back as a ushort and the timestamp as a FILETIME, and both
            // are converted below only on success.
            Int32 rtn = ReadTagWithTimeStamp(tagHandle, out Value, out q, out ft);

            if (rtn != 0)
            {
                // The native ushort is cast straight to the enum. A value with limit bits set,
                // such as 0xC1, is not a named member and makes PrintQuality throw.
                Quality = (OPC_Quality)q;
                Timestamp = this.ConvertToDateTime(ft);
                return true;
            }
            else
            {
                // Fallback values for failure, so the out parameters are always assigned.
                Timestamp = DateTime.MinValue;
                Quality = OPC_Quality.OPC_QUALITY_BAD;
                return false;
            }
        }

        public bool DoSuspendTagUpdates(System.IntPtr tagHandle, bool OnOff)
        {
            // true is sent as 1 and false as 0.
            Int32 rtn = SuspendTagUpdates(tagHandle, Convert.ToInt32(OnOff));

            return (rtn != 0);
        }

        public bool DoRemoveTag(System.IntPtr tagHandle)
        {
            Int32 rtn = RemoveTag(tagHandle);

            return (rtn != 0);
        }

        public void DoSetServerState(OPCSERVERSTATE ServerState)
        {
            SetServerState(ServerState);
        }

        /// <summary>
        /// The native return value is passed through unchanged.
        /// </summary>
        public UInt64 DoSetHashing(UInt64 sizeHash)
        {
            return SetHashing(sizeHash);
        }

        /// <summary>
        /// StartUpdateTags, the ToList updates and EndUpdateTags are a bracketed group. Keep this
        /// order so the list updates sit between the start and end calls.
        /// </summary>
        public bool DoStartUpdateTags()
        {
            Int32 rtn = StartUpdateTags();
            return (rtn != 0);
        }

        /// <summary>
        /// Same arguments as DoUpdateTag, but meant for use between DoStartUpdateTags and
        /// DoEndUpdateTags.
        /// </summary>
        public bool DoUpdateTagToList(System.IntPtr tagHandle, Object Value, OPC_Quality Quality)
        {
            Int32 rtn = UpdateTagToList(tagHandle, Value, (ushort)Quality);

            return (rtn != 0);
        }

        /// <summary>
        /// The timestamp goes through ConvertToFILETIME, so Local times are shifted to UTC before
        /// they reach the DLL.
        /// </summary>
        public bool DoUpdateTagWithTimeStampToList(System.IntPtr tagHandle, Object Value, OPC_Quality Quality, System.DateTime Timestamp)
        {
            System.Runtime.InteropServices.ComTypes.FILETIME ft = ConvertToFILETIME(Timestamp);

            Int32 rtn = UpdateTagWithTimeStampToList(tagHandle, Value, (ushort)Quality, ft);

            return (rtn != 0);
        }

        public bool DoEndUpdateTags()
        {
            Int32 rtn = EndUpdateTags();

            return (rtn != 0);
        }

        /// <summary>
        /// Only the exact named values are printed. Any other ushort, for example a quality
        /// combined with limit bits, throws FormatException rather than returning a string.
        /// </summary>
        public static string PrintQuality(OPC_Quality quality)
        {
            switch (quality)
            {
                case OPC_Quality.OPC_QUALITY_GOOD:
                    return "OPC_QUALITY_GOOD";
                case OPC_Quality.OPC_QUALITY_LOCAL_OVERRIDE:
                    return "OPC_QUALITY_LOCAL_OVERRIDE";
                case OPC_Quality.OPC_QUALITY_UNCERTAIN:
                    return "OPC_QUALITY_UNCERTAIN";
                case OPC_Quality.OPC_QUALITY_LAST_USABLE:
                    return "OPC_QUALITY_LAST_USABLE";
                case OPC_Quality.OPC_QUALITY_SENSOR_CAL:
                    return "OPC_QUALITY_SENSOR_CAL";
                case OPC_Quality.OPC_QUALITY_EGU_EXCEEDED:
                    return "OPC_QUALITY_EGU_EXCEEDED";
                case OPC_Quality.OPC_QUALITY_SUB_NORMAL:
                    return "OPC_QUALITY_SUB_NORMAL";
                case OPC_Quality.OPC_QUALITY_BAD:
                    return "OPC_QUALITY_BAD";
                case OPC_Quality.OPC_QUALITY_CONFIG_ERROR:
                    return "OPC_QUALITY_CONFIG_ERROR";
                case OPC_Quality.OPC_QUALITY_NOT_CONNECTED:
                    return "OPC_QUALITY_NOT_CONNECTED";
                case OPC_Quality.OPC_QUALITY_DEVICE_FAILURE:
                    return "OPC_QUALITY_DEVICE_FAILURE";
                case OPC_Quality.OPC_QUALITY_SENSOR_FAILURE:
                    return "OPC_QUALITY_SENSOR_FAILURE";
                case OPC_Quality.OPC_QUALITY_LAST_KNOWN:
                    return "OPC_QUALITY_LAST_KNOWN";
                case OPC_Quality.OPC_QUALITY_COMM_FAILURE:
                    return "OPC_QUALITY_COMM_FAILURE";
                case OPC_Quality.OPC_QUALITY_OUT_OF_SERVICE:
                    return "OPC_QUALITY_OUT_OF_SERVICE";
                default:
                    throw new FormatException("Invalid OPC_Quality value!");
            }
        }

        /// <summary>
        /// The raw native count is returned, with no mapping to bool.
        /// </summary>
        public Int32 DoNumbrClientConnections()
        {
            return NumbrClientConnections();
        }

        public void DoRequestDisconnect()
        {
            RequestDisconnect();
        }

        public bool DoRefreshAllClients()
        {
            Int32 rtn = RefreshAllClients();
            return (rtn != 0);
        }

        #endregion
    }
}
