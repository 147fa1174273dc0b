/*
 * Talks to GitHub for the installer. Through the Octokit client it reads the launcher's latest
 * release and the head commit of a branch. Through a plain HttpClient it fetches a branch's
 * version.txt as raw text and streams the repository zipball to disk. The constructor builds both
 * clients and both base URIs once, and each later call only picks the branch part. GetBranchRef
 * maps the branch enum to the ref name shared by the commit lookup, the version file and the
 * Development archive URL. The constructor also changes process-wide ServicePointManager settings,
 * so they apply to every connection in the application, not only to this class.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using ElroTro.Models;
using ElroTro.Properties;
using Octokit;

namespace ElroTro.Services
{
    internal class GitHubService : IGitHubService
    {
        #region Constructors

        /// <summary>
        /// Builds every client and URI up front, so the instance is usable as soon as it is
        /// constructed; the application service is kept for the path helpers used before a
        /// download.
        /// </summary>
        public GitHubService(IApplicationService applicationService)
        {
            m_applicationService = applicationService;

            // Zipball URL with no ref; GetRepositoryArchive uses it as is for Stable, which gives
            // GitHub's default branch, and appends a ref only for Development.
            m_repositoryArchiveUri = new Uri(Settings.Default.GitHubApiUri + "repos/" + RepositoryOwner + "/" + RepositoryName + "/zipball");
            // The literal {branch} token is a template slot, filled by plain string replacement in
            // GetHardcoreSKVersion rather than by URI formatting.
            m_versionFileUri = new Uri(Settings.Default.GitHubRawUri + RepositoryOwner + "/" + RepositoryName + "/{branch}/version.txt");

            // One HttpClient is kept for the service's lifetime; the handler transparently
            // decompresses gzip and deflate bodies, which is what lets CreateGetRequest ask for
            // them.
            m_httpClient = new HttpClient(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate });
            m_httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 10.0; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/64.0.3282.168 Safari/537.36 OPR/51.0.2830.40");

            // Octokit client authenticated with the token constant; all API calls below go through
            // it, so rate limits and permissions are those of that token.
            m_gitHubClient = new GitHubClient(new ProductHeaderValue(LauncherRepositoryName, "1.0"), new Uri(Settings.Default.GitHubApiUri)) { Credentials = new Credentials(Token) };

            // This setter is static and global: it restricts every ServicePointManager-based
            // connection in the process to TLS 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // ConnectionLeaseTimeout is in milliseconds, so connections to the API host are closed
            // almost immediately after serving a request instead of being reused.
            ServicePointManager.FindServicePoint(m_repositoryArchiveUri).ConnectionLeaseTimeout = 1;
        }

        #endregion


        #region IGitHubService

        /// <summary>
        /// Returns Octokit's task without awaiting it, so any API failure surfaces at the caller's
        /// await, not here.
        /// </summary>
        public Task<Release> GetLastLauncherRelease()
        {
            m_trace.Info("Get launcher latest release info");

            return m_gitHubClient.Repository.Release.GetLatest(RepositoryOwner, LauncherRepositoryName);
        }

        /// <summary>
        /// Makes three sequential API calls: the repository for its numeric Id, the branch for its
        /// head commit SHA, then that commit for its committer date.
        /// </summary>
        public async Task<LastCommitInfo> GetLastCommitInfo(BranchTypeModel branchType)
        {
            m_trace.Info("Getting repository info.");
            var rep = await m_gitHubClient.Repository.Get(RepositoryOwner, RepositoryName);

            m_trace.Info("Getting branch info.");
            var branchRef = GetBranchRef(branchType);
            // Despite the variable name, this is the branch chosen by branchType, not necessarily
            // the repository's default branch.
            var defaultBranch = await m_gitHubClient.Repository.Branch.Get(rep.Id, branchRef);

            m_trace.Info("Getting last commit info.");
            var lastCommit = await m_gitHubClient.Repository.Commit.Get(rep.Id, defaultBranch.Commit.Sha);
            m_trace.Info("Last commit: " + lastCommit.Sha + ".");

            // The committer date, not the author date, is used, converted to UTC, together with
            // the full commit SHA.
            return new LastCommitInfo(lastCommit.Commit.Committer.Date.UtcDateTime, lastCommit.Sha);
        }

        /// <summary>
        /// Reads only the first line of the branch's version.txt and reduces it to major.minor. The
        /// line must hold exactly two space-separated tokens, and the second must have exactly
        /// three dot-separated parts. For example, "Version 1.2.3" gives ["Version", "1.2.3"], then
        /// ["1", "2", "3"], and returns "1.2". Any other shape, or an empty body, logs a message
        /// and returns null.
        /// </summary>
        public async Task<string> GetHardcoreSKVersion(BranchTypeModel branchType)
        {            
            m_trace.Info("Getting remote VALLELOR version.");

            var branchRef = GetBranchRef(branchType);
            var requestUri = new Uri(m_versionFileUri.ToString().Replace("{branch}", branchRef));

            // Passing false leaves Accept-Encoding off this request; ResponseContentRead buffers
            // the whole small file before SendAsync completes.
            using (var request = CreateGetRequest(requestUri, false))
            using (var response = await m_httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead))
            {
                // A non-2xx status, such as 404 for a missing branch, throws HttpRequestException
                // here instead of reaching the null returns below.
                response.EnsureSuccessStatusCode();

                var content = await response.Content.ReadAsStringAsync();
                using (var sr = new StringReader(content))
                {
                    var versionLine = sr.ReadLine();
                    // ReadLine returns null only when the body is empty.
                    if (versionLine == null)
                    {
                        m_trace.Info("VALLELOR version response is corrupted.");
                        return null;
                    }

                    // RemoveEmptyEntries makes repeated spaces count as one separator.
                    var parts = versionLine.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length != 2)
                    {
                        m_trace.Info("VALLELOR version line is corrupted.");
                        return null;
                    }

                    var versionPart = parts[1];
                    parts = versionPart.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length != 3)
                    {
                        m_trace.Info("VALLELOR version format is corrupted.");
                        return null;
                    }

                    // The third, patch component is dropped.
                    var result = parts[0] + "." + parts[1];

                    m_trace.Info("Remote VALLELOR version = " + result);

                    return result;
                }
            }
        }
        
        /// <summary>
        /// Streams the zipball straight to downloadFilePath, overwriting any existing file, without
        /// holding the whole archive in memory. An empty path throws ArgumentNullException just
        /// like a null one.
        /// </summary>
        public async Task GetRepositoryArchive(BranchTypeModel branchType, string downloadFilePath, ProgressObserver observer = null)
        {
            if (string.IsNullOrEmpty(downloadFilePath))
                throw new ArgumentNullException("downloadFilePath");

            // The parent directory is passed to EnsureDirectory before File.Open creates the file
            // inside it.
            var parentDir = m_applicationService.GetParentDirectory(downloadFilePath);
            m_applicationService.EnsureDirectory(parentDir);

            var requestUri = m_repositoryArchiveUri;

            // Stable keeps the bare zipball URL; only Development gets an explicit "/development"
            // ref appended.
            if (branchType == BranchTypeModel.Development)
            {
                var branchRef = GetBranchRef(branchType);
                requestUri = new Uri(m_repositoryArchiveUri + "/" + branchRef);
            }

            m_trace.Info("Preparing to download.");

            // ResponseHeadersRead completes as soon as the headers arrive, so the body is read
            // incrementally in the loop below.
            using (var request = CreateGetRequest(requestUri, true))
            using (var response = await m_httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
            {
                response.EnsureSuccessStatusCode();

                m_trace.Info("Starting repository download.");

                using (var responseStream = await response.Content.ReadAsStreamAsync())
                using (var destinationStream = File.Open(downloadFilePath, System.IO.FileMode.Create))
                {
                    m_trace.Info("Downloading repository to '" + downloadFilePath + "'...");

                    // Using arbitrary buffer size.
                    const int bufferSize = 1024 * 80;

                    // Zero means the total size is not known yet.
                    long contentLength = 0;
                    long totalBytesRead = 0;
                    var buffer = new byte[bufferSize];
                    
                    while (true)
                    {
                        // A zero-byte read marks the end of the stream.
                        var bytesRead = await responseStream.ReadAsync(buffer, 0, buffer.Length);
                        if (bytesRead == 0)
                            break;

                        // On the first chunk this is always true, so the first report carries a
                        // raw byte count even when the header exists; later chunks report a
                        // percentage. Without a Content-Length header, GetValueOrDefault yields 0,
                        // the flag stays true and every report is a byte count.
                        var isIndeterminate = contentLength == 0;
                        if (isIndeterminate)
                            contentLength = response.Content.Headers.ContentLength.GetValueOrDefault();

                        await destinationStream.WriteAsync(buffer, 0, bytesRead);

                        // Example: with Content-Length 1,000,000 and full 81,920-byte chunks, the
                        // second report gives 163,840 * 100.0 / 1,000,000 = 16.384 percent.
                        totalBytesRead += bytesRead;
                        
                        // Report download progress, if observer provided.
                        observer?.Report(isIndeterminate, isIndeterminate ? totalBytesRead : totalBytesRead * 100.0 / contentLength);
                    }
                }
            }

            m_trace.Info("Downloading is complete.");
        }

        #endregion

        
        #region Private methods.    
        
        /// <summary>
        /// Maps the branch enum to its git ref name; any other enum value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private string GetBranchRef(BranchTypeModel branchType)
        {
            switch (branchType)
            {
                case BranchTypeModel.Stable: return "master";
                case BranchTypeModel.Development: return "development";
                default: throw new ArgumentOutOfRangeException(string.Format("Unknown '{0}' value: '{1}'.", nameof(branchType), branchType));
            }
        }
        
        /// <summary>
        /// Builds a browser-like GET with Accept and Accept-Language headers; Accept-Encoding is
        /// added only when gzipResponse is true, and both callers pass the flag explicitly.
        /// </summary>
        private static HttpRequestMessage CreateGetRequest(Uri uri, bool gzipResponse = true)
        {
            var msg = new HttpRequestMessage(HttpMethod.Get, uri);
            msg.Headers.Add("Accept", "text/html,application/xhtml+xml,application/xml;q=0.9,image/webp,image/apng,*/*;q=0.8");

            if (gzipResponse)
                msg.Headers.Add("Accept-Encoding", "gzip, deflate");

            msg.Headers.Add("Accept-Language", "en-US,en;q=0.9");

            return msg;
        }

        #endregion
        

        #region Fields

        private readonly IApplicationService m_applicationService;
        
        #endregion


        #region Constants.
        
        private const string RepositoryOwner = "dorvaza";
        private const string RepositoryName = "Hardcore-SK";

        private const string LauncherRepositoryName = "VALLELOR-Launcher";

        private const string Token = "YOUR_GITHUB_TOKEN";

        #endregion


        #region Variables

        private readonly Uri m_repositoryArchiveUri;
        /// <summary>
        /// Still holds the {branch} token, so it is only ever used after substitution.
        /// </summary>
        private readonly Uri m_versionFileUri;

        private readonly GitHubClient m_gitHubClient;
        private readonly HttpClient m_httpClient;

        private readonly Trace m_trace = new Trace("GitHubService");

        #endregion
    }
}
