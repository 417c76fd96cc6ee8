/*
 * More opaque native value types whose byte counts, including odd ones such as 37 or 79, are fixed
 * by StructLayout Size rather than by their fields.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// UnsafeValueType marks the struct as holding an unmanaged buffer, so the runtime adds
/// buffer-overrun checks where it is used as a local.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 88)]
[UnsafeValueType]
internal struct NativeValue88
{
    private long m_data;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 37)]
[UnsafeValueType]
internal struct NativeValue37
{
    private long m_data;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 33)]
[UnsafeValueType]
internal struct NativeValue33
{
    private long m_data;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 36)]
[UnsafeValueType]
internal struct NativeValue36
{
    private long m_data;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 49)]
[UnsafeValueType]
internal struct NativeValue49
{
    private long m_data;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 79)]
[UnsafeValueType]
internal struct NativeValue79
{
    private long m_data;
}
