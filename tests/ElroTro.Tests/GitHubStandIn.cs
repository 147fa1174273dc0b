/*
 * Sets up a test's GitHub. Repositories live under RootDirectoryPath/owner/name and are built with
 * the git command line. GitHubServer serves them, and the launcher's GitHubApiUri and GitHubRawUri
 * settings are pointed at its prefix. The owner and repository names are read by reflection from
 * GitHubService's private constants, so the tests follow whatever the service asks for. Dispose
 * stops the server and reloads the settings, undoing the redirection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using ElroTro.Properties;
using ElroTro.Services;
using GitHub;

namespace ElroTro.Tests
{
    /// <summary>
    /// Git repositories, named by GitHubService's constants, served by the GitHub stand-in on a
    /// free loopback port, with the launcher's settings pointed at it while the test runs.
    /// </summary>
    internal sealed class GitHubStandIn : IDisposable
    {
        private readonly GitHubServer m_server;

        public GitHubStandIn(string rootDirectoryPath)
        {
            RootDirectoryPath = rootDirectoryPath;

            // Port 0 lets the system pick a free loopback port. The listener is stopped at once so
            // that the server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Prefix = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();

            m_server = new GitHubServer(rootDirectoryPath, Prefix);
            m_server.Start();
            // Settings.Default is shared by the whole process, which is why the test classes that
            // use this share one collection.
            Settings.Default["GitHubApiUri"] = Prefix;
            Settings.Default["GitHubRawUri"] = Prefix;
        }

        public static string RepositoryOwner => Constant("RepositoryOwner");

        public static string RepositoryName => Constant("RepositoryName");

        public static string LauncherRepositoryName => Constant("LauncherRepositoryName");

        public string RootDirectoryPath { get; }

        public string Prefix { get; }

        /// <summary>
        /// Commits the file on the branch of the repository, creating both as needed, and gives
        /// the commit's SHA.
        /// </summary>
        public string Commit(string name, string branch, string filePath, string content)
        {
            var repositoryPath = Path.Combine(RootDirectoryPath, RepositoryOwner, name);
            if (!Directory.Exists(repositoryPath))
            {
                Directory.CreateDirectory(repositoryPath);
                // init -b names the first branch, so the first commit lands on the requested
                // branch.
                Git(repositoryPath, "init -q -b " + branch);
            }
            else
            {
                // "branch --list" prints nothing when the branch is absent. In that case "-b"
                // creates it from the current HEAD, so a new branch starts from the branch that
                // was committed to last.
                Git(repositoryPath, $"checkout -q {(Git(repositoryPath, "branch --list " + branch) == "" ? "-b " : "")}{branch}");
            }

            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(repositoryPath, filePath)));
            File.WriteAllText(Path.Combine(repositoryPath, filePath), content);
            Git(repositoryPath, "add -A");
            // The name and email are given on the command itself, so the commit works where git
            // has no identity configured.
            Git(repositoryPath, "-c user.name=Test -c user.email=test@localhost commit -q -m \"" + filePath + "\"");
            // Gives the new commit's full SHA; Git trims the trailing newline.
            return Git(repositoryPath, "rev-parse HEAD");
        }

        /// <summary>
        /// Makes a lightweight tag on the HEAD of whichever branch was checked out last.
        /// </summary>
        public void Tag(string name, string tag) => Git(Path.Combine(RootDirectoryPath, RepositoryOwner, name), "tag " + tag);

        public void Dispose()
        {
            m_server.Dispose();
            // Reload drops the in-memory values set in the constructor and reads the stored
            // settings again.
            Settings.Default.Reload();
        }

        private static string Constant(string name)
            => (string)typeof(GitHubService).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue();

        private static string Git(string repositoryPath, string arguments)
        {
            var startInfo = new ProcessStartInfo("git", arguments) { WorkingDirectory = repositoryPath, UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(startInfo))
            {
                // Standard output is read to its end before WaitForExit, so a full pipe cannot
                // stall git. Standard error is not redirected.
                var output = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException($"git {arguments} exited with {process.ExitCode}.");
                return output;
            }
        }
    }
}
