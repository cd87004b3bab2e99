/*
 * Describes an entity stored in one table, holding its attributes, the relationships whose columns
 * lie in its table, and a condition for inserts.
 */
using System.Collections.Generic;

namespace Kernel.Description
{
  public class Entity
  {
    public Entity(DataModel aModel, string aTableName)
    {
      Model = aModel;
      TableName = aTableName;
      Attributes = new List<Attribute>();
      inRS = new List<RelationShip>();
      Condition = string.Empty;
    }

    public DataModel Model { get; private set; }
    public string TableName { get; private set; }
    public List<Attribute> Attributes { get; private set; }
    //RelationShips whose column stands in this entity's table
    public List<RelationShip> inRS { get; private set; }
    //"Column=Value;..." pairs written on insert
    public string Condition { get; set; }

    public string FullTableName
    {
      // With the model's starting empty Prefix and the table "Person", this gives "Person".
      get { return Model.Prefix + TableName; }
    }
  }
}
