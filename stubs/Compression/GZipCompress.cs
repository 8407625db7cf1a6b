// Stand-in for GreatCHN.GZipCompression.GZipCompress: unpacks a downloaded .gz file (a gzipped tar archive, or one gzipped file) into a folder.
using System;
using System.Formats.Tar;
using System.IO;
using System.IO.Compression;

namespace GreatCHN.GZipCompression
{
    public class GZipCompress
    {
        static GZipCompress s_Instance;

        public static GZipCompress GetInstance() => s_Instance ??= new GZipCompress();

        // A tar archive is extracted into dstPath; other content is written to dstPath/<source name without .gz/.zip>.
        public void DeCompress(string srcPath, string dstPath)
        {
            Directory.CreateDirectory(dstPath);
            string name = Path.GetFileName(srcPath);
            if (name.EndsWith(".gz", StringComparison.OrdinalIgnoreCase) || name.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                name = Path.GetFileNameWithoutExtension(name);
            string target = Path.Combine(dstPath, name);
            string temp = target + ".unpacking";
            using (FileStream src = File.OpenRead(srcPath))
            using (var gz = new System.IO.Compression.GZipStream(src, System.IO.Compression.CompressionMode.Decompress))
            using (FileStream tmp = File.Create(temp))
                gz.CopyTo(tmp);
            if (IsTar(temp))
            {
                using (FileStream tar = File.OpenRead(temp)) TarFile.ExtractToDirectory(tar, dstPath, true);
                File.Delete(temp);
            }
            else
            {
                File.Move(temp, target, true);
            }
        }

        // A tar header carries "ustar" at offset 257 (POSIX/GNU formats).
        static bool IsTar(string path)
        {
            var head = new byte[263];
            using (FileStream f = File.OpenRead(path))
                if (f.ReadAtLeast(head, head.Length, false) < head.Length) return false;
            return head[257] == 'u' && head[258] == 's' && head[259] == 't' && head[260] == 'a' && head[261] == 'r';
        }
    }
}
