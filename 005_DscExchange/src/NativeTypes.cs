/*
 * Opaque fixed-size structs that let unsafe code hold typed pointers to native objects.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 88)]
public struct AstExchangeQueue
{
  private long data;
}

[StructLayout(LayoutKind.Sequential, Size = 64)]
public struct AstString
{
  private long data;
}
