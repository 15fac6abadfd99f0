/*
 * Wraps fixed-length byte buffers so they can sit inline inside sequential, 1-byte-packed
 * structures such as HeaderStruct and be converted to and from raw memory by Marshal. Each TByteN
 * holds one byte array whose marshaled size is exactly N bytes, so a containing struct's layout is
 * the plain sum of its field sizes with no padding between them. In managed code the array is null
 * until it is assigned or until a struct is read back with Marshal.PtrToStructure, which creates
 * an array of the declared length. The sizes are 1, 2, 4, 10 through 28, then 100, 200 and 256.
 */
using System.Runtime.InteropServices;

namespace PelviRo
{
    #region ARRAY

    /// <summary>
    /// Pack = 1 matters once these wrappers are nested. With Pack = 1 on the outer struct as well,
    /// a TByte placed before an int takes one byte and the int follows straight after it, as
    /// abyStart and intSocketID do in HeaderStruct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TByte
    {
        /// <summary>
        /// Even the one-byte field is an array, so its value is abyByte[0] rather than a plain
        /// byte.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public byte[] abyByte;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TByte2
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] abyByte;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TByte4
    {
        /// <summary>
        /// Four bytes, the width HeaderStruct uses for its client IP, host IP, function ID and
        /// return code.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] abyByte;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TByte10
    {
        /// <summary>
        /// Ten bytes, the width of HeaderStruct's reserve field.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] abyByte;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TByte11
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
        public byte[] abyByte;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TByte12
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public byte[] abyByte;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TByte13
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 13)]
        public byte[] abyByte;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TByte14
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 14)]
        public byte[] abyByte;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TByte15
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]
        public byte[] abyByte;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TByte16
    {
        /// <summary>
        /// Sixteen bytes, the width HeaderStruct gives its concurrent key, which is also the length
        /// of a Guid's byte array.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] abyByte;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TByte17
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
        public byte[] abyByte;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TByte18
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 18)]
        public byte[] abyByte;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TByte19
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 19)]
        public byte[] abyByte;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TByte20
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public byte[] abyByte;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TByte21
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 21)]
        public byte[] abyByte;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TByte22
    {
        /// <summary>
        /// Twenty-two bytes, HeaderStruct's account width; TByte20 above gives its password width.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
        public byte[] abyByte;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TByte23
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 23)]
        public byte[] abyByte;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TByte24
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
        public byte[] abyByte;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TByte25
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
        public byte[] abyByte;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TByte26
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 26)]
        public byte[] abyByte;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TByte27
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 27)]
        public byte[] abyByte;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TByte28
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 28)]
        public byte[] abyByte;
    };
    
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TByte100
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public byte[] abyByte;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TByte200
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 200)]
        public byte[] abyByte;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TByte256
    {
        /// <summary>
        /// The largest wrapper: a struct that holds it grows by 256 bytes in marshaled form.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public byte[] abyByte;
    };
    #endregion
}
