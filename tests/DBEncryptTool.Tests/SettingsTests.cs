/*
 * Checks that Startup's private LoadSettings keeps the saved flags and values of settings.json,
 * stamps Version 25.11.1 into both the config and the file, and still produces a config when the
 * file is missing or cut short. A table also checks PasswordValidator. A master key of eight
 * characters with upper, lower, digit and symbol passes, and each failing row breaks exactly one
 * of those.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

public class SettingsTests
{
    private static void Start(bool verbose)
    {
        // LoadSettings is non-public and static, so reflection invokes it with a null target; the
        // argument becomes Config.Verbose.
        typeof(Startup).GetMethod("LoadSettings", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { verbose });
    }

    [Fact]
    public void StartKeepsTheSavedStateAndSetsTheVersion()
    {
        // The settings file sits under the base directory, not the current one, so the fresh
        // current directory must not change the result.
        Directory.SetCurrentDirectory(StandIn.NewFolder());
        string file = AppDomain.CurrentDomain.BaseDirectory + "settings.json";
        var saved = new ApplicationSettings { Serial = "S-1", MasterKey = "cipher", MasterKeySet = true, Activated = true, DbIsReady = true };
        saved.DbSettings.Server = "(local)";
        saved.DbSettings.Password = "password cipher";
        saved.Save(file);

        Start(true);
        var config = Startup.Config;
        Assert.True(config.MasterKeySet && config.Activated && config.DbIsReady && config.Verbose);
        Assert.Equal(new[] { "S-1", "cipher", "(local)", "password cipher", "25.11.1" },
            new[] { config.Serial, config.MasterKey, config.DbSettings.Server, config.DbSettings.Password, config.Version });
        Assert.Contains("\"Version\": \"25.11.1\"", File.ReadAllText(file));

        File.Delete(file);
        // With no file, the defaults come back with MasterKeySet false, and a new file is written.
        Start(false);
        Assert.False(Startup.Config.MasterKeySet || Startup.Config.Verbose);
        Assert.True(File.Exists(file));

        File.WriteAllText(file, "{ \"Serial\": ");
        // Clearing Config first proves that the truncated JSON below still yields a new config
        // rather than leaving the old one.
        Startup.Config = null;
        Start(true);
        Assert.True(Startup.Config.Verbose);
        Assert.Equal("25.11.1", Startup.Config.Version);
    }

    [Theory]
    [InlineData("Abcdef1!", true)]
    [InlineData("Abcde1!", false)]
    [InlineData("Abcdefg!", false)]
    [InlineData("abcdef1!", false)]
    [InlineData("ABCDEF1!", false)]
    [InlineData("Abcdefg1", false)]
    public void OnlyAStrongMasterKeyIsTaken(string masterKey, bool strong)
    {
        Assert.Equal(strong, PasswordValidator.IsStrongPassword(masterKey));
    }
}
