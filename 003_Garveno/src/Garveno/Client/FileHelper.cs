/*
 * File helpers: the hash check of the update manifest (SHA-256 of the file's bytes as hexadecimal
 * text, compared without regard to case), opening a file with its associated program, and deleting
 * a file without throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;

namespace Garveno.Client
{
    public static class FileHelper
    {
        public static bool TestFileHash(string fileName, string hashCode)
        {
            if (string.IsNullOrEmpty(hashCode) || !File.Exists(fileName))
            {
                return false;
            }
            return string.Equals(GetFileHash(fileName), hashCode.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        private static string GetFileHash(string fileName)
        {
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        public static void OpenFile(string fileName)
        {
            // Mono's shell execute starts only programs; xdg-open opens a document with its program there.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                Process.Start(new ProcessStartInfo("xdg-open", "\"" + fileName + "\"") { UseShellExecute = false });
            else
                Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true });
        }

        public static bool TryDeleteFile(string fileName)
        {
            try
            {
                if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Default.Exception(ex);
                return false;
            }
        }
    }
}
