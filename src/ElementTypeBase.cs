/*
 * Base for types that wrap another type reference. The name, assembly-qualified name and assembly
 * all come from the wrapped element, and setting the assembly writes through to the element.
 * Setting Name throws NotSupportedException.
 */
using System;

internal abstract class ElementTypeBase : TypeReference
{
    private TypeReference elementType;

    public TypeReference ElementType
    {
        get { return elementType;}
    }

    public override string Name
    {
        get
        {
            return ElementType.Name;
        }
        set
        {
            throw new NotSupportedException();
        }
    }

    public override string AssemblyQualifiedName
    {
        get
        {
            return ElementType.AssemblyQualifiedName;
        }
    }

    public override AssemblyRef Assembly
    {
        get
        {
            return ElementType.Assembly;
        }
        set
        {
            ElementType.Assembly = value;
        }
    }

    /// <summary>
    /// An empty name is passed to the base because this class's Name getter reads from the element
    /// type instead.
    /// </summary>
    internal ElementTypeBase(TypeReference elementType) : base(string.Empty)
    {
        this.elementType = elementType;
    }
}
