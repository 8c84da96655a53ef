/// <summary>
/// Declares no members, so its only value without a cast is the default, zero.
/// </summary>
internal enum Phase
{
}
