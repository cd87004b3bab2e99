namespace Kernel.Description
{
  public class DataModel
  {
    public DataModel()
    {
      // Empty by default, so full table names equal TableName.
      Prefix = string.Empty;
    }

    //Prefix of every table name
    public string Prefix { get; set; }
  }
}
