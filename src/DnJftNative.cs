using System.Runtime.InteropServices;
namespace DnJft
{
    /// <summary>
    /// The native engine's exports; see stubs/jft for its stand-in.
    /// </summary>
    internal static unsafe class DnJftNative
    {
        [DllImport("jft")]
        internal static extern int jft_DeclareVar(sbyte* DnAlias, sbyte* DnVarName);
    }
}
