using System;
using System.Collections.Generic;
using Kernel.Description;

namespace Kernel.Data
{
  public enum eObjectStatus
  {
    Insert,
    //Saved or loaded
    Stored
  }


  public class Link
  {
    public Link()
    {
      ObjectID = -1;
    }

    //ID of the linked object, -1 when there is none
    public long ObjectID { get; set; }
  }


  //Objects that Owner holds through a Folder RelationShip
  public class DMList
  {
    public DMList(DMObject aOwner, RelationShip aDescriptor)
    {
      Owner = aOwner;
      Descriptor = aDescriptor;
    }

    public DMObject Owner { get; private set; }
    public RelationShip Descriptor { get; private set; }
  }


  public class DMObject
  {
    private object[] fValues;
    private object[] fSourceValues;
    private Dictionary<RelationShip, Link> fLinks = new Dictionary<RelationShip, Link>();

    //aList: null when no list holds the object
    public DMObject(Entity aDescriptor, DMList aList)
    {
      Descriptor = aDescriptor;
      List = aList;
      Status = eObjectStatus.Insert;
      // Sized by the attributes at construction; an attribute added later has no slot here.
      fValues = new object[aDescriptor.Attributes.Count];
      fSourceValues = new object[aDescriptor.Attributes.Count];
    }

    public long ID { get; set; }
    public eObjectStatus Status { get; private set; }
    public Entity Descriptor { get; private set; }
    public DMList List { get; private set; }

    public DMObject Owner
    {
      // With List null this throws.
      get { return List.Owner; }
    }

    //aChanged: the value as changed since it was read, else as read from the database
    public object GetSourceValue(int aIndex, bool aChanged)
    {
      if (aChanged)
        return fValues[aIndex];
      return fSourceValues[aIndex];
    }

    public void SetValue(int aIndex, object aValue)
    {
      // Only the current value changes; GetSourceValue(i, false) keeps the old one until Stored.
      fValues[aIndex] = aValue;
    }

    //The database holds the values now
    internal void Stored()
    {
      // References are copied, so a BinaryData is shared between both arrays.
      Array.Copy(fValues, fSourceValues, fValues.Length);
      Status = eObjectStatus.Stored;
    }

    public Link GetLink(RelationShip aRelationShip)
    {
      Link vLink;
      // One Link per relationship, made on first request.
      if (!fLinks.TryGetValue(aRelationShip, out vLink))
      {
        vLink = new Link();
        fLinks.Add(aRelationShip, vLink);
      }
      return vLink;
    }
  }
}
