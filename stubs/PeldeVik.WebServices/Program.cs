// Starts the PeldeVik.WebServices stand-in: --port <n> (default 5443), --data <file> (default data.json beside it).
using System;
using System.IO;

namespace PeldeVik.WebServices.StandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = 5443;
            var dataFile = Path.Combine(AppContext.BaseDirectory, "data.json");
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--data") dataFile = args[i + 1];
            }
            var app = Server.Build(port, dataFile);
            Console.WriteLine($"PeldeVik.WebServices stand-in on https://localhost:{port}{Server.PathBase}");
            app.Run();
        }
    }
}
