/*
 * Runs a small SMTP server on an OS-chosen loopback port and records every message sent through
 * it. The constructor starts listening and an accept thread. Each connection gets its own
 * background thread running Serve, which answers commands line by line and adds each finished
 * message to the shared list under a lock. Messages hands back a copy taken under that lock.
 * Dispose stops the listener, which ends the accept loop. SmtpMessage keeps the raw DATA text and
 * parses Subject and Body from it on each read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace MelrovioDallaTra.Tests.Http
{
    /// <summary>A minimal SMTP server on 127.0.0.1 that keeps every message it receives.</summary>
    public sealed class SmtpListener : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<SmtpMessage> messages = new List<SmtpMessage>();

        public SmtpListener()
        {
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port { get; }

        /// <summary>
        /// A snapshot, so callers can enumerate it while server threads keep adding.
        /// </summary>
        public List<SmtpMessage> Messages { get { lock (messages) return new List<SmtpMessage>(messages); } }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true })
            {
                var message = new SmtpMessage();
                writer.WriteLine("220 localhost SMTP");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var command = line.ToUpperInvariant();
                    if (command.StartsWith("EHLO") || command.StartsWith("HELO")) writer.WriteLine("250 localhost");
                    else if (command.StartsWith("MAIL FROM:")) { message = new SmtpMessage { From = line.Substring(10).Trim() }; writer.WriteLine("250 OK"); }
                    else if (command.StartsWith("RCPT TO:")) { message.To.Add(line.Substring(8).Trim().Trim('<', '>')); writer.WriteLine("250 OK"); }
                    else if (command == "DATA")
                    {
                        writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                        var data = new StringBuilder();
                        while ((line = reader.ReadLine()) != null && line != ".") data.AppendLine(line.StartsWith("..") ? line.Substring(1) : line);
                        message.Data = data.ToString();
                        lock (messages) messages.Add(message);
                        writer.WriteLine("250 OK");
                    }
                    else if (command == "QUIT") { writer.WriteLine("221 Bye"); break; }
                    else writer.WriteLine("250 OK");
                }
            }
        }

        public void Dispose() => listener.Stop();
    }

    public class SmtpMessage
    {
        public string From { get; set; }
        public List<string> To { get; } = new List<string>();
        /// <summary>
        /// Raw DATA text with lines joined by Environment.NewLine; Subject and Body parse it again
        /// on every read.
        /// </summary>
        public string Data { get; set; }

        /// <summary>The Subject header, its RFC 2047 encoded words (Q or B) decoded.</summary>
        public string Subject => Regex.Replace(Regex.Replace(Regex.Match(Data, @"^Subject: (.*(\r?\n[ \t].*)*)", RegexOptions.Multiline).Groups[1].Value, @"(?<=\?=)\s+(?==\?)|\r?\n", ""),
            @"=\?[^?]+\?([QqBb])\?([^?]*)\?=", m => Encoding.UTF8.GetString(m.Groups[1].Value.ToUpperInvariant() == "B"
                ? Convert.FromBase64String(m.Groups[2].Value)
                : Regex.Replace(m.Groups[2].Value.Replace('_', ' '), "=([0-9A-Fa-f]{2})", h => ((char)Convert.ToByte(h.Groups[1].Value, 16)).ToString()).Select(c => (byte)c).ToArray()));

        /// <summary>The body after the headers, base64 decoded when sent so.</summary>
        public string Body
        {
            get
            {
                // Splits at the first blank line into headers and body; Data with no blank line
                // has no second part, so the index throws.
                var body = new Regex(@"\r?\n\r?\n").Split(Data, 2)[1];
                // Whitespace, line breaks included, is removed before the body is decoded from
                // base64 as UTF-8.
                return Regex.IsMatch(Data, "^Content-Transfer-Encoding: base64", RegexOptions.Multiline | RegexOptions.IgnoreCase)
                    ? Encoding.UTF8.GetString(Convert.FromBase64String(Regex.Replace(body, @"\s", ""))) : body;
            }
        }
    }
}
