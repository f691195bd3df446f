/*
 * Builds a disposable copy of the portal and runs it with its dependencies on loopback for HTTP
 * tests. The constructor finds the solution root and runs scripts that prepare xsp4, start slapd
 * on a free port and create accounts. It then opens an SmtpListener, copies the built site into a
 * temporary work folder and rewrites its Web.config to the live ports before launching xsp4 under
 * mono. Client hands out HttpClients against BaseUrl, and Dispose stops the processes and removes
 * the work folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace MelrovioDallaTra.Tests.Http
{
    /// <summary>
    /// Starts what the README's start command starts, on free 127.0.0.1 ports: slapd, the accounts,
    /// an SMTP listener and xsp4 over a copy of the built site; stops them at the end.
    /// </summary>
    public sealed class SiteFixture : IDisposable
    {
        /// <summary>
        /// Per-run temporary folder holding the site copy, the slapd data and xsp4's TMPDIR;
        /// Dispose deletes it.
        /// </summary>
        private readonly string work;
        private readonly Process xsp;

        public string BaseUrl { get; }
        public SmtpListener Smtp { get; }

        public SiteFixture()
        {
            // Walks up from the test binary folder until the folder holding MelrovioDallaTra.slnx
            // is found; every script and source path below is built from it.
            var root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "MelrovioDallaTra.slnx"))) root = Path.GetDirectoryName(root);
            work = Path.Combine(Path.GetTempPath(), "dallatra-test-" + Guid.NewGuid().ToString("N"));
            var site = Path.Combine(work, "site");
            Run(Path.Combine(root, "stubs/xsp4/make-xsp4-fixed.sh"), Path.Combine(root, ".run/xsp4"));
            int ldapPort = FreePort();
            // Port and data folder go to the script as one argument string; Dispose later reads
            // slapd.pid from that folder to stop slapd.
            Run(Path.Combine(root, "stubs/directory/start-slapd.sh"), ldapPort + " " + Path.Combine(work, "slapd"));
            Run(Path.Combine(root, "stubs/directory/make-accounts.sh"), "EXAMPLE");
            Smtp = new SmtpListener();

            var source = Path.Combine(root, "Melrovio.DallaTra.Portal");
            foreach (var dir in new[] { "bin", "TabelasXML", "Areas" }.Where(d => Directory.Exists(Path.Combine(source, d))))
                Run("cp", $"-r \"{Path.Combine(source, dir)}\" \"{site}/\"", mkdir: site);
            File.Copy(Path.Combine(source, "Global.asax"), Path.Combine(site, "Global.asax"));
            // Each Replace only matches the exact literal in the project's Web.config; if that
            // text differs, the copy keeps the old LDAP or mail port.
            File.WriteAllText(Path.Combine(site, "Web.config"), File.ReadAllText(Path.Combine(source, "Web.config"))
                .Replace("127.0.0.1:3899", "127.0.0.1:" + ldapPort)
                .Replace("key=\"MailPort\" value=\"2525\"", "key=\"MailPort\" value=\"" + Smtp.Port + "\""));

            int port = FreePort();
            BaseUrl = $"http://127.0.0.1:{port}/";
            var start = new ProcessStartInfo("mono", $"\"{root}/.run/xsp4/xsp4.exe\" --port {port} --address 127.0.0.1 --root \"{site}\" --nonstop")
            {
                WorkingDirectory = site,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.EnvironmentVariables["MONO_PATH"] = Path.Combine(root, ".run/xsp4");
            start.EnvironmentVariables["TMPDIR"] = Directory.CreateDirectory(Path.Combine(work, "tmp")).FullName;
            xsp = Process.Start(start);
            // Output is drained asynchronously and discarded so xsp4 cannot block writing to a
            // full pipe.
            xsp.OutputDataReceived += (s, e) => { };
            xsp.ErrorDataReceived += (s, e) => { };
            xsp.BeginOutputReadLine();
            xsp.BeginErrorReadLine();
            // Tries to connect up to 150 times with 200 ms sleeps, about 30 seconds; the first
            // accepted connection ends the loop, and if none succeeds the constructor still
            // returns.
            for (int i = 0; i < 150; i++)
            {
                try { using (var c = new TcpClient("127.0.0.1", port)) break; }
                catch (SocketException) { Thread.Sleep(200); }
            }
        }

        /// <summary>A client signed in as EXAMPLE\login through Basic credentials, or anonymous with no login.</summary>
        public HttpClient Client(string login = null, string password = null)
        {
            var client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(BaseUrl), Timeout = TimeSpan.FromMinutes(2) };
            if (login != null)
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(Encoding.UTF8.GetBytes($"EXAMPLE\\{login}:{password ?? login + "123"}")));
            return client;
        }

        public void Dispose()
        {
            try { if (!xsp.HasExited) xsp.Kill(); } catch (InvalidOperationException) { }
            var pid = Path.Combine(work, "slapd/slapd.pid");
            if (File.Exists(pid)) Run("kill", File.ReadAllText(pid).Trim());
            Smtp.Dispose();
            try { Directory.Delete(work, true); } catch (IOException) { }
        }

        private static int FreePort()
        {
            // Port 0 makes the OS pick a free port; the listener stops at once so the caller can
            // bind that port.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private static void Run(string file, string args, string mkdir = null)
        {
            if (mkdir != null) Directory.CreateDirectory(mkdir);
            using (var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                // A non-zero exit raises InvalidOperationException carrying the stderr text.
                string err = p.StandardError.ReadToEnd();
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0) throw new InvalidOperationException($"{file} {args} failed: {err}");
            }
        }
    }

    /// <summary>
    /// xUnit creates one SiteFixture for every test class marked [Collection("site")] and disposes
    /// it after the last of them.
    /// </summary>
    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<SiteFixture> { }
}
