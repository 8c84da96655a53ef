/*
 * Describes an array type over an element type reference. Its name is the element's name plus a
 * bracket suffix with one comma per extra dimension, and its assembly-qualified form also adds the
 * element's assembly name.
 */
using System;

internal sealed class ArrayType : ElementTypeBase
{
    private int rank;

    public int Rank
    {
        get { return rank; }
    }

    public ArrayType(TypeReference elementType, int rank) : base(elementType)
    {
        this.rank = rank;
    }

    public override Stage Kind
    {
        get { return Stage.Array; }
    }

    public override string Name
    {
        get
        {
            return base.Name + GenerateRanks();
        }
    }

    public override string AssemblyQualifiedName
    {
        get
        {
            return base.Name + GenerateRanks() + ", " + Assembly.AssemblyName;
        }
    }

    /// <summary>
    /// Writes rank minus one commas between the brackets, so rank 1 gives "[]" and rank 3 gives
    /// "[,,]". A rank of zero or less also gives "[]".
    /// </summary>
    private String GenerateRanks()
    {
        int i;
        System.Text.StringBuilder ranks = new System.Text.StringBuilder();
        ranks.Append("[");
        for (i = 0; i < rank - 1; i++)
        {
            ranks.Append(",");
        }
        ranks.Append("]");
        return ranks.ToString();
    }
}
