using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using App;
using Xunit;

namespace Tests
{
    public class DownloadTests
    {
        /// <summary>Serves the given files on 127.0.0.1 and records the paths asked for.</summary>
        private static HttpListener Serve(Dictionary<string, byte[]> files, List<string> asked, out string baseUrl)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            baseUrl = "http://127.0.0.1:" + port + "/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    string name = context.Request.Url.AbsolutePath.TrimStart('/');
                    lock (asked)
                    {
                        asked.Add(name);
                    }
                    byte[] body;
                    if (files.TryGetValue(name, out body))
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
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void DownloadsEachFileUntilOneIsMissingThenStopsWithResult3()
        {
            string folder = Path.Combine(Path.GetTempPath(), "dl-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            byte[] binary = new byte[256];
            for (int index = 0; index < binary.Length; index++)
            {
                binary[index] = (byte)index;
            }
            // A name holding this token is resolved against DownloadUrl and fetched as a file.
            string binaryName = TextDecoder.Decode(new byte[] { 94, 38, 63, 36, 13, 38, 9 }) + ".bin";
            Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
            files["one.txt"] = System.Text.Encoding.UTF8.GetBytes("first file\nline two\n");
            files["two.txt"] = System.Text.Encoding.UTF8.GetBytes("second file\n");
            files["kept.txt"] = System.Text.Encoding.UTF8.GetBytes("server copy\n");
            files[binaryName] = binary;
            File.WriteAllText(Path.Combine(folder, "kept.txt"), "local copy\n");
            List<string> asked = new List<string>();
            string baseUrl;
            string before = AppConfig.DownloadUrl;
            HttpListener listener = Serve(files, asked, out baseUrl);
            try
            {
                AppConfig.DownloadUrl = baseUrl;
                FormRunner run = FormRunner.Run(new[] { "Download", "get=" + baseUrl + "one.txt", "get=" + baseUrl + "kept.txt", "get=" + binaryName, "get=" + baseUrl + "two.txt", "get=" + baseUrl + "missing.txt", "get=" + binaryName + ".missing", "Finish" },
                    beforeClick: form => FormRunner.Field<TextBox>(form, "pathTextBox").Text = folder);

                Assert.True(run.Completed, string.Join(",", run.Codes) + " asked " + string.Join(",", asked));
                Assert.Null(run.Error);
                Assert.Equal(3, run.Result);
                Assert.Equal(files["one.txt"], File.ReadAllBytes(Path.Combine(folder, "one.txt")));
                Assert.Equal(files["two.txt"], File.ReadAllBytes(Path.Combine(folder, "two.txt")));
                Assert.Equal(binary, File.ReadAllBytes(Path.Combine(folder, binaryName)));
                Assert.Equal("local copy\n", File.ReadAllText(Path.Combine(folder, "kept.txt")));
                Assert.DoesNotContain("kept.txt", asked);
                Assert.Contains("missing.txt", asked);
                Assert.Contains(binaryName + ".missing", asked);
                Assert.False(File.Exists(Path.Combine(folder, binaryName + ".missing")));
                Assert.DoesNotContain(110, run.Codes);
            }
            finally
            {
                AppConfig.DownloadUrl = before;
                listener.Close();
                Directory.Delete(folder, true);
            }
        }
    }
}
