/*
 * Returns int, long, float and double constants by index from tables that are read from a manifest
 * resource embedded in the executing assembly. It also turns byte blobs back into arrays with
 * BinaryFormatter. The nested singleton table is built the first time any Get*Constant method
 * runs, so the resource is read only once per application domain. Each count is XORed with a
 * constant before use, and each value has all or part of its bits XORed too.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Reflection;

internal class Constants
{
    private class ConstantTable
    {
        /// <summary>
        /// This must be declared before Instance. Static field initializers run in textual order,
        /// and the constructor that Instance triggers calls this delegate.
        /// </summary>
        private static readonly ResourceNameGetter ResourceName = new ResourceNameGetter(Constants.GetResourceName);

        internal static readonly ConstantTable Instance = new ConstantTable();
        internal int[] Int32Values;
        internal long[] Int64Values;
        internal float[] SingleValues;
        internal double[] DoubleValues;
        private ConstantTable()
        {
            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            // The resource stream goes through a helper before it is read. Nothing here disposes
            // either stream.
            Stream loadStream = BinaryFormatterHelper.GetNonClosingMemoryStream(currentAssembly.GetManifestResourceStream(ResourceName()));
            CreateResources(loadStream);
        }

        /// <summary>
        /// Reads four sections in a fixed order: Int32, Int64, Single, then Double. Each section is
        /// a masked Int32 count followed by that many values. A count that unmasks to zero or less
        /// leaves that array null, so any lookup into it throws.
        /// </summary>
        private void CreateResources(Stream sr)
        {
            int resLength;
            BinaryReader br = new BinaryReader(sr);

            if ((resLength = br.ReadInt32() ^ 1659177312) > 0)
            {
                Int32Values = new int[resLength];
                // Fills the array from the last index down, so the first value in the stream lands
                // at the highest index. For a count of 3, the reads go to indexes 2, 1 and 0.
                while ((resLength -= 1) >= 0)
                    Int32Values[resLength] = br.ReadInt32() ^ 226020571;
            }

            if ((resLength = br.ReadInt32() ^ 1396612922) > 0)
            {
                Int64Values = new long[resLength];
                while ((resLength -= 1) >= 0)
                    Int64Values[resLength] = br.ReadInt64() ^ 1304361681;
            }

            if ((resLength = br.ReadInt32() ^ 1836882071) > 0)
            {
                SingleValues = new float[resLength];
                while ((resLength -= 1) >= 0)
                {
                    // Only the first byte of each four-byte float is unmasked. BitConverter then
                    // reads the bytes in the machine's byte order.
                    byte[] floatBin = br.ReadBytes(4); floatBin[0] = (byte)(floatBin[0] ^ 152);
                    SingleValues[resLength] = BitConverter.ToSingle(floatBin, 0);
                }
            }

            if ((resLength = br.ReadInt32() ^ 2011289129) > 0)
            {
                DoubleValues = new double[resLength];
                while ((resLength -= 1) >= 0)
                {
                    // For doubles, only the byte at index 2 of the eight is unmasked.
                    byte[] doubleBin = br.ReadBytes(8); doubleBin[2] = (byte)(doubleBin[2] ^ 254);
                    DoubleValues[resLength] = BitConverter.ToDouble(doubleBin, 0);
                }
            }
        }

        /// <summary>
        /// Deserializes the whole blob and casts the result, so a blob that holds something other
        /// than an array throws InvalidCastException.
        /// </summary>
        internal static Array DeserializeArray(byte[] cil)
        {
            MemoryStream ms = new MemoryStream(cil);
            BinaryFormatter bf = new BinaryFormatter();

            using (MemoryStream nms = BinaryFormatterHelper.GetNonClosingMemoryStream(ms))
                return (Array)bf.Deserialize(nms);
        }
    }

    private delegate string ResourceNameGetter();

    /// <summary>
    /// The parameter is a direct table index, so an out-of-range value throws
    /// IndexOutOfRangeException.
    /// </summary>
    public static int GetIntConstant(int str)
    {
        return ConstantTable.Instance.Int32Values[str];
    }

    public static long GetLongConstant(int str)
    {
        return ConstantTable.Instance.Int64Values[str];
    }

    public static float GetFloatConstant(int str)
    {
        return ConstantTable.Instance.SingleValues[str];
    }

    public static double GetDoubleConstant(int str)
    {
        return ConstantTable.Instance.DoubleValues[str];
    }

    public static Array GetArray(byte[] cil)
    {
        return ConstantTable.DeserializeArray(cil);
    }

    /// <summary>
    /// Builds the resource name by XORing each character of a fixed string with one constant,
    /// working from the last character to the first.
    /// </summary>
    public static string GetResourceName()
    {
        char[] data = "392A46F7BDE33D".ToCharArray();
        for (int i = data.Length - 1; i >= 0; --i)
            data[i] = (char)(data[i] ^ 105);
        return new String(data);
    }
}
