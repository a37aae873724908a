using System.Runtime.InteropServices;
namespace DnJft
{
    /// <summary>
    /// Module functions of DnJft: native memory, sleep and the native engine's exports.
    /// </summary>
    internal static unsafe class Module1
    {
        internal static void* @new(uint DnSize)
        {
            return NativeMemory.Alloc(DnSize);
        }

        internal static void delete(void* DnPtr)
        {
            NativeMemory.Free(DnPtr);
        }

        internal static void* realloc(void* DnPtr, uint DnSize)
        {
            return NativeMemory.Realloc(DnPtr, DnSize);
        }

        internal static void free(void* DnPtr)
        {
            NativeMemory.Free(DnPtr);
        }

        internal static void Sleep(uint DnMilliseconds)
        {
            System.Threading.Thread.Sleep((int)DnMilliseconds);
        }

        /* The native engine's export; see stubs/jft for its stand-in. */
        [DllImport("jft")]
        internal static extern int jft_DeclareVar(sbyte* DnAlias, sbyte* DnVarName);
    }
}
