/*
 * xUnit tests for Access.Provider. xUnit builds a new instance for each test, and its constructor
 * defines an eight-attribute Item entity, connects a provider to a new temporary file, and creates
 * the DB_Info tables and an Item table through separate connections. Dispose disconnects and
 * deletes the file. Tests write through the provider and check the results by loading into a fresh
 * DMObject or by running raw SQL through Execute. Relationships, Condition and the extra attribute
 * are added to fItem inside single tests, so they affect only that test's instance.
 */
using System;
using System.Data.OleDb;
using System.IO;
using Kernel;
using Kernel.Data;
using Kernel.Description;
using Xunit;
using Attribute = Kernel.Description.Attribute;

namespace Tests
{
  //Access.Provider as the example joins it, on a new file with the project's DB_Info schema
  public class ProviderTests : IDisposable
  {
    private DataModel fModel = new DataModel();
    private Entity fItem;
    /// <summary>
    /// A GUID name gives each test its own file.
    /// </summary>
    private string fFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".mdb");
    private Access.Provider fProvider;

    public ProviderTests()
    {
      fItem = new Entity(fModel, "Item");
      new Attribute(fItem, "Name", "Name", typeof(string), true);
      new Attribute(fItem, "Note", "Note", typeof(string), false);
      new Attribute(fItem, "Age", "Age", typeof(int), false);
      new Attribute(fItem, "Height", "Height", typeof(double), false);
      new Attribute(fItem, "Active", "Active", typeof(bool), false);
      new Attribute(fItem, "Born", "Born", typeof(DateTime), false);
      new Attribute(fItem, "Duration", "Duration", typeof(TimeSpan), false);
      new Attribute(fItem, "Photo", "Photo", typeof(BinaryData), false);
      fProvider = new Access.Provider(new DataManager(fModel));
      fProvider.ConnectionString = "Data Source=" + fFile;
      fProvider.Connected = true;
      Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "DataProvider", "DB_Info.sql")));
      // Unlike Program's Person table, no column here is NOT NULL. Ref, F1 and F2 serve as the
      // relationship columns of later tests, and Kind serves the Condition test.
      Execute("CREATE TABLE Item (ID LONG PRIMARY KEY, Name TEXT(255), Note TEXT(255), Age LONG, Height DOUBLE, Active BIT, Born DATETIME, Duration LONG, Photo LONGBINARY, Ref LONG, F1 LONG, F2 LONG, Kind LONG)");
    }

    public void Dispose()
    {
      // The provider disconnects before its file is deleted.
      fProvider.Connected = false;
      File.Delete(fFile);
    }

    //Jet SQL on the file, as an Access user runs it
    private object Execute(string aSQL)
    {
      // Each call opens and closes its own connection. ExecuteScalar gives the first column of the
      // first row, so a NULL column comes back as DBNull.Value.
      OleDbConnection vConnection = new OleDbConnection();
      vConnection.ConnectionString = "Data Source=" + fFile;
      vConnection.Open();
      OleDbCommand vCommand = vConnection.CreateCommand();
      vCommand.CommandText = aSQL;
      object vResult = vCommand.ExecuteScalar();
      vConnection.Close();
      return vResult;
    }

    private DMObject NewItem(DMList aList)
    {
      // Note (index 1) is left unset, so a null string gets saved. The apostrophe in "O'Brien" has
      // to survive the round trip that InsertAndLoad checks.
      DMObject vObject = new DMObject(fItem, aList);
      vObject.ID = fProvider.GetNextID(vObject);
      vObject.SetValue(0, "O'Brien");
      vObject.SetValue(2, 42);
      vObject.SetValue(3, 1.75);
      vObject.SetValue(4, true);
      vObject.SetValue(5, new DateTime(2001, 2, 3, 4, 5, 6));
      vObject.SetValue(6, TimeSpan.FromSeconds(90));
      vObject.SetValue(7, new BinaryData(new byte[] { 1, 2, 3 }));
      fProvider.SaveData(vObject);
      return vObject;
    }

    private DMObject Load(long aID)
    {
      DMObject vObject = new DMObject(fItem, null);
      vObject.ID = aID;
      // A missing row fails the test here.
      Assert.True(fProvider.LoadData(vObject));
      return vObject;
    }

    [Fact]
    public void Connect()
    {
      Assert.True(fProvider.Connected);
      Access.Provider vProvider = new Access.Provider(new DataManager(fModel));
      // fFile is a file, not a folder, so this path cannot be opened, and the test expects
      // connecting to throw ProviderException.
      vProvider.ConnectionString = "Data Source=" + Path.Combine(fFile, "a.mdb");
      Assert.Throws<ProviderException>(delegate { vProvider.Connected = true; });
    }

    [Fact]
    public void NewIDs()
    {
      // On a new file, the first two calls are expected to return 1000000 and then 2000000, even
      // with a null object.
      Assert.Equal(1000000L, fProvider.GetNextID(null));
      Assert.Equal(2000000L, fProvider.GetNextID(null));
    }

    [Fact]
    public void InsertAndLoad()
    {
      DMObject vObject = NewItem(null);
      DMObject vRead = Load(vObject.ID);
      for (int i = 0; i < 7; i++)
        Assert.Equal(vObject.GetSourceValue(i, true), vRead.GetSourceValue(i, true));
      // BinaryData does not override Equals, so the photo is compared by its bytes, not with the
      // loop above.
      Assert.Equal(new byte[] { 1, 2, 3 }, (vRead.GetSourceValue(7, true) as BinaryData).GetArray());

      //Optional TimeSpan and binary attributes without a value
      DMObject vEmpty = new DMObject(fItem, null);
      // No GetNextID call is made, so this object is saved with ID 0. Indexes 6 and 7 stay null
      // and are expected back as null.
      vEmpty.SetValue(0, "Empty");
      fProvider.SaveData(vEmpty);
      vRead = Load(vEmpty.ID);
      Assert.Null(vRead.GetSourceValue(6, true));
      Assert.Null(vRead.GetSourceValue(7, true));
    }

    [Fact]
    public void Update()
    {
      DMObject vObject = NewItem(null);
      vObject.SetValue(0, "Changed");
      // This is a second save of an object whose Status is already Stored.
      fProvider.SaveData(vObject);
      Assert.Equal("Changed", Load(vObject.ID).GetSourceValue(0, true));
    }

    [Fact]
    public void Delete()
    {
      DMObject vObject = NewItem(null);
      fProvider.DeleteData(vObject);
      // LoadData on the same object is expected to find no row.
      Assert.False(fProvider.LoadData(vObject));
    }

    [Fact]
    public void Info()
    {
      fProvider.SaveInfo("Code", new MemoryStream(new byte[] { 1 }));
      // A second save under the same code is expected to replace the first, so {2, 3} is read
      // back.
      fProvider.SaveInfo("Code", new MemoryStream(new byte[] { 2, 3 }));
      MemoryStream vData = new MemoryStream();
      Assert.True(fProvider.LoadInfo("Code", vData));
      Assert.Equal(new byte[] { 2, 3 }, vData.ToArray());
      Assert.False(fProvider.LoadInfo("Unknown", new MemoryStream()));
    }

    [Fact]
    public void LinkIsWrittenAsLinkedID()
    {
      // The constructor adds vRef to fItem.inRS, which places its column in Item's table.
      RelationShip vRef = new RelationShip("Ref", "Ref", eRoleType.Link, fItem, fItem, false);
      DMObject vFirst = NewItem(null);
      DMObject vSecond = NewItem(null);
      vSecond.GetLink(vRef).ObjectID = vFirst.ID;
      // vSecond was first saved without a link. It is saved again with the link, while vFirst's
      // Ref stays NULL.
      fProvider.SaveData(vSecond);
      Assert.Equal(DBNull.Value, Execute("select Ref from Item where ID = " + vFirst.ID.ToString()));
      Assert.Equal(vFirst.ID, Convert.ToInt64(Execute("select Ref from Item where ID = " + vSecond.ID.ToString())));
    }

    [Fact]
    public void FolderColumnGetsOwnerOfOwnListWithEntity_1()
    {
      RelationShip vF1 = new RelationShip("F1", "F1", eRoleType.Folder, fItem, fItem, false);
      // vF2 has no Entity_1, and vOwner sits in a list with no owner under vF2. The expected
      // result is that vOwner gets neither column and vChild gets only F1, holding vOwner's ID.
      RelationShip vF2 = new RelationShip("F2", "F2", eRoleType.Folder, null, fItem, false);
      DMObject vOwner = NewItem(new DMList(null, vF2));
      DMObject vChild = NewItem(new DMList(vOwner, vF1));
      Assert.Equal(DBNull.Value, Execute("select coalesce(F1, F2) from Item where ID = " + vOwner.ID.ToString()));
      Assert.Equal(vOwner.ID, Convert.ToInt64(Execute("select F1 from Item where F2 is null and ID = " + vChild.ID.ToString())));
    }

    [Fact]
    public void ConditionIsWrittenOnInsertOnly()
    {
      // The "Kind=7" condition applies to this test's instance only.
      fItem.Condition = "Kind=7";
      DMObject vObject = NewItem(null);
      Assert.Equal(7L, Execute("select Kind from Item"));
      // After the column is reset by hand, saving again is expected to leave it at 0, so the
      // condition is written on insert only.
      Execute("update Item set Kind = 0");
      fProvider.SaveData(vObject);
      Assert.Equal(0L, Execute("select Kind from Item"));
    }

    [Fact]
    public void UnknownTypeIsRefused()
    {
      new Attribute(fItem, "Price", "Price", typeof(decimal), false);
      // Assert.Throws needs exactly Exception, not a subclass. The new decimal attribute at index
      // 8 is expected to make NewItem fail.
      Exception e = Assert.Throws<Exception>(delegate { NewItem(null); });
      Assert.Equal("Unknown data type", e.Message);
    }
  }
}
