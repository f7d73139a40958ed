// Stand-in for the hub server: starts HubServer on 127.0.0.1 and runs until it is stopped.
using System;
using System.Threading;

namespace HubStub
{
    /// <summary>
    /// HubStub &lt;port&gt;: runs the stand-in hub until the process is stopped.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var server = new HubServer(int.Parse(args[0]));
            Console.WriteLine("hub stand-in listening on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
