// Stand-in for the box: starts it on 127.0.0.1 and reads "register CODE" lines from the console.
using System;
using System.Threading;

namespace BoxStub
{
    internal static class Program
    {
        /// <summary>
        /// Arguments: --port N (HTTP port, 80 by default), --announce HOST:PORT (where the UDP
        /// announcements go, 127.0.0.1:8513 by default), --data FILE (starting data, boxdata.json
        /// by default).
        /// </summary>
        private static void Main(string[] args)
        {
            int port = 80;
            string announceHost = "127.0.0.1";
            int announcePort = 8513;
            string dataFile = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port":
                        port = int.Parse(args[i + 1]);
                        break;
                    case "--announce":
                        string[] target = args[i + 1].Split(':');
                        announceHost = target[0];
                        announcePort = int.Parse(target[1]);
                        break;
                    case "--data":
                        dataFile = args[i + 1];
                        break;
                }
            }

            var box = new Box(port, announceHost, announcePort, dataFile);
            box.Logged += line => Console.WriteLine(DateTime.Now.ToString("HH:mm:ss ") + line);
            box.Start();
            Console.WriteLine($"Box-Stand-in auf http://127.0.0.1:{port}/, Ankündigungen an {announceHost}:{announcePort}, Client {box.ClientVersion}.");
            Console.WriteLine("Keine Display-Lizenz. \"register CODE\" registriert ein Gerät.");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 2 && words[0] == "register")
                {
                    box.Register(words[1]);
                    Console.WriteLine("Gerät " + words[1] + " registriert.");
                }
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
