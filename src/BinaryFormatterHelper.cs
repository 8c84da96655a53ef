using System.IO;

internal static class BinaryFormatterHelper
{
    /// <summary>
    /// Copies the stream into a memory stream of its own, so closing the copy leaves the source
    /// open.
    /// </summary>
    public static MemoryStream GetNonClosingMemoryStream(Stream stream)
    {
        MemoryStream copy = new MemoryStream();
        stream.CopyTo(copy);
        copy.Position = 0;
        return copy;
    }
}
