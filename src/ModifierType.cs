/*
 * Defines pointer and by-reference types over an element type. Each appends its suffix, "*" or
 * "&", to the element's name, and in the assembly-qualified form adds the element's assembly name
 * after a comma.
 */
using System;

internal sealed class PointerType : ElementTypeBase
{
    public PointerType(TypeReference type) : base(type) { }

    public override Stage Kind
    {
        get { return Stage.Pointer; }
    }

    public override String Name
    {
        get
        {
            // For an element named Foo this gives Foo*. Suffixes stack, so a pointer to a pointer
            // to Foo gives Foo**.
            return base.Name + "*";
        }
    }

    public override string AssemblyQualifiedName
    {
        get
        {
            // Uses the element's plain name rather than its qualified name, so the assembly name
            // appears only once.
            return base.Name + "*, " + Assembly.AssemblyName;
        }
    }
}

internal sealed class ByRefType : ElementTypeBase
{
    public ByRefType(TypeReference type) : base(type) { }

    public override Stage Kind
    {
        get { return Stage.ByRef; }
    }

    public override String Name
    {
        get
        {
            return base.Name + "&";
        }
    }

    public override string AssemblyQualifiedName
    {
        get
        {
            return base.Name + "&, " + Assembly.AssemblyName;
        }
    }
}
