// Stand-in for the maker's support library: array index checks, file storage under the persistent data
// path, and FileUtility's platform data path. Only the members that the console and the game stand-in call.
using System.IO;
using System.Threading.Tasks;

namespace BGLib.DotnetExtension
{
    public static class ArrayExtensions
    {
        public static bool IsValidIndex<T>(this T[] array, int index)
        {
            return index >= 0 && index < array.Length;
        }
    }
}

namespace BGLib.FileStorage
{
    public interface IFileStorage
    {
        Task SaveFileAsync(string fileName, string contents);
    }

    /// <summary>
    /// Saves each file under the platform's persistent data path.
    /// </summary>
    public class LocalFileStorage : IFileStorage
    {
        public Task SaveFileAsync(string fileName, string contents)
        {
            return File.WriteAllTextAsync(Path.Combine(FileUtility.GetPlatformPersistentDataPath(true), fileName), contents);
        }
    }
}

public static class FileUtility
{
    /// <summary>
    /// The engine's persistent data path, whose folder the engine stand-in always creates.
    /// </summary>
    public static string GetPlatformPersistentDataPath(bool createIfMissing)
    {
        return UnityEngine.Application.persistentDataPath;
    }
}
