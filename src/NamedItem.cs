/*
 * Holds a settable name and a public Parent reference. Subclasses may override Name to derive it
 * instead of storing it.
 */
using System;

internal class NamedItem {
  private String name;
  public TypeReference Parent;
  public virtual string Name {
    get { return name; }
    set { name = value; }
  }

  public NamedItem(string name) {
    this.name = name;
  }
}
