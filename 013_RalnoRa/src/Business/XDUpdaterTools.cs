/*
 * Keeps local update files current by asking an update service which files are newer than what is
 * on disk. The local files are concatenated and hashed with MD5, and the hash is sent with the
 * product and OS architecture to BaseUrl. Each file named in the reply is downloaded over its old
 * copy, which is kept under a checksum-suffixed name and put back if the download fails. Run
 * handles the updater's own files and needs SetUp to have set the product and architecture first;
 * RunConfigured loops over every product the client lists and skips those switched off in
 * DownloadPackConfig.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using RalnoRa.Entities;
using RalnoRa.Entities.UpdatePack;
using RalnoRa.Utils;
using RalnoRa.Business.UpdatePack;
using RalnoRa.Data;

namespace RalnoRa.Business
{
    public class XDUpdaterTools
    {
        /// <summary>
        /// One shared HttpClient serves all service queries; the file downloads themselves each use
        /// a separate WebClient.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();
        /// <summary>
        /// These name the local files whose contents form the checksum for Run: CoreFiles for
        /// XDWebAPI, FrameworkFiles for any other product.
        /// </summary>
        private static readonly string[] CoreFiles = new[] { "XDUpdaterClient.dll", "XDUpdaterLibrary.dll" };
        private static readonly string[] FrameworkFiles = new[] { "XDUpdaterClient.exe", "XDUpdaterLibrary.dll" };

        /// <summary>The update service (a setting; by default this machine).</summary>
        public static string BaseUrl { get; set; } = "http://localhost:8446/api";

        private static XDProduct _currentProduct;
        private static OperatingSystemArch _currentOsArch;
        /// <summary>
        /// Stores the product and architecture in static fields read by Run and
        /// GetDownloaderFilesForCurrentPlatform; without this call they keep their enums' default
        /// values.
        /// </summary>
        public static void SetUp(XDProduct product)
        {
            _currentProduct = product;
            _currentOsArch = GetCurrentProcessArch();
        }
        /// <summary>
        /// Decided by process bitness, not by the OS, so a 32-bit process on 64-bit Windows gets
        /// Win32. Anything that is neither Windows nor X11 is reported as MacOS in both branches.
        /// </summary>
        private static OperatingSystemArch GetCurrentProcessArch()
        {
            if (Environment.Is64BitProcess)
            {
                if (Platform.IsWindows)
                {
                    return OperatingSystemArch.Win64;
                }

                if (Platform.IsX11)
                {
                    return OperatingSystemArch.Linux64;
                }
                return OperatingSystemArch.MacOS;

            }


            if (Platform.IsWindows)
            {
                return OperatingSystemArch.Win32;
            }

            if (Platform.IsX11)
            {
                return OperatingSystemArch.Linux32;
            }

            return OperatingSystemArch.MacOS;
        }

        public static async Task Run()
        {
            var allFilesBytes = GetAllFileBytes(GetDownloaderFilesForCurrentPlatform());
            var packCheckSum = CreateMd5Hash(allFilesBytes.ToArray());
            var updatedDownloaderFiles = await GetUpdatedFilesForPlatform((int)_currentProduct, _currentOsArch, packCheckSum);
            await UpdateFiles(updatedDownloaderFiles, packCheckSum);
        }

        /// <summary>
        /// Products missing from ConfiguredPacks are updated; only an explicit false entry skips
        /// one. Products run one after another, and an exception from any step ends the loop,
        /// leaving later products unchecked.
        /// </summary>
        public static async Task RunConfigured()
        {
            var arch = GetCurrentProcessArch();
            var client = new XDUpdaterAzureClient();

            var configProvider = new ConfigProvider();
            var packConfig = new DownloadPackConfig();
            configProvider.Get(packConfig);

            var listAvailableProducts = await client.GetAvailableProducts();
            var productIds = listAvailableProducts.Select(p => p.Id).ToList();

            foreach (var productId in productIds)
            {
                if (packConfig.ConfiguredPacks.ContainsKey(productId) && !packConfig.ConfiguredPacks[productId])
                {
                    continue;
                }

                var productFiles = await client.GetFilesForProductAndOs(productId, (int)arch);

                // The checksum covers only the product files that already exist locally, in the
                // order the client returned them.
                var formattedFileLocations = productFiles.Select(pf => pf.FileLocation).ToList();

                var allFilesBytes = GetAllFileBytes(formattedFileLocations);
                var packCheckSum = CreateMd5Hash(allFilesBytes.ToArray());

                var updatedDownloaderFiles = await GetUpdatedFilesForPlatform(productId, arch, packCheckSum);

                // The service replies with bare file names. Each is swapped for the full
                // FileLocation of the first product file with the same file name, and names with
                // no match are kept. Select is lazy and changes the DownloaderFile objects
                // themselves, which happens when ToList runs below.
                var downloaderFiles = updatedDownloaderFiles.Select(df =>
                {
                    var matchingFile = productFiles.Find(pf => Path.GetFileName(pf.FileLocation) == df.FileName);
                    df.FileName = matchingFile?.FileLocation ?? df.FileName;
                    return df;
                });

                await UpdateFiles(downloaderFiles.ToList(), packCheckSum);
            }
        }

        /// <summary>
        /// Files are processed one at a time. For XDUpdaterLibrary.dll and checksum
        /// &lt;checksum&gt;, an existing file is moved to XDUpdaterLibrary.dll.&lt;checksum&gt;,
        /// replacing an older backup of that name, and is then downloaded afresh. If a download
        /// fails, the partial file is removed, the backup is moved back and the exception is
        /// rethrown. Files already updated stay updated with their backups left on disk, and the
        /// remaining files are not attempted.
        /// </summary>
        private static async Task UpdateFiles(List<DownloaderFile> updatedDownloaderFiles, string packCheckSum)
        {
            foreach (var downloadedFile in updatedDownloaderFiles)
            {
                string backupFileName = null;
                if (File.Exists(downloadedFile.FileName))
                {
                    var sameFileWithCheckSumFileName = downloadedFile.FileName + "." + packCheckSum;
                    if (File.Exists(sameFileWithCheckSumFileName))
                    {
                        File.Delete(sameFileWithCheckSumFileName);
                    }
                    File.Move(downloadedFile.FileName, sameFileWithCheckSumFileName);
                    backupFileName = sameFileWithCheckSumFileName;
                }

                try
                {
                    using (WebClient downloadClient = new WebClient())
                    {
                        await downloadClient.DownloadFileTaskAsync(new Uri(downloadedFile.Url), downloadedFile.FileName);
                    }
                }
                catch
                {
                    if (backupFileName != null)
                    {
                        if (File.Exists(downloadedFile.FileName))
                        {
                            File.Delete(downloadedFile.FileName);
                        }
                        File.Move(backupFileName, downloadedFile.FileName);
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// A non-success status or an unparsable body gives an empty list, while an exception from
        /// GetAsync itself is not caught and propagates to the caller. Entries that are null, or
        /// whose FileName would land outside the working directory, are dropped.
        /// </summary>
        private static async Task<List<DownloaderFile>> GetUpdatedFilesForPlatform(int xdProduct, OperatingSystemArch operatingSystemArch, string packCheckSum)
        {
            var apiRequest = $"{BaseUrl}/Downloader/newerThan?xdProduct={xdProduct}&operatingSystem={(int)operatingSystemArch}&packCheckSum={packCheckSum}";

            var response = await Client.GetAsync(apiRequest);

            if (!response.IsSuccessStatusCode)
            {
                return new List<DownloaderFile>();
            }

            try
            {
                var updatedDownloaderFiles = JsonConvert.DeserializeObject<List<DownloaderFile>>(await response.Content.ReadAsStringAsync());
                return updatedDownloaderFiles?.Where(df => df != null && IsWithinWorkingDirectory(df.FileName)).ToList();
            }
            catch (Exception)
            {
                return new List<DownloaderFile>();
            }
        }

        /// <summary>
        /// Rejects empty and rooted names, then resolves the name against the current directory and
        /// requires the result to start with that directory plus a separator. With the working
        /// directory /app, lib/x.dll becomes /app/lib/x.dll and passes, while ../x.dll becomes
        /// /x.dll and fails. The added separator keeps /app2/x.dll from matching /app, and any
        /// exception from path handling counts as outside.
        /// </summary>
        private static bool IsWithinWorkingDirectory(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || Path.IsPathRooted(fileName))
            {
                return false;
            }

            try
            {
                var baseDir = Path.GetFullPath(Directory.GetCurrentDirectory()).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                var fullPath = Path.GetFullPath(Path.Combine(baseDir, fileName));
                return fullPath.StartsWith(baseDir, StringComparison.Ordinal);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Missing files are skipped and the rest are appended in list order after one leading zero
        /// byte. With no files at all the input is still one byte, and the checksum changes with
        /// both the content and the order of the files.
        /// </summary>
        private static IEnumerable<byte> GetAllFileBytes(IEnumerable<string> downloaderFiles)
        {
            var filesExistent = downloaderFiles.Where(File.Exists);
            return filesExistent.Aggregate(new[] { (byte)'\0' }, (current, file) => current.Concat(File.ReadAllBytes(file)).ToArray());
        }

        /// <summary>
        /// The result is the 16-byte hash written as 32 lowercase hex characters without dashes.
        /// </summary>
        private static string CreateMd5Hash(byte[] input)
        {
            using (var md5 = MD5.Create())
            {
                var hashBytes = md5.ComputeHash(input);
                return BitConverter.ToString(hashBytes)
                    .Replace("-", "")
                    .ToLower();
            }
        }

        private static IEnumerable<string> GetDownloaderFilesForCurrentPlatform()
        {
            return _currentProduct == XDProduct.XDWebAPI ? CoreFiles : FrameworkFiles;
        }
    }
}
