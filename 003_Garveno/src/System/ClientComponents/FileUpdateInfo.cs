/*
 * Pairs a source file path with its target path for an update install.
 */
namespace System.ClientComponents
{
    public class FileUpdateInfo
    {
        public string TargetPath { get; set; }
        public string SourcePath { get; set; }
    }
}
