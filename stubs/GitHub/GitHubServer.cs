// Stand-in for GitHub, which can't be had here: serves the git repositories under a root folder
// as the launcher calls GitHub's API and raw file host.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace GitHub
{
    /// <summary>
    /// Serves &lt;root&gt;/&lt;owner&gt;/&lt;name&gt; git repositories over HTTP, answering from git: the
    /// API calls the launcher makes (under an optional api/v3/ prefix), zipballs and raw files.
    /// </summary>
    public sealed class GitHubServer : IDisposable
    {
        #region Fields

        private readonly string m_rootDirectoryPath;
        private readonly string m_prefix;
        private readonly HttpListener m_listener = new HttpListener();

        #endregion

        #region Constructors

        /// <param name="rootDirectoryPath">Folder that holds the repositories as &lt;owner&gt;/&lt;name&gt;.</param>
        /// <param name="prefix">Loopback prefix to listen on, ending with a slash.</param>
        public GitHubServer(string rootDirectoryPath, string prefix)
        {
            m_rootDirectoryPath = Path.GetFullPath(rootDirectoryPath);
            m_prefix = prefix;
            m_listener.Prefixes.Add(prefix);
        }

        #endregion

        #region Methods: Public

        public void Start()
        {
            m_listener.Start();
            Task.Run(ListenAsync);
        }

        public void Dispose() => m_listener.Close();

        #endregion

        #region Methods: Private

        private async Task ListenAsync()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await m_listener.GetContextAsync();
                }
                catch (Exception) when (!m_listener.IsListening)
                {
                    return;
                }

                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            try
            {
                var path = context.Request.Url.AbsolutePath.Substring(new Uri(m_prefix).AbsolutePath.Length);
                var segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToList();
                if (segments.Count >= 2 && segments[0] == "api" && segments[1] == "v3")
                    segments.RemoveRange(0, 2);

                var (contentType, body) = Route(segments);
                context.Response.StatusCode = body == null ? 404 : 200;
                context.Response.ContentType = body == null ? "application/json" : contentType;
                body = body ?? Json(new Dictionary<string, object> { ["message"] = "Not Found" });
                if ((context.Request.Headers["Accept-Encoding"] ?? string.Empty).Contains("gzip"))
                {
                    body = Gzip(body);
                    context.Response.AddHeader("Content-Encoding", "gzip");
                }
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                context.Response.StatusCode = 500;
            }
            finally
            {
                context.Response.Close();
            }
        }

        /// <summary>
        /// Gives the content type and body of the answer, or a null body where nothing is found.
        /// </summary>
        private (string contentType, byte[] body) Route(List<string> segments)
        {
            const string json = "application/json";
            int count = segments.Count;

            if (count >= 3 && segments[0] == "repos")
            {
                string owner = segments[1], name = segments[2], repositoryPath = Path.Combine(m_rootDirectoryPath, owner, name);
                if (!Directory.Exists(repositoryPath))
                    return (json, null);
                // GitHub's repository object has many more fields, but this stub sends only id,
                // name and full_name, and the id is the repository's place in GetRepositoryPaths
                // rather than a fixed number.
                if (count == 3)
                    return (json, Json(new Dictionary<string, object> { ["id"] = GetRepositoryPaths().IndexOf(repositoryPath) + 1, ["name"] = name, ["full_name"] = owner + "/" + name }));
                if (count == 5 && segments[3] == "releases" && segments[4] == "latest")
                    return (json, GetLatestRelease(repositoryPath, owner, name));
                // GitHub answers a zipball call with a redirect to its download host, but this
                // stub sends the zip itself in the answer.
                if (segments[3] == "zipball")
                    return ("application/zip", GetZipball(repositoryPath, owner, name, count == 4 ? "HEAD" : string.Join("/", segments.Skip(4))));
            }

            if (count >= 4 && segments[0] == "repositories" && int.TryParse(segments[1], out int id))
            {
                var repositoryPaths = GetRepositoryPaths();
                if (id < 1 || id > repositoryPaths.Count)
                    return (json, null);
                if (segments[2] == "branches")
                    return (json, GetBranch(repositoryPaths[id - 1], string.Join("/", segments.Skip(3))));
                if (count == 4 && segments[2] == "commits")
                    return (json, GetCommit(repositoryPaths[id - 1], segments[3]));
            }

            if (count >= 4)
                return ("text/plain", Git(Path.Combine(m_rootDirectoryPath, segments[0], segments[1]), $"show \"{segments[2]}:{string.Join("/", segments.Skip(3))}\""));

            return (json, null);
        }

        private byte[] GetBranch(string repositoryPath, string branch)
        {
            // A branch answer holds only the name and the commit sha, whereas GitHub's also
            // carries links and a protected flag.
            var sha = GitText(repositoryPath, $"rev-parse --verify --quiet \"refs/heads/{branch}^{{commit}}\"");
            return sha == null ? null : Json(new Dictionary<string, object> { ["name"] = branch, ["commit"] = new Dictionary<string, object> { ["sha"] = sha } });
        }

        private byte[] GetCommit(string repositoryPath, string sha)
        {
            var lines = GitText(repositoryPath, $"show -s --format=%H%n%cI \"{sha}^{{commit}}\"")?.Split('\n');
            // This stub fills only the sha and the committer date, whereas GitHub's commit object
            // carries many more fields.
            return lines == null
                       ? null
                       : Json(new Dictionary<string, object>
                              {
                                  ["sha"] = lines[0],
                                  ["commit"] = new Dictionary<string, object> { ["committer"] = new Dictionary<string, object> { ["date"] = lines[1] } }
                              });
        }

        /// <summary>
        /// The newest tag by version, with this server's zipball of it.
        /// </summary>
        private byte[] GetLatestRelease(string repositoryPath, string owner, string name)
        {
            // GitHub's latest release is the newest published release that is not a prerelease,
            // but this stub takes the tag with the highest version once leading v letters are
            // dropped, skips tags that don't parse, and sends only tag_name and zipball_url.
            var tag = (GitText(repositoryPath, "tag") ?? string.Empty)
                      .Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
                      .Select(text => (text, version: Version.TryParse(text.TrimStart('v'), out Version version) ? version : null))
                      .Where(candidate => candidate.version != null)
                      .OrderByDescending(candidate => candidate.version)
                      .Select(candidate => candidate.text)
                      .FirstOrDefault();

            return tag == null
                       ? null
                       : Json(new Dictionary<string, object> { ["tag_name"] = tag, ["zipball_url"] = $"{m_prefix}repos/{owner}/{name}/zipball/{tag}" });
        }

        /// <summary>
        /// The zip of the ref as GitHub makes it: one root folder, folder entries, and the commit
        /// SHA as the comment.
        /// </summary>
        private byte[] GetZipball(string repositoryPath, string owner, string name, string reference)
        {
            var sha = GitText(repositoryPath, $"rev-parse --verify --quiet \"{reference}^{{commit}}\"");
            return sha == null ? null : Git(repositoryPath, $"archive --format=zip --prefix={owner}-{name}-{sha.Substring(0, 7)}/ {sha}");
        }

        /// <summary>
        /// The repositories in a fixed order; a repository's id is its place in it, from 1.
        /// </summary>
        private List<string> GetRepositoryPaths()
            => Directory.GetDirectories(m_rootDirectoryPath)
                        .SelectMany(Directory.GetDirectories)
                        .OrderBy(path => path, StringComparer.Ordinal)
                        .ToList();

        /// <summary>
        /// The body gzipped, as GitHub sends it where the request accepts gzip.
        /// </summary>
        private static byte[] Gzip(byte[] body)
        {
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionLevel.Fastest))
                    gzip.Write(body, 0, body.Length);
                return output.ToArray();
            }
        }

        private static byte[] Json(Dictionary<string, object> value) => Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(value));

        private static string GitText(string repositoryPath, string arguments)
        {
            var output = Git(repositoryPath, arguments);
            return output == null ? null : Encoding.UTF8.GetString(output).Trim();
        }

        /// <summary>
        /// Runs git in the repository and gives its output, or null where it fails.
        /// </summary>
        private static byte[] Git(string repositoryPath, string arguments)
        {
            if (!Directory.Exists(repositoryPath))
                return null;

            var startInfo = new ProcessStartInfo("git", $"-C \"{repositoryPath}\" {arguments}")
                            {
                                UseShellExecute = false,
                                RedirectStandardOutput = true,
                                RedirectStandardError = true
                            };
            using (var process = Process.Start(startInfo))
            using (var output = new MemoryStream())
            {
                var error = process.StandardError.ReadToEndAsync();
                process.StandardOutput.BaseStream.CopyTo(output);
                process.WaitForExit();
                error.Wait();
                return process.ExitCode == 0 ? output.ToArray() : null;
            }
        }

        #endregion
    }
}
