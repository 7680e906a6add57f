namespace MelleDor.Models
{
    public class PatchFile
    {
        public string FileName { get; set; }
        public string FileHash { get; set; }
        public string DownloadUrl { get; set; }
        /// <summary>
        /// If the Path is empty, the file will be downloaded in the root directory.
        /// </summary>
        public string Path { get; set; }
    }
}
