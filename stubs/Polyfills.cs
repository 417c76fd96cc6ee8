// Polyfills: .NET 5+ framework APIs that net48 lacks, linked into the projects whose files use them.
// Plain stand-ins with the same names, so the first commit's lines compile unchanged.
using System.Reflection;

namespace System.Runtime.Versioning
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
    internal sealed class SupportedOSPlatformAttribute : Attribute
    {
        public SupportedOSPlatformAttribute(string platformName) { PlatformName = platformName; }
        public string PlatformName { get; }
    }
}

namespace System
{
    internal readonly struct Index
    {
        private readonly int _value;

        /// <summary>
        /// A negative value is accepted here, unlike .NET, which throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public Index(int value, bool fromEnd = false) { _value = fromEnd ? ~value : value; }

        public static Index Start => new Index(0);
        public static Index End => new Index(0, true);
        public bool IsFromEnd => _value < 0;
        public int Value => _value < 0 ? ~_value : _value;

        public int GetOffset(int length) => IsFromEnd ? length - Value : Value;

        public static implicit operator Index(int value) => new Index(value);
    }

    internal readonly struct Range
    {
        public Range(Index start, Index end) { Start = start; End = end; }

        public Index Start { get; }
        public Index End { get; }
        public static Range All => new Range(Index.Start, Index.End);
        public static Range StartAt(Index start) => new Range(start, Index.End);
        public static Range EndAt(Index end) => new Range(Index.Start, end);

        /// <summary>
        /// There is no range check here, unlike .NET, which throws when the end passes length or
        /// comes before start.
        /// </summary>
        public (int Offset, int Length) GetOffsetAndLength(int length)
        {
            int start = Start.GetOffset(length);
            return (start, End.GetOffset(length) - start);
        }
    }

    internal static class StringPolyfills
    {
        public static bool Contains(this string s, char c) => s.IndexOf(c) >= 0;
    }
}

namespace System.Runtime.Loader
{
    /// <summary>Stand-in for .NET 5+'s AssemblyLoadContext: net48 has one context, the AppDomain.</summary>
    internal class AssemblyLoadContext
    {
        public static AssemblyLoadContext Default { get; } = new AssemblyLoadContext();

        public Assembly LoadFromAssemblyPath(string assemblyPath) => Assembly.LoadFrom(assemblyPath);
    }
}
