/*
 * Every call builds a fresh connection from the saved settings and disposes it when done. Each
 * public job method maps onto Execute with a different mix of master key, statement and backup
 * file. This way a key probe, an integrity check and both backup kinds share one error path.
 */
using NLog;
using System.Collections.Generic;
using System.Data.SqlClient;

/// <summary>
/// Sends the statements of the listing, encryption and decryption jobs to the server that the
/// connection settings name.
/// </summary>
internal class DatabaseManager
{
    private static Logger logger = LogManager.GetCurrentClassLogger();
    private const string BackupStatement = "BACKUP DATABASE @database TO DISK = @disk";
    private readonly ConnectionSettings settings;

    public DatabaseManager(ConnectionSettings settings)
    {
        this.settings = settings;
    }

    internal List<string> GetDatabases()
    {
        var databases = new List<string>();
        try
        {
            using (var connection = Open())
            using (var reader = new SqlCommand("SELECT name FROM sys.databases WHERE database_id > 4", connection).ExecuteReader())
            {
                while (reader.Read())
                {
                    databases.Add(reader.GetString(0));
                }
            }
        }
        catch (SqlException ex)
        {
            logger.Error(ex);
        }
        return databases;
    }

    internal string GetDataDirectory()
    {
        using (var connection = Open())
        {
            // Unlike the other methods, a failure here throws; BackupKeys catches it.
            // SERVERPROPERTY returns sql_variant, so it is converted to nvarchar before the string
            // cast.
            return (string)new SqlCommand("SELECT CONVERT(nvarchar(4000), SERVERPROPERTY('InstanceDefaultDataPath'))", connection).ExecuteScalar();
        }
    }

    internal bool CheckDatabase(string catalog)
    {
        return Execute(null, "DBCC CHECKDB (@database)", catalog, null);
    }

    internal bool BackupDatabase(string catalog, string extension)
    {
        // The disk is a bare file name such as Sales.decr, which the server resolves against its
        // own default backup folder.
        return Execute(null, BackupStatement, catalog, catalog + "." + extension);
    }

    internal bool TryOpenSymmetricKey(string catalog, string masterKey)
    {
        // With a null statement, Execute only opens the key, so true means the key opened with
        // this master key.
        return Execute(masterKey, null, catalog, null);
    }

    internal bool BackupDecryptedDatabase(string catalog, string masterKey)
    {
        return Execute(masterKey, BackupStatement, catalog, catalog + ".bak");
    }

    /// <summary>
    /// On one connection opens the database's key with the master key when one is given, then runs
    /// the statement when one is given. Logs a failure and returns false.
    /// </summary>
    private bool Execute(string masterKey, string statement, string catalog, string disk)
    {
        try
        {
            using (var connection = Open())
            {
                // The key is opened on the same connection as the statement, because an opened
                // symmetric key lasts only for its session.
                if (masterKey != null)
                {
                    var open = new SqlCommand("OPEN SYMMETRIC KEY @database DECRYPTION BY PASSWORD = @password", connection);
                    open.Parameters.AddWithValue("@database", catalog);
                    open.Parameters.AddWithValue("@password", Encryptor.Decrypt(masterKey));
                    open.ExecuteNonQuery();
                }
                if (statement != null)
                {
                    // A timeout of 0 lets a long backup or CHECKDB run without the default
                    // 30-second limit.
                    var command = new SqlCommand(statement, connection) { CommandTimeout = 0 };
                    command.Parameters.AddWithValue("@database", catalog);
                    if (disk != null)
                    {
                        command.Parameters.AddWithValue("@disk", disk);
                    }
                    command.ExecuteNonQuery();
                }
            }
            return true;
        }
        catch (SqlException ex)
        {
            logger.Error(ex);
            return false;
        }
    }

    /// <summary>
    /// Adds the login and decrypted password only for SQL authentication. The caller owns and
    /// disposes the open connection.
    /// </summary>
    private SqlConnection Open()
    {
        var builder = new SqlConnectionStringBuilder { DataSource = settings.Server, IntegratedSecurity = settings.IntegratedSecurity };
        if (!settings.IntegratedSecurity)
        {
            builder.UserID = settings.User;
            builder.Password = Encryptor.Decrypt(settings.Password);
        }
        var connection = new SqlConnection(builder.ConnectionString);
        connection.Open();
        return connection;
    }
}
