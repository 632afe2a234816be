/*
 * Forwards to File.Exists, which returns false for a null or empty path instead of throwing.
 */
using System.IO;

namespace SharpLib
{
    public static class Files
    {
        public static bool IsExists(string fileName)
        {
            return File.Exists(fileName);
        }
    }
}
