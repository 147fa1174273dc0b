// Stand-in for GitHub, which can't be had here: serves the git repositories under a root folder
// as the launcher calls GitHub's API and raw file host.
using System;
using System.Threading;

namespace GitHub
{
    internal static class Program
    {
        /// <summary>
        /// GitHub.exe &lt;root folder&gt; &lt;loopback prefix, such as http://localhost:8123/&gt;
        /// </summary>
        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: GitHub.exe <root folder of <owner>/<name> repositories> <prefix, such as http://localhost:8123/>");
                return 2;
            }

            using (var server = new GitHubServer(args[0], args[1]))
            {
                server.Start();
                Console.WriteLine($"Serving '{args[0]}' at {args[1]}. Ctrl+C stops.");
                Thread.Sleep(Timeout.Infinite);
            }

            return 0;
        }
    }
}
