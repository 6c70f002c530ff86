// Stand-in for the meeting room's video codec (a device, not rebuilt): its telnet, HTTP and HTTPS
// interfaces on 127.0.0.1, one session a thread, all passed to the same Codec.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace CodecStandIn
{
    public class Listeners
    {
        readonly Codec _codec;
        readonly List<TcpListener> _listeners = new List<TcpListener>();
        readonly List<TcpClient> _sessions = new List<TcpClient>();

        public Listeners(Codec codec)
        {
            _codec = codec;
        }

        public void Start(int telnetPort, int httpPort, int httpsPort, X509Certificate2 certificate)
        {
            Listen(telnetPort, Telnet);
            Listen(httpPort, stream => Http(stream));
            if (certificate != null)
                Listen(httpsPort, stream =>
                {
                    var ssl = new SslStream(stream);
                    ssl.AuthenticateAsServer(certificate, false, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
                    Http(ssl);
                });
            _codec.Log("codec stand-in, firmware " + _codec.Firmware + ": telnet on 127.0.0.1:" + telnetPort + ", http on " + httpPort
                + (certificate != null ? ", https on " + httpsPort : ""));
        }

        /// <summary>
        /// Closes the listeners and every open session, as a codec that restarts.
        /// </summary>
        public void Stop()
        {
            lock (_sessions)
            {
                _listeners.ForEach(l => l.Stop());
                _sessions.ForEach(s => s.Close());
            }
        }

        void Listen(int port, Action<Stream> session)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            _listeners.Add(listener);
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); }
                    catch { return; }
                    lock (_sessions) _sessions.Add(client);
                    new Thread(() =>
                    {
                        try { session(client.GetStream()); }
                        catch (Exception ex) { _codec.Log("session closed: " + ex.Message); }
                        finally
                        {
                            client.Close();
                            lock (_sessions) _sessions.Remove(client);
                        }
                    }) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        void Telnet(Stream stream)
        {
            var reader = new StreamReader(stream, Encoding.ASCII);
            Action<string> write = text => { byte[] b = Encoding.ASCII.GetBytes(text); stream.Write(b, 0, b.Length); };
            write("login: ");
            string user = reader.ReadLine();
            write("Password: ");
            string password = reader.ReadLine();
            if (password == null)
                return;
            if (user != _codec.Username || password != _codec.Password)
            {
                _codec.Log("telnet: login refused for " + user);
                write("Login incorrect\r\n");
                return;
            }
            _codec.Log("telnet: " + user + " logged in");
            write("*r Login successful\r\n\r\nOK\r\n");

            bool xml = false;
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                string verb = words[0].ToLowerInvariant();
                if (verb == "xpreferences" && words.Length == 3)
                {
                    xml = words[2].Equals("xml", StringComparison.OrdinalIgnoreCase);
                    write("OK\r\n");
                }
                else if (verb == "xstatus")
                {
                    XElement status = _codec.Status(words.Skip(1).ToList());
                    write(xml ? XmlDoc(status) : Terminal(status));
                }
                else if (verb == "xcommand")
                {
                    var args = Regex.Matches(line, @"(\w+):\s*(""[^""]*""|\S+)").Cast<Match>()
                        .Select(m => new KeyValuePair<string, string>(m.Groups[1].Value, m.Groups[2].Value.Trim('"'))).ToList();
                    string path = Regex.Replace(line.Trim(), @"\s*\w+:.*$", "");
                    XElement result = _codec.Execute(path.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Skip(1).ToList(), args);
                    write(xml ? XmlDoc(result) : Terminal(result));
                }
                else
                    write(xml ? "<XmlDoc resultId=\"\"><Result status=\"Error\"/></XmlDoc>\r\n" : "ERROR\r\n");
            }
            _codec.Log("telnet: " + user + " logged out");
        }

        static string XmlDoc(XElement content)
        {
            return "<XmlDoc resultId=\"\">" + content.ToString(SaveOptions.DisableFormatting) + "</XmlDoc>\r\n";
        }

        /// <summary>
        /// The terminal form: one line a value, its path flattened, such as "*s Camera 1 Position Pan: 412".
        /// </summary>
        static string Terminal(XElement content)
        {
            var lines = new List<string>();
            if (content.Name == "Status")
                lines.AddRange(content.Elements().SelectMany(e => Flatten(e, "*s ")));
            else
            {
                lines.Add("*r " + content.Name + " (status=" + content.Attribute("status").Value + "):");
                lines.AddRange(content.Elements().SelectMany(e => Flatten(e, "*r " + content.Name + " ")));
            }
            return string.Join("\r\n", lines.Concat(new[] { "** end", "", "OK", "" }));
        }

        static IEnumerable<string> Flatten(XElement element, string path)
        {
            path += element.Name.LocalName + (element.Attribute("item") != null ? " " + element.Attribute("item").Value : "");
            return element.HasElements ? element.Elements().SelectMany(e => Flatten(e, path + " ")) : new[] { path + ": " + element.Value };
        }

        void Http(Stream stream)
        {
            var reader = new StreamReader(stream, Encoding.ASCII);
            string[] request = reader.ReadLine().Split(' ');
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string line;
            while ((line = reader.ReadLine()) != "")
                headers[line.Substring(0, line.IndexOf(':'))] = line.Substring(line.IndexOf(':') + 1).Trim();

            Action<string, string> respond = (status, body) =>
            {
                byte[] b = Encoding.UTF8.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: text/xml\r\nContent-Length: " + Encoding.UTF8.GetByteCount(body)
                    + "\r\nWWW-Authenticate: Basic realm=\"codec\"\r\nConnection: close\r\n\r\n" + body);
                stream.Write(b, 0, b.Length);
                stream.Flush();
            };
            string credentials = _codec.Username + ":" + _codec.Password;
            if (!headers.TryGetValue("Authorization", out string auth) || auth != "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials)))
            {
                _codec.Log("http: refused " + request[0] + " " + request[1] + " (wrong credentials)");
                respond("401 Unauthorized", "");
                return;
            }
            if (headers.ContainsKey("Expect"))
                stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"), 0, 25);

            if (request[0] == "GET" && request[1].StartsWith("/getxml?location=/Status"))
            {
                var path = Uri.UnescapeDataString(request[1].Substring("/getxml?location=/Status".Length)).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                respond("200 OK", "<?xml version=\"1.0\"?>" + _codec.Status(path).ToString(SaveOptions.DisableFormatting));
            }
            else if (request[0] == "POST" && request[1] == "/putxml")
            {
                var body = new char[int.Parse(headers["Content-Length"])];
                for (int read = 0; read < body.Length;)
                    read += reader.Read(body, read, body.Length - read);
                // The command path is written as nested elements down to the one whose children are its arguments.
                XElement node = XElement.Parse(new string(body));
                var path = new List<string>();
                while (node.Elements().Count() == 1 && (node.Elements().First().HasElements || node.Elements().First().Value == ""))
                {
                    node = node.Elements().First();
                    path.Add(node.Name.LocalName);
                }
                var args = node.Elements().Select(e => new KeyValuePair<string, string>(e.Name.LocalName, e.Value)).ToList();
                respond("200 OK", "<?xml version=\"1.0\"?><Command>" + _codec.Execute(path, args).ToString(SaveOptions.DisableFormatting) + "</Command>");
            }
            else
                respond("404 Not Found", "");
        }
    }
}
