// Stand-in for PCLStorage (no registry serves it here): the app's local storage is a plain
// folder, STUB_DATA when set, else a folder under the user's local application data.
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace PCLStorage
{
    /// <summary>
    /// Only ReplaceExisting exists here; PCLStorage also defines GenerateUniqueName, FailIfExists
    /// and OpenIfExists.
    /// </summary>
    public enum CreationCollisionOption { ReplaceExisting }

    public interface IFile
    {
        string Path { get; }
        Task<Stream> OpenAsync(FileAccess fileAccess);
        Task WriteAllTextAsync(string contents);
        Task<string> ReadAllTextAsync();
    }

    public interface IFolder
    {
        string Path { get; }
        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);
        Task<IFile> GetFileAsync(string name);
    }

    public interface IFileSystem
    {
        IFolder LocalStorage { get; }
    }

    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new LocalFileSystem();

        /// <summary>The folder that holds the app's storage: STUB_DATA, or one under local app data.</summary>
        public static string DataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("STUB_DATA");
                if (string.IsNullOrEmpty(path))
                    path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Dratavo");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }

    class LocalFileSystem : IFileSystem
    {
        public IFolder LocalStorage => new LocalFolder(System.IO.Path.Combine(FileSystem.DataPath, "files"));
    }

    class LocalFolder : IFolder
    {
        public LocalFolder(string path)
        {
            Directory.CreateDirectory(path);
            Path = path;
        }

        public string Path { get; }

        /// <summary>
        /// option is ignored and the file is always created empty, which is what ReplaceExisting
        /// does in PCLStorage.
        /// </summary>
        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
        {
            var path = System.IO.Path.Combine(Path, desiredName);
            File.WriteAllText(path, string.Empty);
            return Task.FromResult<IFile>(new LocalFile(path));
        }

        public Task<IFile> GetFileAsync(string name)
        {
            var path = System.IO.Path.Combine(Path, name);
            if (!File.Exists(path))
                throw new FileNotFoundException("File not found: " + path, path);
            return Task.FromResult<IFile>(new LocalFile(path));
        }
    }

    class LocalFile : IFile
    {
        public LocalFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Task<Stream> OpenAsync(FileAccess fileAccess)
        {
            var mode = fileAccess == FileAccess.Read ? FileMode.Open : FileMode.OpenOrCreate;
            return Task.FromResult<Stream>(new FileStream(Path, mode, fileAccess, FileShare.ReadWrite | FileShare.Delete));
        }

        public Task WriteAllTextAsync(string contents)
        {
            File.WriteAllText(Path, contents, new UTF8Encoding(false));
            return Task.CompletedTask;
        }

        public Task<string> ReadAllTextAsync() => Task.FromResult(File.ReadAllText(Path));
    }
}
