/*
 * Base class for data providers. Its public members hand connection, save, delete, ID and info
 * work to the abstract methods that a subclass implements. LoadData is written here and reads
 * through the subclass's fCommand and GetValue. SaveData and LoadData both end with Stored, so
 * afterwards the object's source values equal its current values. fCommand must be set before
 * LoadData is called.
 */
using System;
using System.Data.Common;
using System.IO;

namespace Kernel.Data
{
  //Base of the data providers: the public entry points hand on to what a provider overrides
  public abstract class CustomProvider
  {
    protected DbConnection fConnection;
    protected DbCommand fCommand;
    protected DbDataReader fReader;
    private DataManager fOwner;

    public CustomProvider(DataManager aOwner)
    {
      fOwner = aOwner;
    }

    public DataManager Owner
    {
      get { return fOwner; }
    }

    protected abstract void SetConnectionString(string aValue);
    protected abstract bool GetConnected();
    protected abstract void SetConnected(bool aValue);
    //Value of column aIndex of the current row of fReader
    protected abstract object GetValue(int aIndex, Type aType);
    protected abstract void InternalSaveData(DMObject aObject);
    protected abstract void InternalDeleteData(DMObject aObject);
    public abstract long GetNextID(DMObject aObject);
    protected abstract bool GetInfo(string aCode, Stream aData);
    protected abstract void SetInfo(string aCode, Stream aData);

    public string ConnectionString
    {
      get { return fConnection.ConnectionString; }
      set { SetConnectionString(value); }
    }

    public bool Connected
    {
      get { return GetConnected(); }
      set { SetConnected(value); }
    }

    public void SaveData(DMObject aObject)
    {
      InternalSaveData(aObject);
      // This is reached only when InternalSaveData does not throw, so a failed save leaves Status
      // and the source values unchanged.
      aObject.Stored();
    }

    public void DeleteData(DMObject aObject)
    {
      InternalDeleteData(aObject);
    }

    //Reads the stored attributes of the object's row; false when there is no such row
    public bool LoadData(DMObject aObject)
    {
      // ID comes first, so stored attributes start at reader column 1, and attributes with an
      // empty Column are left out.
      string vColumns = "ID";
      foreach (Kernel.Description.Attribute vD in aObject.Descriptor.Attributes)
      {
        if (vD.Column != string.Empty)
          vColumns += ", [" + vD.Column + "]";
      }

      fCommand.Parameters.Clear();
      // For Person this gives "select ID, [Name], [Age], ..., [Photo] from Person where ID = 5"
      // when the ID is 5.
      fCommand.CommandText = String.Format("select {0} from {1} where ID = {2}", new object[] { vColumns, aObject.Descriptor.FullTableName, aObject.ID.ToString() });
      fReader = fCommand.ExecuteReader();
      try
      {
        // With no row, the method returns false and leaves the object untouched, and the finally
        // block still closes the reader.
        if (!fReader.Read())
          return false;

        int vIndex = 1;
        foreach (Kernel.Description.Attribute vD in aObject.Descriptor.Attributes)
        {
          if (vD.Column != string.Empty)
          {
            object vValue = GetValue(vIndex, vD.ValueType);
            // Binary columns arrive as byte[] and are wrapped so they match the BinaryData
            // attribute type.
            if (vValue is byte[])
              vValue = new BinaryData((byte[])vValue);
            aObject.SetValue(vD.Index, vValue);
            // Only stored attributes advance vIndex, which keeps it in step with the select list.
            vIndex++;
          }
        }
        aObject.Stored();
        return true;
      }
      finally
      {
        fReader.Close();
        fReader.Dispose();
      }
    }

    public bool LoadInfo(string aCode, Stream aData)
    {
      return GetInfo(aCode, aData);
    }

    public void SaveInfo(string aCode, Stream aData)
    {
      SetInfo(aCode, aData);
    }
  }
}
