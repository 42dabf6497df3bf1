// A plain stand-in for the game's upgrade server, not the real server: answers from its folder's settings.json and files.
using ICSharpCode.SharpZipLib.Checksum;
using LitJson;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace UpgradeServer
{
    public class StandInServer
    {
        public string Folder { get; private set; }
        public int Port { get; private set; }
        private TcpListener listener;

        public StandInServer(string folder)
        {
            Folder = Path.GetFullPath(folder);
        }

        public int Start(int port = 0)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
            return Port;
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        private static string ReadLine(Stream s)
        {
            var sb = new StringBuilder();
            int b;
            while ((b = s.ReadByte()) >= 0 && b != '\n')
            {
                if (b != '\r')
                {
                    sb.Append((char)b);
                }
            }
            return b < 0 && sb.Length == 0 ? null : sb.ToString();
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    NetworkStream s = client.GetStream();
                    s.ReadTimeout = 5000;
                    string line = ReadLine(s);
                    if (string.IsNullOrEmpty(line))
                    {
                        return; // a plain connect, e.g. the client's gateway reachability test
                    }
                    var head = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    string h;
                    while (!string.IsNullOrEmpty(h = ReadLine(s)))
                    {
                        int i = h.IndexOf(':');
                        if (i > 0)
                        {
                            head[h.Substring(0, i).Trim()] = h.Substring(i + 1).Trim();
                        }
                    }
                    byte[] body = new byte[head.TryGetValue("Content-Length", out string len) ? int.Parse(len) : 0];
                    for (int n = 0, r; n < body.Length; n += r)
                    {
                        if ((r = s.Read(body, n, body.Length - n)) <= 0)
                        {
                            break;
                        }
                    }
                    string[] parts = line.Split(' ');
                    string host = head.TryGetValue("Host", out string hv) ? hv : "";
                    string path = parts[1];
                    if (path.StartsWith("http"))
                    {
                        var uri = new Uri(path);
                        path = uri.AbsolutePath;
                        host = host == "" ? uri.Authority : host;
                    }
                    int code = 200;
                    string type = "application/json; charset=utf-8";
                    byte[] answer;
                    JsonData set = Settings();
                    int fileAt = path.IndexOf("/files/");
                    if (List(set, "failHosts").Contains(host.Split(':')[0]))
                    {
                        code = 503;
                        answer = Encoding.UTF8.GetBytes("{\"error\":\"failHost\"}");
                    }
                    else if (parts[0] == "GET" && fileAt >= 0)
                    {
                        string file = Path.Combine(Folder, Path.GetFileName(Uri.UnescapeDataString(path.Substring(fileAt + 7))));
                        code = File.Exists(file) ? 200 : 404;
                        answer = code == 200 ? File.ReadAllBytes(file) : new byte[0];
                        type = "application/octet-stream";
                    }
                    else if (parts[0] == "POST" && path.EndsWith("/interface"))
                    {
                        JsonData a = Answer(set, JsonMapper.ToObject(Encoding.UTF8.GetString(body)), "http://" + host + "/files/");
                        code = a == null ? 404 : 200;
                        answer = Encoding.UTF8.GetBytes(a == null ? "{\"error\":\"unknown action\"}" : a.ToJson());
                    }
                    else
                    {
                        code = 404;
                        answer = new byte[0];
                    }
                    Console.WriteLine("{0} {1} (Host {2}) -> {3}", parts[0], parts[1], host, code);
                    string status = code == 200 ? "OK" : code == 404 ? "Not Found" : "Service Unavailable";
                    byte[] top = Encoding.ASCII.GetBytes("HTTP/1.1 " + code + " " + status + "\r\nContent-Type: " + type
                        + "\r\nContent-Length: " + answer.Length + "\r\nConnection: close\r\n\r\n");
                    s.Write(top, 0, top.Length);
                    s.Write(answer, 0, answer.Length);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("request failed: " + e.Message);
            }
        }

        private JsonData Settings()
        {
            string file = Path.Combine(Folder, "settings.json");
            return JsonMapper.ToObject(File.Exists(file) ? File.ReadAllText(file) : "{}");
        }

        private static string Str(JsonData d, string key)
        {
            return d.ContainsKey(key) && d[key] != null ? d[key].ToString() : "";
        }

        private static int Int(JsonData d, string key)
        {
            return int.TryParse(Str(d, key), out int v) ? v : 0;
        }

        private static List<string> List(JsonData d, string key)
        {
            var list = new List<string>();
            for (int i = 0; d.ContainsKey(key) && d[key].IsArray && i < d[key].Count; i++)
            {
                list.Add(d[key][i].ToString());
            }
            return list;
        }

        private JsonData Answer(JsonData set, JsonData req, string urlPath)
        {
            var a = new JsonData();
            string action = Str(req, "action");
            if (action == "gateway")
            {
                a["tag"] = Int(req, "tag");
                a["ip"] = "127.0.0.1";
                a["port"] = Port;
                return a;
            }
            if (action != "version")
            {
                return null;
            }
            string stopped = Str(set, "stopped").ToLower();
            int status = stopped == "true" || stopped == "1" ? 2 : Int(req, "clientVer") < Int(set, "clientVer") ? 3
                : Int(req, "resVer") < Int(set, "resVer") ? 4 : 1;
            a["status"] = status;
            foreach (string k in new[] { "notice", "clientVerStr", "cfgData" })
            {
                a[k] = Str(set, k);
            }
            foreach (string k in new[] { "resVer", "dynVer", "dbVer", "cfgVer", "tester" })
            {
                a[k] = Int(set, k);
            }
            if (set.ContainsKey("monitor"))
            {
                a["ip"] = Str(set["monitor"], "ip");
                a["port"] = Int(set["monitor"], "port");
            }
            if (status == 3)
            {
                a["fileUrl"] = Str(set, "fileUrl");
                string apk = Files("*.apk").FirstOrDefault();
                if (apk != null)
                {
                    a["installFile"] = Entry(urlPath, apk);
                }
            }
            else if (status == 4)
            {
                var list = new JsonData();
                list.SetJsonType(JsonType.Array);
                foreach (string zip in Files("*.zip"))
                {
                    JsonData e = Entry(urlPath, zip);
                    e["isCfg"] = 0;
                    list.Add(e);
                }
                a["resDatas"] = list;
            }
            return a;
        }

        private IEnumerable<string> Files(string pattern)
        {
            return Directory.GetFiles(Folder, pattern).OrderBy(f => f, StringComparer.Ordinal);
        }

        private static JsonData Entry(string urlPath, string file)
        {
            byte[] bytes = File.ReadAllBytes(file);
            var crc = new Crc32();
            crc.Update(bytes);
            var e = new JsonData();
            e["urlPath"] = urlPath;
            e["path"] = Uri.EscapeDataString(Path.GetFileName(file));
            e["name"] = Path.GetFileName(file);
            e["size"] = bytes.Length;
            e["crc"] = crc.Value;
            return e;
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            var server = new StandInServer(args.Length > 0 ? args[0] : ".");
            Console.WriteLine(server.Start(args.Length > 1 ? int.Parse(args[1]) : 0));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
