// Stand-in for the promotion web service, written for this project: the command line start.
using System;
using System.Globalization;
using System.Threading;

namespace PromotServer
{
    public static class Program
    {
        const string Usage = "usage: PromotServer [--port 8090] [--data FILE] [--page-size 3] [--expire-after SECONDS]";

        public static int Main(string[] args)
        {
            int port = 8090;
            string dataFile = null;
            int pageSize = 3;
            double expireAfter = 0;
            try
            {
                for (int i = 0; i < args.Length; i += 2)
                {
                    string value = args[i + 1];
                    switch (args[i])
                    {
                        case "--port": port = int.Parse(value, CultureInfo.InvariantCulture); break;
                        case "--data": dataFile = value; break;
                        case "--page-size": pageSize = int.Parse(value, CultureInfo.InvariantCulture); break;
                        case "--expire-after": expireAfter = double.Parse(value, CultureInfo.InvariantCulture); break;
                        default: throw new ArgumentException(args[i]);
                    }
                }
            }
            catch (Exception)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            PromotServerHost host = new PromotServerHost(dataFile, pageSize, expireAfter);
            host.Start(port);
            Console.WriteLine("PromotServer listening on " + host.Address + " (page size " + pageSize
                + (expireAfter > 0 ? ", image links expire after " + expireAfter.ToString(CultureInfo.InvariantCulture) + " s" : "") + "); Ctrl+C stops it");

            ManualResetEvent stopped = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stopped.Set();
            };
            stopped.WaitOne();
            host.Stop();
            return 0;
        }
    }
}
