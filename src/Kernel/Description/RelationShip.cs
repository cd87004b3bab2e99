namespace Kernel.Description
{
  public enum eRoleType
  {
    Link,
    //Entity_1 holds objects of Entity_2 in a list
    Folder
  }


  public class RelationShip
  {
    //The column stands in aEntity_2's table; aColumn = "": not stored
    public RelationShip(string aCode, string aColumn, eRoleType aRoleType, Entity aEntity_1, Entity aEntity_2, bool aMandForEnt2)
    {
      Code = aCode;
      Column = aColumn;
      RoleType = aRoleType;
      Entity_1 = aEntity_1;
      MandForEnt2 = aMandForEnt2;
      // Only Entity_2 learns of the relationship, and it is not kept here; Entity_1 may be null,
      // aEntity_2 must not be.
      aEntity_2.inRS.Add(this);
    }

    public string Code { get; private set; }
    public string Column { get; private set; }
    public eRoleType RoleType { get; private set; }
    public Entity Entity_1 { get; private set; }
    public bool MandForEnt2 { get; private set; }
  }
}
