/*
 * Names a type and its assembly. Kind defaults to Class, and the Is* helpers compare against Kind,
 * so a subclass that overrides Kind changes their answers.
 */
using System;

internal class TypeReference : NamedItem {
  private AssemblyRef assembly;
  private string assemblyQualifiedName;
  public virtual Stage Kind { get { return Stage.Class; } }
  public bool IsClass { get { return Kind == Stage.Class; } }
  public bool IsArray { get { return Kind == Stage.Array; } }
  public bool IsValueType { get { return Kind == Stage.ValueType; } }
  public virtual AssemblyRef Assembly { get { return assembly; } set { assembly = value; } }
  public virtual String AssemblyQualifiedName {
    get {
      // Caches "name, assembly name" on the first read. Later changes to Name or Assembly do not
      // refresh the cache, and a null Assembly throws here.
      if (assemblyQualifiedName == null)
        assemblyQualifiedName = base.Name + ", " + Assembly.AssemblyName;
      return assemblyQualifiedName;
    }
  }

  public TypeReference(string name) : base(name) { }
}
