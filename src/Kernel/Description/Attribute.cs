/*
 * Describes one attribute and registers itself with its entity on construction.
 */
using System;

namespace Kernel.Description
{
  public class Attribute
  {
    //aColumn = "": not stored
    public Attribute(Entity aEntity, string aCode, string aColumn, Type aValueType, bool aMandatoty)
    {
      Code = aCode;
      Column = aColumn;
      ValueType = aValueType;
      Mandatoty = aMandatoty;
      // Index is read before Add, so the first attribute gets 0 and the second 1, which matches
      // the value slots in DMObject.
      Index = aEntity.Attributes.Count;
      aEntity.Attributes.Add(this);
    }

    public string Code { get; private set; }
    public string Column { get; private set; }
    public Type ValueType { get; private set; }
    public bool Mandatoty { get; private set; }
    //Position in its entity's Attributes
    public int Index { get; private set; }
  }
}
