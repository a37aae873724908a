namespace DnJft
{
    /// <summary>
    /// The native block behind DnJftCls, used only as a pointer. The DnJftCls constructor lays
    /// out its 16 bytes itself.
    /// </summary>
    public struct DnJftBase
    {
    }
}
