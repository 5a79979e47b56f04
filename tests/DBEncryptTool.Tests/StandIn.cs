/*
 * Runs a Python script from the stubs folder as a local service for tests, giving it a fresh temp
 * folder and a free loopback port. The constructor returns only once the port accepts a
 * connection. Test parallelization is off for the whole assembly because tests change process-wide
 * state such as Settings.Default and the current directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One of the Python stand-ins of stubs/, on a free port of 127.0.0.1 with a new folder of its own,
/// stopped on Dispose.
/// </summary>
internal sealed class StandIn : IDisposable
{
    /// <summary>
    /// Five levels up from the test binaries' base directory.
    /// </summary>
    internal static readonly string Stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs"));
    private readonly Process process;

    internal StandIn(string script)
    {
        Folder = NewFolder();
        // Port 0 lets the OS pick a free port; the listener is stopped at once so the script can
        // bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        process = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(Stubs, script)}\" \"{Folder}\" {Port}") { UseShellExecute = false });
        // Retries every 100 ms; after 100 failed connects the filter turns false and the
        // SocketException escapes, about ten seconds in.
        for (int tries = 0; ; tries++)
        {
            try
            {
                using (new TcpClient("127.0.0.1", Port))
                {
                    return;
                }
            }
            catch (SocketException) when (tries < 100)
            {
                Thread.Sleep(100);
            }
        }
    }

    internal int Port { get; }
    internal string Folder { get; }

    internal static string NewFolder()
    {
        return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    }

    public void Dispose()
    {
        // Waiting after Kill ensures the process has exited before the next test starts.
        process.Kill();
        process.WaitForExit();
    }
}
