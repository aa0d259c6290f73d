/*
 * Renders a web page to a file by running phantomjs.exe from the application folder with its
 * rasterize.js script. The properties configure one export. The first ExportAsync picks the output
 * path, reuses a cached file when allowed and still fresh, and otherwise calls the second
 * overload. That overload builds the command line, runs the process with a 60-second limit and
 * reports success when the exit code is 0.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Linq;
using System.Diagnostics;
using System.Windows.Forms;

using Garveno.Client;

namespace Garveno.DesktopAssistant
{
    public class HtmlRenderer
    {
        private static readonly string PhantomjsDirectory;

        private static readonly string PhantomjsPath;

        /// <summary>
        /// A missing executable is only logged here. The failure shows up when an export tries to
        /// start the process.
        /// </summary>
        static HtmlRenderer()
        {
            PhantomjsDirectory = Application.StartupPath;
            PhantomjsPath = Path.Combine(Application.StartupPath, "phantomjs.exe");
            if (!File.Exists(PhantomjsPath))
            {
                Log.Default.Error($"Invalid phantomjs path \"{PhantomjsPath}\"");
            }
        }

        public Size ViewPortSize { get; set; }

        public string SourceUrl { get; set; }

        public string PaperSize { get; set; }

        public string Margin { get; set; }

        public PaperOrientation Orientation { get; set; }

        public string AuthenticationToken { get; set; }

        public string Timestamp { get; set; }

        public bool InCache { get; private set; }

        public bool AllowCache { get; set; }

        public string DefaultOutputDirectory { get; set; } = Path.Combine(Path.GetTempPath(), @"GarvenoDesktopAssistant\Print\PDF");
     
        /// <summary>
        /// Null means cached files never expire. The default keeps them for ten minutes.
        /// </summary>
        public TimeSpan? CacheExpirationTime { get; set; } = new TimeSpan(0, 10, 0);

        public async Task<string> ExportAsync(FileType fileType)
        {  
            bool isCache = false;
            string filename;
            // The cache name depends only on Timestamp's hash, so requests with equal Timestamp
            // share one file whatever their URL or layout. Only the extension differs by file
            // type.
            if (!string.IsNullOrWhiteSpace(Timestamp) && AllowCache)
            {
                //如果请求文件在缓存中存在，直接返回其路径
                filename = @"Cache\" + Timestamp.GetHashCode().ToString();
                isCache = true;
            }
            else
            {
                filename = Guid.NewGuid().ToString("N");
            }
 
            // The extension is appended with no separator, so it must carry its own dot.
            filename = Path.Combine(DefaultOutputDirectory, filename + fileType.Extensions.FirstOrDefault());          
            if (isCache && File.Exists(filename))
            {
                // Example: with the ten-minute default, a file created at 10:00 is reused at
                // 10:05, since 10:10 is later than now. At 10:12 it is rendered again.
                if (CacheExpirationTime.HasValue)
                {
                    var creationTime = new FileInfo(filename).CreationTime;
                    if (creationTime.Add(CacheExpirationTime.Value) > DateTime.Now)
                    {
                        InCache = true;
                        return filename;
                    }
                }
                else
                {
                    InCache = true;
                    return filename;
                }
            }

            if (await ExportAsync(fileType, filename))
            {
                InCache = isCache;
                return filename;
            }

            // A nonzero exit code removes the output and returns null. A timeout or a missing
            // source URL throws instead and skips this cleanup.
            FileHelper.TryDeleteFile(filename);
            return null;
        }

        public async Task<bool> ExportAsync(FileType fileType, string filename)
        {     
            if (string.IsNullOrEmpty(SourceUrl))
            {
                throw new Exception("Invalid source url.");
            }

            string dir = Path.GetDirectoryName(filename);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            StringBuilder sb = new StringBuilder();
            // Produces, for example, rasterize.js "url" "path" paperSize="A4" orientation=portrait
            // viewport="800,600". Orientation is always added; the other options are added only
            // when set.
            sb.AppendFormat(@"rasterize.js ""{0}"" ""{1}""", EscapeArgument(SourceUrl), EscapeArgument(filename));
            if (!string.IsNullOrWhiteSpace(PaperSize))
            {
                sb.AppendFormat(@" paperSize=""{0}""", EscapeArgument(PaperSize));
            }
            sb.AppendFormat(" orientation={0}", Orientation.ToString().ToLower());

            if (!string.IsNullOrWhiteSpace(Margin))
            {
                sb.AppendFormat(@" margin=""{0}""", EscapeArgument(Margin));
            }

            if (!string.IsNullOrWhiteSpace(AuthenticationToken))
            {
                sb.AppendFormat(@" authToken=""{0}""", EscapeArgument(AuthenticationToken));
            }

            if (!ViewPortSize.IsEmpty)
            {
                sb.AppendFormat(@" viewport=""{0},{1}""", ViewPortSize.Width, ViewPortSize.Height);
            }
 
            using var process = new Process()
            {
                StartInfo = new ProcessStartInfo(PhantomjsPath)
                {
                    WorkingDirectory = PhantomjsDirectory,
                    Arguments = sb.ToString(),                
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            };         
            // The token appears escaped in the arguments, so the escaped form is what gets masked.
            string logArguments = string.IsNullOrWhiteSpace(AuthenticationToken) ? sb.ToString() : sb.ToString().Replace(EscapeArgument(AuthenticationToken), "***");
            Log.Default.Information("Phantomjs > " + logArguments);
            process.Start();
            // The limit is given in milliseconds, and a false result is treated as a timeout: the
            // process is killed and the export throws.
            bool success = await process.WaitForExitAsync(60 * 1000);
            if (success)
            {
                return process.ExitCode == 0;
            }

            process.Kill();                   
            throw new Exception("Generate file time out.");
        }

        /// <summary>
        /// A run of n backslashes before a quote becomes 2n+1 so the quote stays literal. A run at
        /// the end becomes 2n so the caller's closing quote still ends the argument, and other runs
        /// are kept as they are. Example: a\"b becomes a\\\"b, and C:\dir\ becomes C:\dir\\. Null
        /// or empty input is returned unchanged.
        /// </summary>
        private static string EscapeArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            StringBuilder sb = new StringBuilder();
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    sb.Append('\\', backslashes);
                }
                sb.Append(c);
                backslashes = 0;
            }
            sb.Append('\\', backslashes * 2);
            return sb.ToString();
        }
    }
}
