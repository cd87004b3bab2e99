/*
 * Reads and writes data-manager objects in a Jet (Access) database over OLE DB, as a
 * CustomProvider. One connection and one reusable command are created up front, and every
 * operation reuses them by setting new command text and parameters. Saving builds an INSERT or
 * UPDATE from the object's descriptor attributes and incoming relationships, while GetValue turns
 * reader columns back into the attribute types. New IDs come from a scratch New_ID autoincrement
 * table, which is created on first use. Binary blobs are kept by code in a prefixed DB_Info table.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Kernel;
using Kernel.Data;
using Kernel.Description;
using System.Data.OleDb;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Data;

namespace Access
{
  //Класс OleDbConnection инкапсулирует соединения к базе данных. 
  //Он использует два вспомогательных класса - OleDbCommand и OleDbDataReader. 
  //Класс OleDbCommand представляет собой структуру T-SQL команды или хранимой процедуры. 
  public class Provider : CustomProvider
  {
    /// <summary>
    /// The connection starts without a connection string, which SetConnectionString supplies later;
    /// the command is bound to this connection once and reused by every method.
    /// </summary>
    public Provider(DataManager aOwner)
      : base(aOwner)
    {
      fConnection = new OleDbConnection();
      fCommand = fConnection.CreateCommand();
    }


    /// <summary>
    /// Brackets let Jet SQL accept column names with spaces or reserved words, e.g. Name becomes
    /// [Name].
    /// </summary>
    private string GetFN(string aColumn)
    {
      return "[" + aColumn + "]";
    }


    //Перевести значения в строку для секции Value Insert/Update
    private string ValueToStr(Type aType, object aValue)
    {
      //Null
      if (aValue == null) return "Null";

      // Numbers use the invariant culture so 1.5 stays "1.5" and not "1,5"; strings are quoted
      // with single quotes doubled, so O'Brien gives 'O''Brien'; every other type becomes the null
      // literal.
      switch (Type.GetTypeCode(aType))
      {
        case TypeCode.Byte:
        case TypeCode.Int16:
        case TypeCode.Int32:
        case TypeCode.Int64:
        case TypeCode.Double:
          {
            return (aValue as IConvertible).ToString(CultureInfo.InvariantCulture);
          }
        case TypeCode.String:
          {
            return "'" + aValue.ToString().Replace("'", "''") + "'";
          }
        //? Date поддерживается не во всех провайдерах
        default:
          return "null";
      }
    }



    protected override void SetConnectionString(string aValue)
    {
      // The given string is parsed first, then its Provider key is overwritten, so any provider
      // named by the caller is replaced by Jet 4.0 while the other keys are kept.
      OleDbConnectionStringBuilder sb = new OleDbConnectionStringBuilder(aValue);
      sb["Provider"] = "Microsoft.Jet.OLEDB.4.0";
      fConnection.ConnectionString = sb.ConnectionString;
    }


    protected override bool GetConnected()
    {
      return (fConnection.State == ConnectionState.Open);
    }
    protected override void SetConnected(bool aValue)
    {
      if (aValue)
      {
        try
        {
          fConnection.Open();
        }
        catch (Exception e)
        {
          // Open failures are rethrown as ProviderException carrying only the original message.
          throw new ProviderException(e.Message);
        }
      }
      else fConnection.Close();
    }


    protected override object GetValue(int aIndex, System.Type aType)
    {
      // The value comes from the current row of fReader, so a reader must already be positioned by
      // Read; DBNull maps to null.
      if (fReader.IsDBNull(aIndex)) return null;

      #region storeages with 
      // Convert lets a column stored in one numeric form be read as another attribute type, e.g. a
      // stored Double 3.0 read as Int32 gives 3.
      switch (Type.GetTypeCode(aType))
      //storeages who can get few values: Bool, int, long, double, string
      {
        case TypeCode.Byte:
          {
            return Convert.ToByte(fReader.GetValue(aIndex));
          }
        case TypeCode.Int16:
          {
            return Convert.ToInt16(fReader.GetValue(aIndex));
          }
        case TypeCode.Int32:
          {
            return Convert.ToInt32(fReader.GetValue(aIndex));
          }
        case TypeCode.Int64:
          {
            return Convert.ToInt64(fReader.GetValue(aIndex));
          }
        case TypeCode.String:
          {
            object o = fReader.GetValue(aIndex);
            // Text may come back as a byte array, which is then decoded as UTF-16.
            if (o is string)
              return o;
            else
              return Encoding.Unicode.GetString((byte[])o);
          }
        case TypeCode.Double:
          {
            return Convert.ToDouble(fReader.GetValue(aIndex));
          }
        case TypeCode.Boolean:
          {
            return Convert.ToBoolean(fReader.GetValue(aIndex));
          }
        case TypeCode.DateTime:
          {
            return fReader.GetDateTime(aIndex);
          }
      }
      #endregion

      #region storeages with 1 value as String
      //storeage with 1 value as TimeSpan

      if (aType.IsSubclassOf(typeof(BinaryData)) || aType.Equals(typeof(BinaryData)))
      {
        // Binary columns are returned as the raw reader value without conversion.
        return fReader.GetValue(aIndex);
      }


      if (aType.Equals(typeof(System.TimeSpan)))
      {
        // TimeSpan is stored as a number of seconds, so 90 becomes 1 minute 30 seconds, matching
        // how AddParameter writes it.
        return System.TimeSpan.FromSeconds(Convert.ToDouble(fReader.GetValue(aIndex)));
      }
      #endregion

      //Неизвестный тип
      return null;
    }


    private void AddParameter(string aCode, OleDbType aType, bool aNullable, object aValue)
    {
      // OLE DB binds parameters by position, not by name, so the order of these calls must match
      // the order of the @ placeholders in the SQL text. A null value is sent as DBNull.
      OleDbParameter P = (fCommand as OleDbCommand).Parameters.Add("@" + aCode, aType);
      P.Value = aValue;
      if (P.Value == null)
        P.Value = System.DBNull.Value;
      P.IsNullable = aNullable;
    }


    private void AddParameter(string aCode, bool aNullable, int aSize, ref byte[] aValue)
    {
      // The binary parameter size is the array length, or 0 for a null array.
      OleDbParameter P = (fCommand as OleDbCommand).Parameters.Add("@" + aCode, OleDbType.VarBinary, aSize);
      P.Value = aValue;
      if (P.Value == null)
        P.Value = System.DBNull.Value;
      P.IsNullable = aNullable;
    }

    /// <summary>
    /// Добавляет параметр-значение.
    /// </summary>
    private void AddParameter(Kernel.Data.DMObject aObject, Kernel.Description.Attribute aAttribute)
    {
      // All integer types and Double are bound as OleDbType.Double, and the value is the object's
      // source value for that attribute.
      switch (Type.GetTypeCode(aAttribute.ValueType))
      {
        case TypeCode.Byte:
        case TypeCode.Int16:
        case TypeCode.Int32:
        case TypeCode.Int64:
        case TypeCode.Double:
          AddParameter(aAttribute.Code, OleDbType.Double, !aAttribute.Mandatoty, aObject.GetSourceValue(aAttribute.Index, true));
          break;
        case TypeCode.String:
          AddParameter(aAttribute.Code, OleDbType.VarChar, !aAttribute.Mandatoty, aObject.GetSourceValue(aAttribute.Index, true));
          break;
        case TypeCode.DateTime:
          AddParameter(aAttribute.Code, OleDbType.Date, !aAttribute.Mandatoty, aObject.GetSourceValue(aAttribute.Index, true));
          break;
        case TypeCode.Boolean:
          AddParameter(aAttribute.Code, OleDbType.Boolean, !aAttribute.Mandatoty, aObject.GetSourceValue(aAttribute.Index, true));
          break;
        default:
          if (aAttribute.ValueType.Equals(typeof(System.TimeSpan)))
          {
            // A TimeSpan is sent as its total seconds, e.g. 1 minute 30 seconds sends 90; no value
            // sends NULL.
            TimeSpan? vTime = (TimeSpan?)aObject.GetSourceValue(aAttribute.Index, true);
            AddParameter(aAttribute.Code, OleDbType.Integer, !aAttribute.Mandatoty, vTime.HasValue ? (object)vTime.Value.TotalSeconds : null);
          }
          else if (aAttribute.ValueType.Equals(typeof(BinaryData)) || aAttribute.ValueType.IsSubclassOf(typeof(BinaryData)))
          {
            // A null BinaryData or a null array gives a NULL parameter of size 0.
            BinaryData vData = aObject.GetSourceValue(aAttribute.Index, true) as BinaryData;
            byte[] a = vData == null ? null : vData.GetArray();
            AddParameter(aAttribute.Code, !aAttribute.Mandatoty, a == null ? 0 : a.Length, ref a);

          }
          else
            throw new System.Exception("Unknown data type");
         break;
      }
    }

    protected override void InternalSaveData(Kernel.Data.DMObject aObject)
    {
      string SQLStr = string.Empty;
      object owner;

      // Parameters left from an earlier command are cleared so that the positional binding starts
      // at this statement's first placeholder.
      fCommand.Parameters.Clear();
      if (aObject.Status == eObjectStatus.Insert)
      {
        string vColumns = "[ID]";
        string vValues = "@ID";

        (fCommand as OleDbCommand).Parameters.Add("@ID", OleDbType.Double).Value = aObject.ID;

        #region Attributes
        foreach (Kernel.Description.Attribute vD in aObject.Descriptor.Attributes)
        {
          // Attributes without a column are not stored and get neither a placeholder nor a
          // parameter.
          if (vD.Column != string.Empty)
          {
            vColumns += ", " + GetFN(vD.Column);
            vValues += ", @" + vD.Code;
            AddParameter(aObject, vD);
          }
        }
        #endregion

        #region RelationShips
        foreach (Kernel.Description.RelationShip vD in aObject.Descriptor.inRS)
        {
          if (vD.Column != string.Empty)
          {
            if (vD.RoleType == eRoleType.Folder)
            {
              // A Folder relationship is written only when it is the descriptor of the list
              // holding the object and it has an Entity_1; its value is the owner's ID.
              if (vD == aObject.List.Descriptor && vD.Entity_1 != null)
              {
                vColumns += ", " + GetFN(vD.Column);
                vValues += ", @" + vD.Code;

                AddParameter(vD.Code, OleDbType.Double, !vD.MandForEnt2, aObject.Owner.ID);
              }
            }
            else
            {
              vColumns += ", " + GetFN(vD.Column);
              vValues += ", @" + vD.Code;

              owner = aObject.GetLink(vD).ObjectID;
              // A link ObjectID of -1 means no linked object and is stored as NULL.
              if ((long)owner == -1L)
                owner = null;

              AddParameter(vD.Code, OleDbType.Double, !vD.MandForEnt2, owner);
            }
          }
        }
        #endregion

        #region Другие условия
        if (aObject.Descriptor.Condition != string.Empty)
        {
          // Condition is parsed as key=value pairs in connection-string syntax. Each key is added
          // as a column and each value is inserted literally, not as a parameter. For example,
          // Kind=3 adds column Kind with value 3.
          DbConnectionStringBuilder sb = new DbConnectionStringBuilder();
          sb.ConnectionString = aObject.Descriptor.Condition;
          foreach (KeyValuePair<string, object> pair in sb)
          {
            vColumns += ", " + pair.Key;
            vValues += ", " + pair.Value;
          }
        }
        #endregion

        SQLStr = String.Format("Insert into {0} ({1}) values({2})", new object[] { aObject.Descriptor.FullTableName, vColumns, vValues });
      }
      else
      {
        #region Attributes
        foreach (Kernel.Description.Attribute vD in aObject.Descriptor.Attributes)
        {
          if (vD.Column != string.Empty)
          {
            // A separator is added only once a previous clause exists, so the list never starts
            // with a comma.
            if (SQLStr != string.Empty) SQLStr += ", ";

            SQLStr += String.Format("{0} = @{1}", new object[] { GetFN(vD.Column), vD.Code });
            AddParameter(aObject, vD);

          }

        }
        #endregion

        #region RelationShips
        foreach (Kernel.Description.RelationShip vD in aObject.Descriptor.inRS)
        {
          if (vD.Column != string.Empty)
          {
            if (vD.RoleType == eRoleType.Folder)
            {
              if (vD == aObject.List.Descriptor && vD.Entity_1 != null)
              {
                if (SQLStr != string.Empty) SQLStr += ", ";
                SQLStr += String.Format("{0} = @{1}", new object[] { GetFN(vD.Column), vD.Code });
                AddParameter(vD.Code, OleDbType.Double, !vD.MandForEnt2, aObject.Owner.ID);
              }
            }
            else
            {
              if (SQLStr != string.Empty) SQLStr += ", ";

              owner = aObject.GetLink(vD).ObjectID;
              if ((long)owner == -1L)
                owner = null;


              SQLStr += String.Format("{0} = @{1}", new object[] { GetFN(vD.Column), vD.Code });
              AddParameter(vD.Code, OleDbType.Double, !vD.MandForEnt2, owner);
            }
          }
        }

        #endregion

        // Attribute and relationship assignments become the SET list, and the ID is placed in the
        // WHERE clause as literal text. Condition pairs are not applied on update.
        SQLStr = String.Format("Update {0} set {1} where ID = {2} ", new object[] { aObject.Descriptor.FullTableName, SQLStr, aObject.ID.ToString() });
      }

      fCommand.CommandText = SQLStr;

      fCommand.ExecuteNonQuery();
      return;
    }

    protected override void InternalDeleteData(Kernel.Data.DMObject aObject)
    {
      try
      {
        // Rows are matched by ID, which is written into the SQL text.
        fCommand.CommandText = String.Format("Delete from {0} where ID = {1}", new object[] { aObject.Descriptor.FullTableName, aObject.ID.ToString() });
        fCommand.ExecuteNonQuery();

      }
      catch
      {
        throw;
      }
    }

    public override long GetNextID(Kernel.Data.DMObject aObject)
    {
      long res;
      //Глюк в Access - если не вставились записи - то фиксировать и забывать нельзя(0)
      try
      {
        // A dummy row makes Jet generate the next autoincrement value; Temp is NOT NULL, so an
        // empty string is inserted.
        fCommand.CommandText = "Insert Into New_ID ([Temp]) values(\"\")";
        fCommand.ExecuteNonQuery();
      }
      catch (OleDbException e)
      {

        if (e.Errors.Count > 0)
        {
          // When the first error has this SQLState, the New_ID table is taken to be missing. The
          // table is created and the method calls itself again to insert the row.
          if (e.Errors[0].SQLState.Equals("3192"))
          {
            //Eсли впервые то создать new_id и еще разок 
            fCommand.CommandText = "Create table New_ID(ID  AUTOINCREMENT   not null, Temp  TEXT not null);";
            fCommand.ExecuteNonQuery();
            return GetNextID(aObject);
          }
        };
        throw;
      }


      // @@identity returns the last autoincrement value generated on this connection.
      fCommand.CommandText = "select @@identity from new_id";
      fReader = fCommand.ExecuteReader();
      res = -1;
      if (fReader.Read())
      {
        // The value is read with GetInt32, so the counter is handled as a 32-bit integer before
        // scaling.
        res = fReader.GetInt32(0);
      }
      else
      {
        throw new Exception("Can't generate new ID");
      }

      fReader.Close();
      fReader.Dispose();

      // The scratch rows are deleted, so New_ID stays empty between calls.
      fCommand.CommandText = "delete from New_ID";
      fCommand.ExecuteNonQuery();
      // The counter is multiplied by one million, e.g. identity 7 gives ID 7000000.
      return res * 1000000;
    }


    #region Work with DBInfo
    protected override bool GetInfo(string aCode, Stream aData)
    {
      byte[] b;

      fCommand.Parameters.Clear();
      // The table name starts with the data model prefix, e.g. prefix X_ gives X_DB_Info.
      fCommand.CommandText = string.Format(
        "select Value_Binary from {0}DB_Info Where Code = @Code", base.Owner.DataModel.Prefix
        );
      (fCommand as OleDbCommand).Parameters.Add("@Code", OleDbType.VarChar).Value = aCode ?? string.Empty;
      fReader = fCommand.ExecuteReader();
      try
      {
        if (fReader.Read())
        {
          // GetBytes with a null buffer returns the field length, which sizes the array; a second
          // call fills it.
          b = new byte[fReader.GetBytes(0, 0, null, 0, 0)];
          fReader.GetBytes(0, 0, b, 0, b.Length);
          aData.Write(b, 0, b.Length);
          // Returns true and writes the blob to the stream when a row for the code exists; returns
          // false and writes nothing otherwise.
          return true;
        }
        else
          return false;
      }
      finally
      {
        // The reader is closed in finally so the shared command can be used again even if reading
        // fails.
        fReader.Close();
        fReader.Dispose();
      }
    }
    protected override void SetInfo(string aCode, Stream aData)
    {
      fCommand.Parameters.Clear();
      // Any existing row for the code is deleted first, so the insert below replaces it and leaves
      // one row per code.
      fCommand.CommandText = string.Format("Delete from {0}DB_Info where Code = @Code", base.Owner.DataModel.Prefix);
      (fCommand as OleDbCommand).Parameters.Add("@Code", OleDbType.VarChar).Value = aCode ?? string.Empty;
      fCommand.ExecuteNonQuery();
      fCommand.Parameters.Clear();


      fCommand.CommandText = string.Format("Insert into {0}DB_Info (Code, Value_Binary) Values(@Code, @BValue)", base.Owner.DataModel.Prefix);
      (fCommand as OleDbCommand).Parameters.Add("@Code", OleDbType.VarChar).Value = aCode;
      // The buffer is sized from the stream's Length and filled by a single Read call.
      byte[] b = new byte[aData.Length];
      aData.Read(b, 0, b.Length);
      (fCommand as OleDbCommand).Parameters.Add("@BValue", OleDbType.VarBinary, b.Length).Value = b;
      fCommand.ExecuteNonQuery();
    }
    #endregion
  }

}
