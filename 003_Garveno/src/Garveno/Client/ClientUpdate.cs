/*
 * Checks a remote update service for a newer release of a program, downloads only the files whose
 * local copy is missing or fails its hash check, and hands the file replacement to an external
 * installer or a generated batch script. The steps run as CheckNewVersionAsync, then
 * DownloadUploadFilesAsync, then StartUpdateInstall. The check fills NewVersion and LocalPackage,
 * the download fills RemotePackage, DownloadDirectory and UpdateBatchFileName, and the install
 * step reads those and ends the process. All requests go through one RestClient built from the
 * update URL, and progress is reported by assigning Status, which raises StatusChanged. Package
 * items form a tree linked by ParentId and are walked recursively from parent id 0.
 */
using Newtonsoft.Json;
using Garveno.Client.Models;
using System;
using System.ClientComponents;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Garveno.Client
{
    /// <summary>
    /// 客户端提供的升级功能类
    /// </summary>
    public class ClientUpdate
    {
        /// <summary>
        /// 版本描述文件名，默认为 Version.xml
        /// </summary>
        public string VersionFileName { get; set; } = "Version.xml";

        /// <summary>
        /// 程序升级配置文件名，默认为 _UpdateConfig.xml
        /// </summary>
        public string UploadConfigFileName { get; set; } = "_UpdateConfig.xml";

        /// <summary>
        /// 重试次数, 默认为 5
        /// </summary>
        public int RetryNetworkTimes { get; set; } = 5;

        /// <summary>
        /// 重试网络等待时间，默认5秒
        /// </summary>
        public TimeSpan RetryNetworkInterval { get; set; } = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Built once from the update URL in the constructor, so every request below passes only a
        /// relative path such as "ProgramComponents/LastVersion".
        /// </summary>
        private readonly RestClient rest;

        /// <summary>
        /// 构造函数，给出程序代号和某个网址
        /// </summary>
        /// <param name="programName"></param>
        /// <param name="programDirectory"></param>
        /// <param name="updateUrl"></param>
        public ClientUpdate(string programName, string programDirectory, string updateUrl)
        {
            ProgramName = programName;
            ProgramDirectory = programDirectory;
            UpdateUrl = updateUrl;
            rest = new RestClient(updateUrl);
        }

        /// <summary>
        /// 目标程序文件目录路径
        /// </summary>
        public string ProgramDirectory { get; private set; }

        /// <summary>
        /// 程序代号
        /// </summary>
        public string ProgramName { get; private set; }

        /// <summary>
        /// 升级URL地址
        /// </summary>
        public string UpdateUrl { get; private set; }

        /// <summary>
        /// 本地程序的版本资料
        /// </summary>
        public VersionPackage LocalPackage { get; private set; }

        /// <summary>
        /// 远程服务器提供的最新版本资料
        /// </summary>
        public VersionPackage RemotePackage { get; private set; }

        /// <summary>
        /// 获取远程服务器上最新的版本号
        /// </summary>
        public string NewVersion { get; private set; }

        /// <summary>
        /// 需要下载、升级的模板文件存储目录
        /// </summary>
        public string DownloadDirectory { get; set; }

        /// <summary>
        /// Set by DownloadUploadFilesAsync and read by StartUpdateInstall, which falls back to
        /// running this script when no installer executable is present in the download directory.
        /// </summary>
        private string UpdateBatchFileName { get; set; }

        /// <summary>
        /// 获取本地当前的版本号
        /// </summary>
        public string LocalVersion { get; private set; }

        /// <summary>
        /// 标识本地文件下载已成功完成
        /// </summary>
        public bool IsDownloadFinished { get; private set; }

        /// <summary>
        /// 获取一个值，该值指示网络是否正常。
        /// </summary>
        public bool IsNetworkCorrect { get; private set; }

        /// <summary>
        /// 启动命令行
        /// </summary>
        public string StartupCommandLine { get; set; }

        /// <summary>
        /// Backing field for Status; it starts as null, so the first non-null assignment always
        /// raises StatusChanged.
        /// </summary>
        private string _Status;
        /// <summary>
        /// 当前升级处理的状态描述
        /// </summary>
        public event EventHandler StatusChanged;

        /// <summary>
        /// 当前升级处理的状态描述
        /// </summary>
        public string Status
        {
            get => _Status;
            set
            {
                // The event fires only on a real change, so repeated assignments of the same text
                // do not notify handlers twice.
                if (_Status != value)
                {
                    _Status = value;
                    StatusChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private async Task<string> GetNewVersionAsync()
        {
            // Math.Max guarantees at least one request even when RetryNetworkTimes is zero or
            // negative. With the default of 5, attempts 1 to 4 each wait RetryNetworkInterval
            // after a failure, and the fifth failure is rethrown, so up to four 5-second pauses
            // occur.
            int attempts = Math.Max(1, RetryNetworkTimes);
            for (int i = 0; i < attempts; i++)
            {
                try
                {
                    // The attempt number is appended, giving status text such as "Check
                    // Update...(2)" on the second try.
                    Status = Lang.Current.GetTextWithEllipsis("Check Update") + $"({i + 1})";
                    // ProgramName is escaped so spaces or '&' in it cannot break the query string.
                    // Only HttpRequestException is retried; any other exception leaves the loop at
                    // once.
                    string result = await rest.GetStringAsync("ProgramComponents/LastVersion?code=" + Uri.EscapeDataString(ProgramName), true);
                    IsNetworkCorrect = true;

                    return result;
                }
                catch (HttpRequestException)  // 断网、连接超时
                {
                    if (i < attempts - 1)
                    {
                        Console.Error.WriteLine("Check new version failed, try again");
                        await Task.Delay(RetryNetworkInterval);
                    }
                    if (i == attempts - 1)
                    {
                        // On the last attempt the original network exception propagates to the
                        // caller of CheckNewVersionAsync, so callers must be ready for it.
                        throw;
                    }
                    continue;
                }
            }
            return null;
        }

        /// <summary>
        /// 获取远程服务器上最新的版本号
        /// </summary>
        /// <returns></returns>
        private async Task<string> GetNewVersionAsync(CancellationToken cancellationToken)
        {
            // Same retry scheme as the overload without a token, but each failed attempt is also
            // written to the error log. A cancellation surfaces as a non-HTTP exception and so is
            // not retried.
            int attempts = Math.Max(1, RetryNetworkTimes);
            for (int i = 0; i < attempts; i++)
            {
                try
                {
                    Status = Lang.Current.GetTextWithEllipsis("Get Version Number") + $"({i + 1})";
                    string result = await rest.GetStringAsync("ProgramComponents/LastVersion?code=" + Uri.EscapeDataString(ProgramName), cancellationToken, true);
                    IsNetworkCorrect = true;

                    return result;
                }
                catch (HttpRequestException ex)  // 断网、连接超时
                {
                    if (i < attempts - 1)
                    {
                        Console.Error.WriteLine("Check new version failed, try again");
                        await Task.Delay(RetryNetworkInterval);
                    }
                    // Status still holds the "Get Version Number...(n)" text here, so the log
                    // entry records which attempt failed.
                    Log.Default.Error(Status + "\n" + ex.Message);
                    if (i == attempts - 1)
                    {
                        throw;
                    }
                    continue;
                }
            }
            return null;
        }

        /// <summary>
        /// 检查升级
        /// </summary>
        /// <returns></returns>
        public async Task<bool> CheckNewVersionAsync()
        {
            // A null or empty answer from the server is reported as "no new version" and returns
            // false without looking at local files.
            Status = Lang.Current.GetTextWithEllipsis("Check Update");
            NewVersion = await GetNewVersionAsync();

            if (string.IsNullOrEmpty(NewVersion))
            {
                Status = Lang.Current.GetText("There isn't any new Version on server");
                Log.Default.Information("There isn't any new Version on server");
                return false;
            }
            return CompareIsNewVersion(NewVersion);
        }

        /// <summary>
        /// 检查升级
        /// </summary>
        /// <returns></returns>
        public async Task<bool> CheckNewVersionAsync(CancellationToken cancellationToken)
        {
            // Unlike the overload without a token, this path sets no Status before the request;
            // the status texts come from GetNewVersionAsync and CompareIsNewVersion.
            NewVersion = await GetNewVersionAsync(cancellationToken);

            if (string.IsNullOrEmpty(NewVersion))
            {
                Log.Default.Information("There isn't any new Version on server");
                return false;
            }
            return CompareIsNewVersion(NewVersion);
        }

        /// <summary>
        /// Decides whether an update is needed. A missing, unreadable or empty local version file
        /// counts as "needs update", so a fresh install always downloads everything.
        /// </summary>
        private bool CompareIsNewVersion(string newVersion)
        {
            Status = Lang.Current.GetTextWithEllipsis("Detect local version"); // 检测本地版本...
            string fileName = Path.Combine(ProgramDirectory, VersionFileName);
            if (!File.Exists(fileName))
            {
                Log.Default.Information("Local Version File Not Exists");
                return true; // 本地文件不存在直接执行升级
            }

            try
            {
                // A load failure is only logged, and the method falls through to a full update
                // rather than failing the check.
                LocalPackage = VersionFile.Load(fileName);
            }
            catch (Exception ex)
            {
                Log.Default.Information("Load Local Version File Exception:" + ex.Message);
                return true;
            }

            if (LocalPackage == null)
            {
                Status = Lang.Current.GetText("The local version is not detected.");
                Log.Default.Information("The local version is not detected."); //检测不到本地版本。
                return true;
            }

            Status = Lang.Current.GetTextWithEllipsis("Compare file versions"); // 比较文件版本...
            LocalVersion = LocalPackage.Version;
            // Publishes the detected local version to the shared ClientProgram instance so other
            // code can read it.
            ClientProgram.Current.Version = LocalVersion;

            // This is plain string inequality, not version ordering. "1.10" against "1.9" counts
            // as new, and so does a server version older than the local one.
            if (newVersion != LocalPackage.Version) // 检测到新版本
            {
                Log.Default.Information("Local Version not match Remote Version");
                return true;
            }
            else
            {
                // With equal versions, the files are still verified by hash, so a damaged or
                // deleted local file triggers an update of the same version.
                if (CheckFilesNeedUpdate(ProgramDirectory, LocalPackage.Items, 0))
                {
                    Log.Default.Information("Check Local File Hash not Match");
                    return true;
                }

                Status = Lang.Current.GetText("No need to update.");
                return false;
            }

        }

        /// <summary>
        /// 获取远程服务器上提供的最新程序包
        /// </summary>
        /// <returns></returns>
        private async Task<VersionPackage> GetRemotePackageAsync(CancellationToken cancellationToken)
        {
            // When the download is started without a prior check, the version is fetched here
            // first. A null version is sent as an empty value rather than the text "null".
            if (string.IsNullOrEmpty(NewVersion))
            {
                NewVersion = await GetNewVersionAsync(cancellationToken);
            }

            Status = Lang.Current.GetTextWithEllipsis("Get remote package information");
            string query = string.Format("programCode={0}&version={1}",
                Uri.EscapeDataString(ProgramName),
                NewVersion == null ? "" : Uri.EscapeDataString(NewVersion));
            var result = await rest.GetAsync<ApiResult<VersionPackage>>("ProgramComponents/Package?" + query, cancellationToken, true);
            // A failed API result becomes an exception carrying the server's message, or "Unknown
            // Error" when none is given.
            if (!result.IsSuccess)
            {
                throw new Exception(result.ErrorMessage ?? "Unknown Error");
            }
            return result.Value;
        }

        /// <summary>
        /// 下载需要升级的文件到临时目录
        /// </summary>
        /// <returns></returns>
        public async Task<bool> DownloadUploadFilesAsync(CancellationToken cancellationToken)
        {
            // RemotePackage is cached after the first call, so a second download run reuses the
            // same package description.
            if (RemotePackage == null)
            {
                RemotePackage = await GetRemotePackageAsync(cancellationToken);
            }

            if (DownloadDirectory == null)
            {
                // The default folder is under the user's temp path and named from program, version
                // and revision, e.g. "App_2.1_7_Update" for program "App", version "2.1", revision
                // 7. StringHelper.EscapeFileName processes the name before it is used as a folder
                // name.
                DownloadDirectory = Path.Combine(
                    Path.GetTempPath(),
                    StringHelper.EscapeFileName(string.Format("{0}_{1}_{2}_Update", ProgramName, RemotePackage.Version, RemotePackage.Revision)));
            }

            // A caller may set DownloadDirectory to an empty string; the directory is then not
            // created here.
            if (!string.IsNullOrEmpty(DownloadDirectory) && !Directory.Exists(DownloadDirectory))
            {
                Directory.CreateDirectory(DownloadDirectory);
            }

            Status = Lang.Current.GetTextWithEllipsis("Download the file that needs to be updated");
            List<FileUpdateInfo> changes = new List<FileUpdateInfo>();
            // `changes` collects one source/target pair per file that must be replaced. It feeds
            // both the batch script and the install config, so a file skipped here is never
            // copied.
            if (!await CheckAndDownloadFilesAsync(this.ProgramDirectory, DownloadDirectory, RemotePackage.Items, 0, changes, cancellationToken))
            {
                return false;
            }

            // 保存版本文件
            VersionFile.Save(Path.Combine(DownloadDirectory, VersionFileName), RemotePackage);
            // The new version file is appended last, so the scripts replace it only after all
            // program files have been copied.
            changes.Add(new FileUpdateInfo
            {
                TargetPath = Path.Combine(ProgramDirectory, VersionFileName),
                SourcePath = Path.Combine(DownloadDirectory, VersionFileName),
            });

            // A random six-hex-character suffix from a GUID, e.g. "Update_3f9a1c.bat", keeps
            // repeated runs from reusing an older script name.
            UpdateBatchFileName = Path.Combine(DownloadDirectory, "Update_" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".bat");
            GenerateUpdateBatch(UpdateBatchFileName, changes);

            // 产生一个升级描述文件到下载目录中
            var info = new InstallConfig
            {
                ProgramName = this.ProgramName,
                ExecutablePath = Process.GetCurrentProcess().MainModule.FileName,
                Version = RemotePackage.Version,
                Revision = RemotePackage.Revision,
                ReleaseTime = RemotePackage.ReleaseTime,
                TargetDirectory = this.ProgramDirectory,
                Files = changes.ToArray()
            };
            // The installer in StartUpdateInstall receives this config through "-f", so the file
            // name here must match UploadConfigFileName there.
            info.Save(Path.Combine(DownloadDirectory, UploadConfigFileName));

            // Set only after the files, the version file, the script and the config have all been
            // written; any earlier failure leaves it false.
            IsDownloadFinished = true;
            return true;
        }

        /// <summary>
        /// 检查并下载文件
        /// </summary>
        /// <returns></returns>
        private async Task<bool> CheckAndDownloadFilesAsync(string programPath, string downloadPath,
            IEnumerable<VersionPackageItem> items, int parentId, List<FileUpdateInfo> changes, CancellationToken cancellationToken)
        {
            // Folders are handled before files at each level. A folder without its own Items list
            // gets the same flat list, and its children are then selected by ParentId matching the
            // folder's Id.
            foreach (var folder in items.Where(it => it.ParentId == parentId && it.IsFolder).ToList())
            {
                if (!await CheckAndDownloadFilesAsync(CombineWithin(programPath, folder.Name), CombineWithin(downloadPath, folder.Name),
                    folder.Items ?? items, folder.Id, changes, cancellationToken))
                {
                    // When a download fails because cancellation was requested, an
                    // OperationCanceledException is thrown instead of returning false, so callers
                    // can tell cancellation apart from a download failure.
                    cancellationToken.ThrowIfCancellationRequested();
                    return false;
                }
            }

            // 处理文件
            foreach (var file in items.Where(it => it.ParentId == parentId && !it.IsFolder).ToList())
            {
                cancellationToken.ThrowIfCancellationRequested();
                string programFilePath = CombineWithin(programPath, file.Name);
                // A file that exists and matches its hash is skipped entirely, so only changed or
                // missing files are downloaded and copied.
                if (!File.Exists(programFilePath) || !FileHelper.TestFileHash(programFilePath, file.HashCode))
                {
                    string downloadFilePath = CombineWithin(downloadPath, file.Name);
                    changes.Add(new FileUpdateInfo()
                    {
                        TargetPath = programFilePath,
                        SourcePath = downloadFilePath,
                    });

                    if (!File.Exists(programFilePath) || !FileHelper.TestFileHash(programFilePath, file.HashCode))
                    {
                        Status = Lang.Current.GetTextWithEllipsis("Downloading") + file.Name;
                        // The first failed download stops the whole walk and returns false. Files
                        // already saved stay in the download directory.
                        if (!await DownloadFileAsync(file.Id, file.HashCode, downloadFilePath))
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Joins a package-supplied name to a base folder and rejects any result outside that
        /// folder. For base "C:\App", "bin\a.dll" gives "C:\App\bin\a.dll" and passes, while
        /// "..\x.dll" resolves to "C:\x.dll" and throws InvalidDataException.
        /// </summary>
        private static string CombineWithin(string basePath, string name)
        {
            string combined = Path.Combine(basePath ?? string.Empty, name);
            // A trailing separator is appended so that a sibling such as "C:\AppX" does not pass
            // the prefix test for "C:\App". The comparison ignores case.
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(string.IsNullOrEmpty(combined) ? "." : combined);
            if (!full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("Invalid file name in package: " + name);
            }
            return combined;
        }

        /// <summary>
        /// Read-only counterpart of CheckAndDownloadFilesAsync, returning true at the first missing
        /// or mismatching file. Unlike the download walk, folders whose Items list is null are not
        /// descended into here.
        /// </summary>
        private bool CheckFilesNeedUpdate(string sourcePath, IEnumerable<VersionPackageItem> items, int parentId)
        {
            foreach (var folder in items.Where(it => it.ParentId == parentId && it.IsFolder).ToList())
            {
                if (folder.Items != null && CheckFilesNeedUpdate(Path.Combine(sourcePath, folder.Name), folder.Items, folder.Id))
                {
                    return true;
                }
            }

            // 处理文件
            foreach (var file in items.Where(it => it.ParentId == parentId && !it.IsFolder).ToList())
            {
                string sourceFilePath = Path.Combine(sourcePath, file.Name);
                if (!File.Exists(sourceFilePath) || !FileHelper.TestFileHash(sourceFilePath, file.HashCode))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 下载单个文件
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="hashCode"></param>
        /// <param name="targetPath"></param>
        /// <returns></returns>
        private async Task<bool> DownloadFileAsync(int fileId, string hashCode, string targetPath)
        {
            // Creates the target's folder tree first, because nested package folders are not
            // created anywhere else on the download side.
            string path = Path.GetDirectoryName(targetPath);
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            using (var responseStream = await rest.GetStreamAsync(
                $"ProgramFiles/{fileId}?hashCode={Uri.EscapeDataString(hashCode)}", true))
            {
                // A missing response or stream is reported as false rather than as an exception,
                // which makes the caller stop the download walk.
                if (responseStream != null && responseStream.Stream != null)
                {
                    // FileMode.Create overwrites any earlier partial download of the same file.
                    using (FileStream fileStream = new FileStream(targetPath, FileMode.Create, FileAccess.Write))
                    {
                        responseStream.Stream.CopyTo(fileStream);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Writes a cmd script that waits for the main program to exit, copies each downloaded file
        /// over its target, deletes the downloaded copies and restarts the program. The script uses
        /// the system default ANSI code page so that localized echo text displays in the console.
        /// </summary>
        private void GenerateUpdateBatch(string fileName, IEnumerable<FileUpdateInfo> files)
        {
            using (FileStream fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            using (StreamWriter sw = new StreamWriter(fileStream, Encoding.Default))
            {
                sw.WriteLine("echo " + Lang.Current.GetText("Update to new version."));
                sw.WriteLine("echo " + Lang.Current.GetText("Wait for the main program to end..."));
                // The five-second pause gives the current process time to exit after
                // Environment.Exit in StartUpdateInstall, so target files are no longer locked
                // when copying starts.
                sw.WriteLine("@timeout /t 5");

                sw.WriteLine(":: " + Lang.Current.GetText("Copy files"));
                foreach (var file in files)
                {
                    sw.WriteLine("Copy /Y /L \"{0}\" \"{1}\" ", file.SourcePath, file.TargetPath);
                }

                sw.WriteLine(":: " + Lang.Current.GetText("Delete template files"));
                foreach (var file in files)
                {
                    sw.WriteLine("del /F \"{0}\"", file.SourcePath);
                }
                sw.WriteLine();

                sw.WriteLine(":: " + Lang.Current.GetText("Start the Program"));
                // The empty quoted title is needed because `start` treats its first quoted
                // argument as a window title; without it a quoted program path would be taken as
                // the title.
                sw.Write("start \"\" ");

                if (!string.IsNullOrEmpty(StartupCommandLine))
                {
                    // The whole StartupCommandLine is quoted when it contains a space, so it is
                    // passed to start as one token, arguments included.
                    if (StartupCommandLine.Contains(" "))
                    {
                        sw.Write("\"" + StartupCommandLine + "\"");
                    }
                    else
                    {
                        sw.Write(StartupCommandLine);
                    }
                }
                else
                {
                    // With no explicit command line, the current process's own arguments,
                    // executable first, are written back, quoting any that contain spaces. This
                    // restarts the program the same way it was launched.
                    foreach (string arg in Environment.GetCommandLineArgs())
                    {
                        if (arg.Contains(" "))
                        {
                            sw.Write("\"" + arg + "\" ");
                        }
                        else
                        {
                            sw.Write(arg + " ");
                        }
                    }
                }
                sw.WriteLine();
            }
        }

        /// <summary>
        /// 执行升级工作，下载回的内容存储在DownloadDirectory中，完成后会退出程序。
        /// </summary>
        public void StartUpdateInstall()
        {
            // Elevation is requested only when the program folder is not writable and the user is
            // not already an administrator.
            bool needsElevation = !ClientProgram.Current.HasAccessRights(ProgramDirectory, FileSystemRights.Write)
                           && !ClientProgram.Current.IsOsAdministrator;
            string installerFile = Path.Combine(DownloadDirectory, "UploadInstaller.exe");
            // An installer executable in the download directory takes precedence over the batch
            // script and gets the config file name through "-f".
            if (File.Exists(installerFile))
            {
                var startInfo = new ProcessStartInfo
                {
                    FileName = installerFile,
                    WorkingDirectory = DownloadDirectory,
                    Arguments = "-f " + UploadConfigFileName
                };
                if (needsElevation)
                {
                    startInfo.Verb = "runas";
                }
                Process.Start(startInfo);
            }
            else if (File.Exists(UpdateBatchFileName))
            {
                var startInfo = new ProcessStartInfo(UpdateBatchFileName);
                if (needsElevation)
                {
                    startInfo.Verb = "runas";
                }
                Process.Start(startInfo);
            }
            else
            {
                // Reached when neither an installer nor a generated script exists, for example if
                // DownloadUploadFilesAsync has not completed.
                throw new ArgumentNullException("Unable to start update installer.");
            }

            // 为了更安全稳妥地替换文件，结束当前程序运行
            Environment.Exit(4);
        }
    }
}
