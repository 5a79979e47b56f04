/*
 * Runs UpdateChecker and RemoteFileUploader against a local Python service that StandIn starts for
 * each test, with the ServiceUrl setting pointed at its port. The update test checks which
 * installer in the service's releases folder gets offered. The upload test checks that an
 * encrypted copy of a local file is written beside it and stored on the service under the serial.
 */
using System;
using System.IO;
using DBEncryptTool.Properties;
using Xunit;

public class ServiceTests : IDisposable
{
    private readonly StandIn service = new StandIn("service.py");

    public ServiceTests()
    {
        // xUnit builds a new instance for every test, so each test gets its own service process
        // and port before any call reads ServiceUrl.
        Settings.Default["ServiceUrl"] = $"http://127.0.0.1:{service.Port}/es3/es/";
    }

    public void Dispose()
    {
        service.Dispose();
    }

    [Fact]
    public void UpdateCheckOffersTheNewestInstaller()
    {
        var checker = new UpdateChecker("user@mail.example", "S-1");
        Assert.False(checker.CheckForUpdate());

        string releases = Directory.CreateDirectory(Path.Combine(service.Folder, "releases")).FullName;
        File.WriteAllBytes(Path.Combine(releases, "setup-25.9.0.exe"), new byte[3]);
        File.WriteAllBytes(Path.Combine(releases, "setup-25.12.0.exe"), new byte[5]);
        // 25.12.0 must win over 25.9.0, so versions are compared by number, not as text, where
        // "25.9.0" would sort higher.
        Assert.True(checker.CheckForUpdate());
        Assert.Equal("25.12.0", checker.Response.Version);
        Assert.Equal(5, checker.Response.Length);
        Assert.EndsWith("/setup-25.12.0.exe", checker.Response.FileUrl);
    }

    [Fact]
    public void UploadStoresTheEncryptedFileUnderTheSerial()
    {
        string file = Path.Combine(StandIn.NewFolder(), "data.bak");
        File.WriteAllText(file, "plain backup");
        var uploader = new RemoteFileUploader(Settings.Default.ServiceUrl, "25.11.1");

        Assert.True(uploader.ProcessAndUpload(file, "S-1"));
        byte[] stored = File.ReadAllBytes(Path.Combine(service.Folder, "uploads", "S-1", "data.bak.aes"));
        // The uploader writes file + ".aes" locally, and the service keeps exactly those bytes.
        Assert.Equal(File.ReadAllBytes(file + ".aes"), stored);
        Assert.NotEqual(File.ReadAllBytes(file), stored);

        // An empty serial makes the upload return false.
        Assert.False(uploader.ProcessAndUpload(file, ""));

        // A relative path resolves against the current directory.
        Directory.SetCurrentDirectory(Path.GetDirectoryName(file));
        File.WriteAllText("plain.bak", "plain backup");
        Assert.True(uploader.ProcessAndUpload("plain.bak", "S-1"));
    }
}
