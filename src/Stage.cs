/// <summary>
/// Five members, numbered 0 to 4 in declared order; Class is the default.
/// </summary>
internal enum Stage
{
    Class,
    ValueType,
    Array,
    Pointer,
    ByRef
}
