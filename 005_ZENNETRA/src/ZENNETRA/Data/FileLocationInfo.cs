/*
 * Plain fields describing one file or directory location, including whether it is empty.
 */
namespace ZENNETRA.Data
{
    public class FileLocationInfo
    {
        public string FileName;
        public string Path;
        public string RelativePath;
        public bool IsDirectory;
        public bool IsEmpty;
    }
}
