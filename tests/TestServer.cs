/*
 * A loopback HTTP server for the tests, plus two helpers. ClosedUrl finds a free port, and
 * UseMirrors points the process at a new working directory holding update_servers.conf. The
 * constructor listens on a port taken from ClosedUrl, and Serve answers requests in a loop until
 * Dispose closes the listener.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

// The tests change the working directory, which the whole process shares.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A small HTTP server on 127.0.0.1 for the tests: each known path gets its body, any other a 404.
/// </summary>
public sealed class TestServer : IDisposable
{
    private readonly HttpListener _listener = new HttpListener();

    public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>();
    public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();
    public string Url { get; }

    public TestServer()
    {
        Url = ClosedUrl();
        _listener.Prefixes.Add(Url + "/");
        _listener.Start();
        Task.Run(Serve);
    }

    /// <summary>An address on 127.0.0.1 where nothing listens.</summary>
    public static string ClosedUrl()
    {
        // Port 0 lets the system choose a free port. The probe stops at once, so nothing listens
        // there unless a TestServer takes the port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return "http://127.0.0.1:" + port;
    }

    /// <summary>Makes a new working directory whose update_servers.conf lists the given mirrors.</summary>
    public static string UseMirrors(params string[] urls)
    {
        // A new random directory on each call keeps files left by an earlier test, such as
        // launcher_config.json, out of the next one.
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        // One mirror per line; a call with no arguments writes an empty list.
        File.WriteAllLines(Path.Combine(dir, "update_servers.conf"), urls);
        Environment.CurrentDirectory = dir;
        return dir;
    }

    public void Add(string path, string body)
    {
        Files[path] = Encoding.UTF8.GetBytes(body);
    }

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception)
            {
                // Closing the listener makes the pending wait throw, which ends the loop.
                return;
            }
            string path = context.Request.Url.AbsolutePath;
            // Every path is recorded, including those answered with 404, so tests can check what
            // was requested.
            Requests.Enqueue(path);
            byte[] body;
            if (Files.TryGetValue(path, out body))
            {
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
            else
            {
                context.Response.StatusCode = 404;
            }
            context.Response.Close();
        }
    }

    public void Dispose()
    {
        _listener.Close();
    }
}
