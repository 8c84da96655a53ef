/// <summary>
/// Groups public fields with no logic of its own. Each field stays at its default, null or zero,
/// until a caller assigns it.
/// </summary>
internal class ResolveContext
{
    public Phase Source;
    public int Start;
    public int Length;
    public int Count;
    public int Flags;
    public TypeReference Target;
    public int Version;

    public ResolveContext() { }
}
