// Stand-in for the supply market web service: starts it on the address given as the argument, by
// default the one that the plug-ins' shipped settings (SupplyMarketConfig.json) name.
using System;
using System.IO;
using System.Net;
using System.Text.Json.Nodes;
using System.Threading;

namespace SupplyMarket
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : DefaultAddress();
            using (HttpListener listener = Market.Start(address))
            {
                Console.WriteLine("Supply market stand-in listening on " + address);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        private static string DefaultAddress()
        {
            JsonNode settings = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "SupplyMarketConfig.json")));
            return new Uri((string)settings["TokenAPIUrl"]).GetLeftPart(UriPartial.Authority) + "/";
        }
    }
}
