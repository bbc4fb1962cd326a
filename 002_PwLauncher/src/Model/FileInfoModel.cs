/*
 * Mutable record pairing a file path with its hash and size.
 */
namespace PwLauncher.Model
{
    public class FileInfoModel
    {
        public string Path { get; set; }
        public string Hash { get; set; }
        public long FileSize { get; set; }

    }
}
