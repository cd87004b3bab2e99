// Stand-in for System.Data.OleDb with the Jet 4.0 provider, which runs on Windows only.
// It hands the Jet SQL that Access.Provider sends on to a SQLite file through Microsoft.Data.Sqlite:
// the connection string's Data Source is that file, made when it is missing.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
  //Each type is stored as SQLite's storage type
  public enum OleDbType
  {
    /// <summary>
    /// Here Date equals VarChar and Boolean equals Integer, because each member takes its SQLite
    /// storage type; in System.Data.OleDb these are all distinct values.
    /// </summary>
    Double = SqliteType.Real,
    VarChar = SqliteType.Text,
    Date = SqliteType.Text,
    Boolean = SqliteType.Integer,
    Integer = SqliteType.Integer,
    VarBinary = SqliteType.Blob
  }


  public class OleDbConnectionStringBuilder : DbConnectionStringBuilder
  {
    public OleDbConnectionStringBuilder(string aConnectionString)
    {
      ConnectionString = aConnectionString;
    }
  }


  public class OleDbConnection : SqliteConnection
  {
    private string fConnectionString;

    public override string ConnectionString
    {
      get { return fConnectionString; }
      set
      {
        // Only Data Source is passed on, and the Provider keyword, which the real OleDbConnection
        // needs, is ignored here.
        fConnectionString = value;
        object vFile;
        new OleDbConnectionStringBuilder(value).TryGetValue("Data Source", out vFile);
        SqliteConnectionStringBuilder vSqlite = new SqliteConnectionStringBuilder();
        vSqlite.DataSource = Convert.ToString(vFile);
        base.ConnectionString = vSqlite.ConnectionString;
      }
    }

    public override OleDbCommand CreateCommand()
    {
      OleDbCommand vCommand = new OleDbCommand();
      vCommand.Connection = this;
      return vCommand;
    }
  }


  public class OleDbCommand : SqliteCommand
  {
    //Jet SQL: "string" literals, AUTOINCREMENT columns and @@identity
    private static readonly Regex fJetSQL = new Regex("'(?:[^']|'')*'|\"([^\"]*)\"|@@identity|\\bAUTOINCREMENT\\b", RegexOptions.IgnoreCase);

    private static string ToSQLite(Match aMatch)
    {
      if (aMatch.Value.StartsWith("'"))
        return aMatch.Value;
      if (aMatch.Value.StartsWith("\""))
        return "'" + aMatch.Groups[1].Value.Replace("'", "''") + "'";
      if (aMatch.Value.StartsWith("@"))
        return "last_insert_rowid()";
      return "INTEGER PRIMARY KEY AUTOINCREMENT";
    }

    public override string CommandText
    {
      get { return base.CommandText; }
      // The text is stored already rewritten for SQLite, so the getter returns the rewritten text,
      // whereas the real OleDbCommand keeps the text as given.
      set { base.CommandText = fJetSQL.Replace(value, new MatchEvaluator(ToSQLite)); }
    }

    public new OleDbParameterCollection Parameters
    {
      get { return new OleDbParameterCollection(base.Parameters); }
    }

    public override int ExecuteNonQuery()
    {
      try
      {
        return base.ExecuteNonQuery();
      }
      catch (SqliteException e)
      {
        throw new OleDbException(e);
      }
    }

    protected override DbDataReader ExecuteDbDataReader(CommandBehavior aBehavior)
    {
      try
      {
        return base.ExecuteDbDataReader(aBehavior);
      }
      catch (SqliteException e)
      {
        throw new OleDbException(e);
      }
    }
  }


  public class OleDbParameter : SqliteParameter
  {
    public OleDbParameter(string aName, OleDbType aType)
      : base(aName, (SqliteType)aType)
    {
    }
  }


  public class OleDbParameterCollection
  {
    private SqliteParameterCollection fParameters;

    public OleDbParameterCollection(SqliteParameterCollection aParameters)
    {
      fParameters = aParameters;
    }

    public OleDbParameter Add(string aName, OleDbType aType)
    {
      OleDbParameter vParameter = new OleDbParameter(aName, aType);
      fParameters.Add(vParameter);
      return vParameter;
    }

    public OleDbParameter Add(string aName, OleDbType aType, int aSize)
    {
      OleDbParameter vParameter = Add(aName, aType);
      vParameter.Size = aSize;
      return vParameter;
    }
  }


  public class OleDbError
  {
    public OleDbError(string aSQLState)
    {
      SQLState = aSQLState;
    }

    public readonly string SQLState;
  }


  public class OleDbException : DbException
  {
    public readonly List<OleDbError> Errors = new List<OleDbError>();

    public OleDbException(SqliteException aError)
      : base(aError.Message, aError)
    {
      //3192: Jet could not find the table
      if (aError.Message.Contains("no such table"))
        Errors.Add(new OleDbError("3192"));
      else
        Errors.Add(new OleDbError(aError.SqliteErrorCode.ToString()));
    }
  }
}
