// Starts the web-service stand-in; each line typed on its console is published as the latest message.
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;

namespace WebService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var service = new CynoLiaService(args);
            service.App.Start();
            Console.WriteLine($"Serving on {string.Join(", ", service.App.Urls)}; type a line to publish it as the latest message.");
            Task.Run(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    service.Publish(line);
            });
            service.App.WaitForShutdown();
        }
    }
}
