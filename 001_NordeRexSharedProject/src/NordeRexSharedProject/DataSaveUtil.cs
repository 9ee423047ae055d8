/*
 * Wraps the per-user, per-application isolated storage store in static helpers that save, load,
 * list and delete text files, either at the store root or inside one named subdirectory. Every
 * method opens its own store handle and disposes it on return, so no state is shared between
 * calls. The subdirectory variants build the path as dir plus the platform separator plus
 * filename, and the root-level methods accept that same combined path. Loading or listing
 * something that is missing gives null, and deleting something that is missing does nothing.
 */
using System.IO;
using System.IO.IsolatedStorage;

namespace NordeRexSharedProject
{
	// 保存用共通クラス
	public class DataSaveUtil
	{
        /// <summary>
        /// Writes data as the whole file content. If the file exists and overwrite is false, it
        /// returns without writing and the old content stays.
        /// </summary>
        public static void SaveFile(string filename, string data, bool overwrite = true)
        {
            using IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication();

            if (isolatedStorage.FileExists(filename))
            {
                if (!overwrite)
                    return;

                // ファイルを削除してから
                DeleteFile(filename);
            }

            // FileMode.Create makes a new file or truncates an existing one. The inner
            // StreamWriter is disposed first, which flushes the text before the stream closes.
            using (var isolatedStream = new IsolatedStorageFileStream(filename, FileMode.Create, isolatedStorage))
            {
                using (var writer = new StreamWriter(isolatedStream))
                {
                    writer.Write(data);
                }
            }
        }

        /// <summary>
        /// Creates dir on first use, then saves like SaveFile at the combined path. For example,
        /// dir "img" and filename "ABC" give "img\ABC" on Windows and "img/ABC" elsewhere.
        /// </summary>
        public static void SaveFileToDirectory(string filename, string data, string dir, bool overwrite = true)
        {
            using IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication();

            if (!isolatedStorage.DirectoryExists(dir))
            {
                // いなかったら作成
                isolatedStorage.CreateDirectory(dir);
            }

            string fullname =  dir + Path.DirectorySeparatorChar + filename;

            if (isolatedStorage.FileExists(fullname))
            {
                if (!overwrite)
                    return;

                // ファイルを削除してから
                DeleteFile(fullname);
            }

            using (var isolatedStream = new IsolatedStorageFileStream(fullname, FileMode.Create, isolatedStorage))
            {
                using (var writer = new StreamWriter(isolatedStream))
                {
                    writer.Write(data);
                }
            }
        }

        /// <summary>
        /// Returns the full text, or null when the file is absent. An existing empty file gives an
        /// empty string, which callers using IsNullOrEmpty treat the same as null.
        /// </summary>
        public static string LoadFile(string filename)
        {
            string retVal = null;

            using IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication();

            if (isolatedStorage.FileExists(filename))
            {
                // Create isolated storage file stream
                using (IsolatedStorageFileStream isoStream = isolatedStorage.OpenFile(filename, FileMode.Open))
                {
                    using (StreamReader isoReader = new StreamReader(isoStream))
                    {
                        retVal = isoReader.ReadToEnd();
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns null both when dir is missing and when the file inside it is missing.
        /// </summary>
        public static string LoadFileFromDirectory(string filename, string dir)
        {
            string retVal = null;

            using IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication();

            if (!isolatedStorage.DirectoryExists(dir))
            {
                // いなかったら終了
                return retVal;
            }

            string fullname = dir + Path.DirectorySeparatorChar + filename;

            if (isolatedStorage.FileExists(fullname))
            {
                // Create isolated storage file stream
                using (IsolatedStorageFileStream isoStream = isolatedStorage.OpenFile(fullname, FileMode.Open))
                {
                    using (StreamReader isoReader = new StreamReader(isoStream))
                    {
                        retVal = isoReader.ReadToEnd();
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Lists files matching dir, then the separator, then the "*" wildcard. Returns null, not
        /// an empty array, when dir does not exist.
        /// </summary>
        public static string[] GetFilesFromDirectory(string dir)
        {
            using IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication();

            if (!isolatedStorage.DirectoryExists(dir))
            {
                // いなかったら終了
                return null;
            }

            string fullname = dir + Path.DirectorySeparatorChar + "*";

            return isolatedStorage.GetFileNames(fullname);
        }

		/// <summary>
		/// Works at the store root or on a combined dir path; a missing file is ignored.
		/// </summary>
		public static void DeleteFile(string filename)
		{
            using IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication();

            if (isolatedStorage.FileExists(filename))
            {
                isolatedStorage.DeleteFile(filename);
            }
		}

        /// <summary>
        /// The directory itself is left in place even after its last file is removed.
        /// </summary>
        public static void DeleteFileFromDirectory(string filename, string dir)
        {
            using IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication();

            if (!isolatedStorage.DirectoryExists(dir))
            {
                // いなかったら終了
                return;
            }

            string fullname = dir + Path.DirectorySeparatorChar + filename;

            if (isolatedStorage.FileExists(fullname))
            {
                isolatedStorage.DeleteFile(fullname);
            }
        }
	}

}
