/*
 * Runs the database jobs against the server process that StandIn starts. The tests check both the
 * runners' reports and the files that appear in the server's data folder and in the Keys folder.
 * Startup is static, so the constructor resets every value a test depends on: fresh folders, the
 * data files for Sales and Stock, the dbencrypt path under StandIn.Stubs, and a configuration with
 * an encrypted master key and login.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using DBEncryptTool.Helpers;
using Microsoft.Win32;
using Xunit;

public class DatabaseJobsTests : IDisposable
{
    private readonly StandIn server = new StandIn("sqlserver.py");
    private readonly List<string> messages = new List<string>();

    public DatabaseJobsTests()
    {
        // Each file holds its database's name as text, which the assertions later read back from
        // the .decr and .bak files.
        File.WriteAllText(Path.Combine(server.Folder, "Sales.mdf"), "Sales");
        File.WriteAllText(Path.Combine(server.Folder, "Stock.mdf"), "Stock");
        Environment.SetEnvironmentVariable("SQLSERVER_DATA", server.Folder);
        // A trailing slash is needed because the Keys path and SettingsFile are built by
        // concatenation.
        Startup.BaseDirectory = StandIn.NewFolder() + "/";
        Startup.DBDefenceEncryptCommand = Path.Combine(StandIn.Stubs, "dbencrypt");
        Startup.Config = new ApplicationSettings { MasterKey = Encryptor.Encrypt("Master#Key1") };
        Startup.Config.DbSettings = new ConnectionSettings { Server = "127.0.0.1," + server.Port, User = "sa", Password = Encryptor.Encrypt("StandIn#1") };
    }

    public void Dispose()
    {
        server.Dispose();
    }

    private EncryptionRunner Encrypt(bool verbose, params string[] catalogs)
    {
        var settings = Startup.Config.DbSettings;
        var runner = new EncryptionRunner(new DatabaseManager(settings), settings.IntegratedSecurity, "");
        runner.MessageLogged += (sender, e) => messages.Add(e.Message);
        runner.EncryptAll(catalogs.ToList(), verbose);
        return runner;
    }

    private string Data(string name)
    {
        return Path.Combine(server.Folder, name);
    }

    [Fact]
    public void ConnectListsTheDatabasesAndAWrongPasswordNone()
    {
        Assert.Equal(new[] { "Sales", "Stock" }, new DatabaseManager(Startup.Config.DbSettings).GetDatabases());
        // GetDatabases swallows the login error, so a wrong password must give an empty list.
        Startup.Config.DbSettings.Password = Encryptor.Encrypt("Wrong#Pass1");
        Assert.Empty(new DatabaseManager(Startup.Config.DbSettings).GetDatabases());
    }

    [Fact]
    public void EncryptAllBacksUpEncryptsAndKeepsTheKeys()
    {
        // Verbose mode also runs the check, so the first status message is about Sales.
        var runner = Encrypt(true, "Sales", "Stock");

        Assert.True(runner.DidEncrypt);
        Assert.Equal("", runner.Errors);
        Assert.Equal(new[] { "Checking db Sales", "Finished!" }, new[] { messages.First(), messages.Last() });
        // The expected key file ends with the lowercase hex SHA-256 of the master key text.
        string keyHash = BitConverter.ToString(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("Master#Key1"))).Replace("-", "").ToLower();
        foreach (string catalog in new[] { "Sales", "Stock" })
        {
            Assert.Equal(catalog, File.ReadAllText(Data(catalog + ".decr")));
            Assert.Equal($"server=127.0.0.1,{server.Port}\ndatabase={catalog}\nkey={keyHash}\n", File.ReadAllText(Startup.BaseDirectory + "Keys/" + catalog + "_key"));
        }
    }

    [Fact]
    public void FailuresEndInErrors()
    {
        // In verbose mode a missing database stops at the check; without verbose mode it fails at
        // the backup.
        Assert.Contains("CheckDb of Missing failed", Encrypt(true, "Missing").Errors);
        Assert.Contains("Back up of Missing failed", Encrypt(false, "Missing").Errors);

        // With the data variable on a new empty folder, the backup of Sales still succeeds, since
        // the encrypt step is reached. The encryption command fails, so no key file is copied and
        // DidEncrypt stays false.
        Environment.SetEnvironmentVariable("SQLSERVER_DATA", StandIn.NewFolder());
        var runner = Encrypt(false, "Sales");
        Assert.Contains("Encrypt of Sales failed", runner.Errors);
        Assert.False(runner.DidEncrypt || File.Exists(Startup.BaseDirectory + "Keys/Sales_key"));
    }

    [Fact]
    public void DecryptedBackupSkipsADatabaseOfAnotherMasterKey()
    {
        // Sales is encrypted under the first key and Stock under the second, which stays saved and
        // is the key DecryptAll uses.
        Encrypt(false, "Sales");
        Startup.Config.MasterKey = Encryptor.Encrypt("Other#Key2");
        Encrypt(false, "Stock");

        var runner = new DecryptionRunner(new DatabaseManager(Startup.Config.DbSettings));
        runner.DecryptAll(new List<string> { "Sales", "Stock" }, Startup.Config.MasterKey);
        Assert.Contains("Catalog Sales is encrypted with another Master Key and is ignored", runner.Output);
        Assert.False(File.Exists(Data("Sales.bak")));
        Assert.Equal("Stock", File.ReadAllText(Data("Stock.bak")));
    }

    [Fact]
    public void InstallationMakesTheEncryptorFoundAndUsable()
    {
        // ProgramFiles points to an empty folder, so the tool is not found until the installer has
        // run.
        Environment.SetEnvironmentVariable("ProgramFiles", StandIn.NewFolder());
        Startup.InstallationCommand = Path.Combine(StandIn.Stubs, "dbdefence.exe");
        Assert.False(Startup.LocateEncryptTool());

        Assert.Equal(0, CommandRunner.RunCommand(Startup.InstallationCommand, Startup.InstallationParameters).ExitCode);
        Assert.True(Startup.LocateEncryptTool());
        Assert.True(Encrypt(false, "Sales").DidEncrypt);
    }

    [Fact]
    public void RegisteredDefaultInstanceIsLocalAndTheNetworkSearchFailsAloud()
    {
        // Points the registry store at a new folder so that the two instance names written below
        // are the only ones.
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", StandIn.NewFolder());
        using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL"))
        {
            key.SetValue("MSSQLSERVER", "MSSQL15.MSSQLSERVER");
            key.SetValue("INST1", "MSSQL15.INST1");
        }
        var instances = new SQLEnumerator().GetRegisteredInstances();
        // The default instance maps to (local) and a named one to machine\name. The results are
        // sorted because enumeration order is not fixed.
        Assert.Equal(new[] { "(local)", Environment.MachineName + @"\INST1" }, instances.OrderBy(name => name));
        Assert.Throws<NotImplementedException>(() => new SQLEnumerator().GetInstances());
    }
}
