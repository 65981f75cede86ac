using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace UnityLiteService.Tests
{
    /// <summary>
    /// Runs the stand-in central web server (stubs/webserver) on 127.0.0.1:8085, the default webServerRoot, over a
    /// copy of its files in a temporary folder (Root), where it also keeps what units upload.
    /// </summary>
    public class CentralServerFixture : IDisposable
    {
        public const string Url = "http://127.0.0.1:8085/";
        public string Root { get; }
        private readonly Process server;

        public CentralServerFixture()
        {
            string repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(repo, "UnityLiteService.slnx")))
                repo = Path.GetDirectoryName(repo.TrimEnd('/'));
            string stub = Path.Combine(repo, "stubs", "webserver");

            Root = Path.Combine(Path.GetTempPath(), "central-server-" + Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(Path.Combine(stub, "www"), "*", SearchOption.AllDirectories))
            {
                string target = Root + file.Substring(Path.Combine(stub, "www").Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }

            server = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(stub, "webserver.py")}\" \"{Root}\" 8085")
            {
                UseShellExecute = false,
                RedirectStandardError = true,
            });
            server.ErrorDataReceived += (s, e) => { };
            server.BeginErrorReadLine();
            for (int i = 0; i < 50; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", 8085)) break;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            try
            {
                server.Kill();
                Directory.Delete(Root, true);
            }
            catch (Exception)
            {
            }
        }
    }
}
