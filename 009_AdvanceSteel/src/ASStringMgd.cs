/*
 * Opaque placeholders for native C++ values and handles, each reserving the exact byte count given
 * in its StructLayout attribute so it can be embedded or passed by pointer across the interop
 * boundary.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct NativeValue12
{
    /// <summary>
    /// The four-byte field gives 4-byte alignment, and Size pads the struct out to 12 bytes.
    /// </summary>
    private int m_data;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 20)]
internal struct NativeValue20
{
    private int m_data;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct NativeValue28
{
    private int m_data;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct IAssertHandler
{
    private long m_data;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct NativeHandle8
{
    private long m_data;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct NativeToken8
{
    private long m_data;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct NativeCookie8
{
    private long m_data;
}
