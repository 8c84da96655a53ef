/// <summary>
/// Holds a mutable assembly name that type references read when they build assembly-qualified
/// names.
/// </summary>
internal class AssemblyRef
{
    private string name;

    public string AssemblyName
    {
        get { return name; }
        set { name = value; }
    }

    public AssemblyRef(string name)
    {
        this.name = name;
    }
}
