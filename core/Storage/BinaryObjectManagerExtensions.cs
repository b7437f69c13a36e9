/*
 * Two helpers on the binary object manager. One saves the object wrapped in a tenant file, and the
 * other writes bytes straight to disk.
 */
using System.IO;
using System.Threading.Tasks;

namespace Peltafen.Compliance.Storage
{
    public static class BinaryObjectManagerExtensions
    {
        public static Task SaveAsync(this IBinaryObjectManager binaryObjectManager, BinaryObject_Tenant file)
        {
            // Only the wrapped BinaryObject is passed to the manager.
            return binaryObjectManager.SaveAsync(file.BinaryObject);
        }

        /// <summary>
        /// Writes the bytes to the file at the path.
        /// </summary>
        public static Task SaveFileBinaryObjectAsync(this IBinaryObjectManager binaryObjectManager, string path, byte[] bytes)
        {
            // Goes straight to the file system. An existing file is overwritten, and the target
            // folder must already exist.
            return File.WriteAllBytesAsync(path, bytes);
        }
    }
}
