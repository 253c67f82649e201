// Stand-in for the city's Agili Blue web service: serves it on the URL prefix given as argument.
using System;
using System.Threading;

namespace AgiliBlueServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("uso: mono AgiliBlueServer.exe http://localhost:8099/api/");
                return 2;
            }
            new ServidorAgiliBlue(args[0]).Inicia();
            Console.WriteLine("Agili Blue (stand-in) ouvindo em " + args[0]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
