/*
 * Builds a Person model with seven stored attributes and a Boss link from Person to Person. It
 * connects an Access.Provider to the file named by the first argument and creates the tables if
 * that file was missing. Each further argument becomes a saved person. The first person is then
 * changed and saved again, and every person is read back and printed. The last is deleted and
 * looked up again, and an info entry is written and read back. The exit code is 2 for too few
 * arguments, 1 for a failed connection and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Text;
using Kernel;
using Kernel.Data;
using Kernel.Description;
using Attribute = Kernel.Description.Attribute;

namespace Example
{
  //The host program's part: a model, a DataManager and Access.Provider, and every job of the provider
  public class Program
  {
    public static int Main(string[] aArgs)
    {
      // A file and at least one name are needed, because vObjects[0] is used below.
      if (aArgs.Length < 2)
      {
        Console.WriteLine("Usage: FILE NAME...");
        return 2;
      }

      DataModel vModel = new DataModel();
      Entity vPerson = new Entity(vModel, "Person");
      new Attribute(vPerson, "Name", "Name", typeof(string), true);
      new Attribute(vPerson, "Age", "Age", typeof(int), false);
      new Attribute(vPerson, "Height", "Height", typeof(double), false);
      new Attribute(vPerson, "Active", "Active", typeof(bool), false);
      new Attribute(vPerson, "Born", "Born", typeof(DateTime), false);
      new Attribute(vPerson, "Duration", "Duration", typeof(TimeSpan), false);
      new Attribute(vPerson, "Photo", "Photo", typeof(BinaryData), false);
      RelationShip vBoss = new RelationShip("Boss", "Boss", eRoleType.Link, vPerson, vPerson, false);

      Access.Provider vProvider = new Access.Provider(new DataManager(vModel));
      // This is taken before connecting, so the tables below are created only for a file that was
      // missing at this point.
      bool vNew = !File.Exists(aArgs[0]);
      vProvider.ConnectionString = "Data Source=" + aArgs[0];
      try
      {
        vProvider.Connected = true;
      }
      catch (ProviderException e)
      {
        Console.WriteLine(e.Message);
        return 1;
      }

      if (vNew)
      {
        //As an Access user makes the .mdb
        OleDbConnection vConnection = new OleDbConnection();
        vConnection.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + aArgs[0];
        vConnection.Open();
        OleDbCommand vCommand = vConnection.CreateCommand();
        vCommand.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "DataProvider", "DB_Info.sql"));
        vCommand.ExecuteNonQuery();
        // The columns carry the attributes' Column names, and Boss holds the linked person's ID.
        vCommand.CommandText = "CREATE TABLE Person (ID LONG NOT NULL PRIMARY KEY, Name TEXT(255) NOT NULL, Age LONG, Height DOUBLE, Active BIT, Born DATETIME, Duration LONG, Photo LONGBINARY, Boss LONG)";
        vCommand.ExecuteNonQuery();
        vConnection.Close();
      }

      List<DMObject> vObjects = new List<DMObject>();
      for (int i = 1; i < aArgs.Length; i++)
      {
        DMObject vObject = new DMObject(vPerson, null);
        vObject.ID = vProvider.GetNextID(vObject);
        // Each index is the attribute's Index, which is its order of creation. For the argument
        // "Ann" at i = 1, the values are Age 3, Height 1.5 + 3 / 10.0 = 1.8, Active true, Born
        // 2000-01-04, Duration 3 minutes and Photo the three UTF-8 bytes.
        vObject.SetValue(0, aArgs[i]);
        vObject.SetValue(1, aArgs[i].Length);
        vObject.SetValue(2, 1.5 + aArgs[i].Length / 10.0);
        vObject.SetValue(3, i % 2 == 1);
        vObject.SetValue(4, new DateTime(2000, 1, 1).AddDays(aArgs[i].Length));
        vObject.SetValue(5, TimeSpan.FromMinutes(aArgs[i].Length));
        vObject.SetValue(6, new BinaryData(Encoding.UTF8.GetBytes(aArgs[i])));
        // The first person keeps a link of -1, and every later one names the first as Boss.
        if (vObjects.Count > 0)
          vObject.GetLink(vBoss).ObjectID = vObjects[0].ID;
        vProvider.SaveData(vObject);
        vObjects.Add(vObject);
      }

      // vObjects[0] was marked Stored by its first SaveData, so this is a second save for the same
      // ID.
      vObjects[0].SetValue(0, aArgs[1] + " (changed)");
      vObjects[0].SetValue(1, 100);
      vProvider.SaveData(vObjects[0]);

      foreach (DMObject vObject in vObjects)
      {
        // A fresh object carries only the ID, so every printed value comes from LoadData.
        DMObject vRead = new DMObject(vPerson, null);
        vRead.ID = vObject.ID;
        vProvider.LoadData(vRead);
        string vLine = "ID " + vRead.ID.ToString();
        foreach (Attribute vD in vPerson.Attributes)
        {
          // Passing false asks for the source values, which the Stored call inside LoadData copied
          // from what was read.
          object vValue = vRead.GetSourceValue(vD.Index, false);
          if (vValue is BinaryData)
            vValue = Encoding.UTF8.GetString((vValue as BinaryData).GetArray());
          vLine += String.Format(CultureInfo.InvariantCulture, ", {0}={1}", new object[] { vD.Code, vValue });
        }
        Console.WriteLine(vLine);
      }

      // The delete goes through a fresh object that carries only the ID, and the LoadData below
      // reports whether the row still exists.
      DMObject vLast = new DMObject(vPerson, null);
      vLast.ID = vObjects[vObjects.Count - 1].ID;
      vProvider.DeleteData(vLast);
      Console.WriteLine("ID {0} found after delete: {1}", vLast.ID, vProvider.LoadData(vLast));

      vProvider.SaveInfo("Names", new MemoryStream(Encoding.UTF8.GetBytes(String.Join(", ", aArgs, 1, aArgs.Length - 1))));
      MemoryStream vInfo = new MemoryStream();
      bool vFound = vProvider.LoadInfo("Names", vInfo);
      Console.WriteLine("Info Names found: {0}: {1}", vFound, Encoding.UTF8.GetString(vInfo.ToArray()));
      Console.WriteLine("Info Unknown found: {0}", vProvider.LoadInfo("Unknown", new MemoryStream()));

      vProvider.Connected = false;
      return 0;
    }
  }
}
