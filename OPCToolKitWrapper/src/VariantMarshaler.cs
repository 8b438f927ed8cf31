/*
 * Converts tag values between managed objects and the 24-byte VARIANT blocks WtOPCSvr.dll takes.
 * MarshalManagedToNative maps the value's TypeCode to a vt and a 64-bit payload, then allocates a
 * zeroed block and writes vt at offset 0 and the payload at offset 8. MarshalNativeToManaged reads
 * those two fields back. CleanUpNativeData releases every block, along with any BSTR payload it
 * holds.
 */
using System.Runtime.InteropServices;
using System;

namespace OPCToolKitWrapper
{
    /// <summary>
    /// Passes tag values to and from WtOPCSvr.dll as Win32 VARIANTs (vt, three reserved words and
    /// the value, 24 bytes), for runtimes that do not marshal object as VARIANT themselves.
    /// Integers, floating point, bool and string values are carried; null is VT_EMPTY.
    /// </summary>
    public class VariantMarshaler : ICustomMarshaler
    {
        private const int VARIANT_SIZE = 24;

        /// <summary>
        /// One instance is returned for every cookie, since the class keeps no per-call state.
        /// </summary>
        private static readonly VariantMarshaler instance = new VariantMarshaler();

        // VARIANT types of TypeCode.SByte up to TypeCode.UInt64, in TypeCode order.
        private static readonly VarEnum[] integerTypes = { VarEnum.VT_I1, VarEnum.VT_UI1, VarEnum.VT_I2, VarEnum.VT_UI2,
            VarEnum.VT_I4, VarEnum.VT_UI4, VarEnum.VT_I8, VarEnum.VT_UI8 };

        public static ICustomMarshaler GetInstance(string cookie)
        {
            return instance;
        }

        public IntPtr MarshalManagedToNative(object ManagedObj)
        {
            VarEnum vt = VarEnum.VT_EMPTY;
            long value = 0;
            // Convert.GetTypeCode gives TypeCode.Empty for null, so null passes every branch and
            // is sent as VT_EMPTY with a zero payload.
            TypeCode code = Convert.GetTypeCode(ManagedObj);
            if (code >= TypeCode.SByte && code <= TypeCode.UInt64)
            {
                // TypeCode values from SByte to UInt64 are consecutive, so the offset indexes the
                // table: Int32 is 9, and 9 - 5 = 4 gives VT_I4.
                vt = integerTypes[code - TypeCode.SByte];
                // Convert.ToInt64 overflows on a ulong above long.MaxValue, so UInt64 keeps its
                // bits through an unchecked cast instead.
                value = (code == TypeCode.UInt64) ? unchecked((long)(ulong)ManagedObj) : Convert.ToInt64(ManagedObj);
            }
            else if (code == TypeCode.Single)
            {
                vt = VarEnum.VT_R4;
                // The float's four bytes become the low half of the payload, and the reader takes
                // them back from the same bytes.
                value = BitConverter.ToInt32(BitConverter.GetBytes((float)ManagedObj), 0);
            }
            else if (code == TypeCode.Double)
            {
                vt = VarEnum.VT_R8;
                value = BitConverter.DoubleToInt64Bits((double)ManagedObj);
            }
            else if (code == TypeCode.Boolean)
            {
                vt = VarEnum.VT_BOOL;
                // VT_BOOL true has all bits set (-1), and the reader counts any nonzero low 16
                // bits as true.
                value = (bool)ManagedObj ? -1 : 0;
            }
            else if (code == TypeCode.String)
            {
                vt = VarEnum.VT_BSTR;
                // This BSTR belongs to the native block until CleanUpNativeData frees it.
                value = Marshal.StringToBSTR((string)ManagedObj).ToInt64();
            }
            else if (code != TypeCode.Empty)
            {
                // Char, Decimal, DateTime, DBNull and other objects have no branch and are
                // rejected.
                throw new ArgumentException("No VARIANT type for " + ManagedObj.GetType());
            }
            IntPtr pNativeData = Marshal.AllocHGlobal(VARIANT_SIZE);
            // Zeroing fills the reserved words and the bytes past the payload, which the two
            // writes below leave untouched.
            Marshal.Copy(new byte[VARIANT_SIZE], 0, pNativeData, VARIANT_SIZE);
            Marshal.WriteInt16(pNativeData, (short)vt);
            Marshal.WriteInt64(pNativeData, 8, value);
            return pNativeData;
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            long value = Marshal.ReadInt64(pNativeData, 8);
            // Narrowing casts keep only the low bytes of the payload, VT_INT and VT_UINT read as
            // Int32 and UInt32, and any other vt yields null.
            switch ((VarEnum)Marshal.ReadInt16(pNativeData))
            {
                case VarEnum.VT_I1: return (sbyte)value;
                case VarEnum.VT_UI1: return (byte)value;
                case VarEnum.VT_I2: return (short)value;
                case VarEnum.VT_UI2: return (ushort)value;
                case VarEnum.VT_I4:
                case VarEnum.VT_INT: return (int)value;
                case VarEnum.VT_UI4:
                case VarEnum.VT_UINT: return (uint)value;
                case VarEnum.VT_I8: return value;
                case VarEnum.VT_UI8: return (ulong)value;
                case VarEnum.VT_R4: return BitConverter.ToSingle(BitConverter.GetBytes(value), 0);
                case VarEnum.VT_R8: return BitConverter.Int64BitsToDouble(value);
                case VarEnum.VT_BOOL: return (short)value != 0;
                case VarEnum.VT_BSTR: return Marshal.PtrToStringBSTR(new IntPtr(value));
                default: return null;
            }
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            if ((VarEnum)Marshal.ReadInt16(pNativeData) == VarEnum.VT_BSTR)
            {
                Marshal.FreeBSTR(new IntPtr(Marshal.ReadInt64(pNativeData, 8)));
            }
            Marshal.FreeHGlobal(pNativeData);
        }

        public void CleanUpManagedData(object ManagedObj)
        {
        }

        public int GetNativeDataSize()
        {
            return VARIANT_SIZE;
        }
    }
}
