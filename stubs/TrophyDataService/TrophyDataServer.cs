// Stand-in for the trophy-data web service (trophydata.example) that the program downloads its XML and
// images from. It listens on 127.0.0.1 only and answers the requests of a proxied HttpWebRequest, whose
// request line carries the absolute URL. Each player is one XML file in the data folder named at its
// start (see sample/); the base info and game list figures are counted from the player's trophies.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace TrophyDataService
{
    public class TrophyDataServer
    {
        private static readonly string[] Kinds = { "bronze", "silver", "gold", "platinum" };
        private readonly string _dataFolder;
        private TcpListener _listener;

        public TrophyDataServer(string dataFolder)
        {
            _dataFolder = dataFolder;
        }

        /// <summary>Usage: TrophyDataService PORT DATAFOLDER</summary>
        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: TrophyDataService PORT DATAFOLDER");
                Environment.Exit(2);
            }
            TrophyDataServer server = new TrophyDataServer(args[1]);
            Console.WriteLine("Trophy data on 127.0.0.1:" + server.Start(int.Parse(args[0])) + " from " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Starts listening on 127.0.0.1 (port 0 takes a free one) and returns the port.</summary>
        public int Start(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Thread accept = new Thread(Accept);
            accept.IsBackground = true;
            accept.Start();
            return ((IPEndPoint)_listener.LocalEndpoint).Port;
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(delegate { Serve(client); });
                }
            }
            catch (SocketException)
            {
                // The listener was closed as the process ends.
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                string[] requestLine = (reader.ReadLine() ?? "").Split(' ');
                while (!string.IsNullOrEmpty(reader.ReadLine()))
                {
                    // The headers are not needed.
                }
                int status = 404;
                string type = "text/plain";
                byte[] body = Encoding.ASCII.GetBytes("not found");
                if (requestLine.Length == 3 && requestLine[0] == "GET")
                {
                    Uri url = new Uri(new Uri("http://localhost/"), requestLine[1]);
                    byte[] answer = Answer(url, out type);
                    if (answer != null)
                    {
                        status = 200;
                        body = answer;
                    }
                }
                Console.WriteLine(string.Join(" ", requestLine) + " -> " + status);
                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + (status == 200 ? " OK" : " Not Found")
                    + "\r\nContent-Type: " + type + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(body, 0, body.Length);
            }
        }

        /// <summary>The body for a request, or null when the player, game or page is unknown.</summary>
        private byte[] Answer(Uri url, out string type)
        {
            Dictionary<string, string> query = url.Query.TrimStart('?').Split('&').Select(p => p.Split(new[] { '=' }, 2))
                .Where(p => p.Length == 2).GroupBy(p => p[0]).ToDictionary(g => g.Key, g => Uri.UnescapeDataString(g.First()[1]));
            string id, game, what;
            query.TryGetValue("id", out id);
            query.TryGetValue("game", out game);
            query.TryGetValue("what", out what);
            type = "text/xml";
            string page = url.AbsolutePath.TrimStart('/');
            if (page == "ttg_provideimage.php" && what == "game" && !string.IsNullOrEmpty(id))
            {
                type = "image/png";
                return Picture(id);
            }
            XElement player = FindPlayer(id);
            if (player == null)
            {
                return null;
            }
            switch (page)
            {
                case "ttg_baseinfo.php":
                    return Xml(BaseInfo(player));
                case "ttg_gamelist.php":
                    return Xml(GameList(player));
                case "ttg_individualtrophies.php":
                    XElement played = player.Elements("GAME").FirstOrDefault(g => (string)g.Attribute("ID") == game);
                    return played == null ? null : Xml(played.Elements("TROPHY").Select(t => new XElement("TROPHY", string.Join("###",
                        (string)t.Attribute("TYPE"), (string)t.Attribute("NAME"), (string)t.Attribute("DESCRIPTION"), (string)t.Attribute("DATE") ?? ""))));
                case "ttg_provideimage.php":
                    type = "image/png";
                    return what == "avatar" ? Picture((string)player.Attribute("PSNID")) : null;
            }
            return null;
        }

        /// <summary>The player whose PSNID matches the ID without regard to case.</summary>
        private XElement FindPlayer(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            return Directory.GetFiles(_dataFolder, "*.xml").Select(XElement.Load)
                .FirstOrDefault(p => string.Equals((string)p.Attribute("PSNID"), id, StringComparison.OrdinalIgnoreCase));
        }

        private static IEnumerable<XElement> BaseInfo(XElement player)
        {
            List<XElement> trophies = player.Descendants("TROPHY").ToList();
            yield return new XElement("PSNID", (string)player.Attribute("PSNID"));
            yield return new XElement("LEVEL", (string)player.Attribute("LEVEL"));
            yield return new XElement("PROGRESS", Progress(trophies));
            foreach (string kind in Kinds)
            {
                yield return new XElement(kind.ToUpperInvariant(), Earned(trophies, kind));
            }
        }

        private static IEnumerable<XElement> GameList(XElement player)
        {
            return player.Elements("GAME").Select((game, n) =>
            {
                List<XElement> trophies = game.Elements("TROPHY").ToList();
                IEnumerable<object> fields = new object[] { n + 1, (string)game.Attribute("NAME"), Progress(trophies) }
                    .Concat(Kinds.Select(kind => (object)Earned(trophies, kind)))
                    .Concat(new object[] { (string)game.Attribute("ID") });
                return new XElement("GAME", string.Join("###", fields));
            });
        }

        /// <summary>The share of the trophies earned, in whole per cent.</summary>
        private static int Progress(List<XElement> trophies)
        {
            return trophies.Count == 0 ? 0 : trophies.Count(IsEarned) * 100 / trophies.Count;
        }

        private static int Earned(List<XElement> trophies, string kind)
        {
            return trophies.Count(t => IsEarned(t) && (string)t.Attribute("TYPE") == kind);
        }

        private static bool IsEarned(XElement trophy)
        {
            return !string.IsNullOrEmpty((string)trophy.Attribute("DATE"));
        }

        private static byte[] Xml(IEnumerable<XElement> items)
        {
            return Encoding.UTF8.GetBytes(new XDocument(new XDeclaration("1.0", "utf-8", null), new XElement("DATA", items)).ToString());
        }

        /// <summary>A 64 by 64 PNG in a colour taken from the ID, showing the ID's first letter.</summary>
        private static byte[] Picture(string id)
        {
            int hash = id.ToLowerInvariant().Aggregate(17, (h, c) => h * 31 + c) & 0xffffff;
            using (Bitmap bitmap = new Bitmap(64, 64))
            using (Graphics g = Graphics.FromImage(bitmap))
            using (Font font = new Font(FontFamily.GenericSansSerif, 28, FontStyle.Bold, GraphicsUnit.Pixel))
            using (MemoryStream png = new MemoryStream())
            {
                g.Clear(Color.FromArgb(hash >> 16, (hash >> 8) & 0xff, hash & 0xff));
                g.DrawString(id.Substring(0, 1).ToUpperInvariant(), font, Brushes.White, 18, 14);
                bitmap.Save(png, ImageFormat.Png);
                return png.ToArray();
            }
        }
    }
}
