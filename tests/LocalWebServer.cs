/*
 * Serves fixed text pages over HTTP for tests. The constructor reserves a port, then starts the
 * listener and a background thread. That thread answers requests from the page dictionary until
 * Dispose closes the listener.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>
/// Serves the given pages on a free port of 127.0.0.1 until disposed.
/// </summary>
sealed class LocalWebServer : IDisposable {
  private readonly HttpListener listener = new HttpListener();
  private readonly IDictionary<string, string> pages;

  public LocalWebServer(IDictionary<string, string> pages) {
    this.pages = pages;
    // Port 0 makes the system pick an unused port, which is read and then released for the
    // HttpListener.
    var probe = new TcpListener(IPAddress.Loopback, 0);
    probe.Start();
    Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
    probe.Stop();
    listener.Prefixes.Add(Url);
    listener.Start();
    new Thread(Serve) { IsBackground = true }.Start();
  }

  public string Url { get; private set; }

  private void Serve() {
    try {
      while (true) {
        HttpListenerContext context = listener.GetContext();
        string page;
        // Leading slashes are trimmed, so "/a/b.txt" looks up "a/b.txt"; a path with no page gets
        // a 404 and an empty body.
        if (pages.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out page)) {
          byte[] body = Encoding.UTF8.GetBytes(page);
          context.Response.OutputStream.Write(body, 0, body.Length);
        } else {
          context.Response.StatusCode = 404;
        }
        context.Response.Close();
      }
    } catch (Exception) {
      // The listener was closed.
    }
  }

  public void Dispose() {
    listener.Close();
  }
}
