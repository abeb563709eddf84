/*
 * Static path and file helpers over System.IO for a Unity project. They open and create folders,
 * slice names and parents out of path strings, list files while skipping .meta entries, and read
 * or write whole text files. The string helpers work on raw indices of '/', '\\', '.' and
 * "Assets", so each expects its marker to be present, and several throw
 * ArgumentOutOfRangeException when it is not.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;


namespace SYDENOR
{

    /// <summary>
    ///資料夾工具
    /// </summary>
    public class SFileUtils
    {
        public static DirectoryInfo OpenDirectory(string path)
        {
            return new DirectoryInfo(path);
        }

        // Resources 相對路徑
        public static DirectoryInfo OpenResourceDirectory(string path)
        {
            // The path is relative, so it resolves against the process working directory; the
            // folder may not exist.
            return new DirectoryInfo(@"Assets/Resources/" + path);
        }

        public static FileInfo OpenFile(string path)
        {
            return new FileInfo(path);
        }

        public static bool FileExists(string path)
        {
            return OpenFile(path).Exists;
        }

        public static void DeleteFile(string path)
        {
            FileInfo file = OpenFile(path);
            // FileInfo.Delete does nothing when the file is missing, so deleting an absent path is
            // not an error.
            if (file != null)
            {
                file.Delete();
            }
        }

        /// <summary>
        /// Returns true only when this call created the folder.
        /// </summary>
        public static bool CreateDirectoyWhenNotFound(string path)
        {
            if (DirectoryExists(path))
                return false;

            CreateDirectory(path);
            return true;
        }

        public static bool DirectoryExists(string path)
        {
            return OpenDirectory(path).Exists;
        }

        /// <summary>
        /// With forceCreate it calls Create even on an existing folder, which leaves the folder
        /// unchanged and still returns true; Create also makes any missing parent folders.
        /// </summary>
        public static bool CreateDirectory(string path, bool forceCreate = false)
        {
            DirectoryInfo _dir = new DirectoryInfo(path);
            if (!forceCreate && _dir.Exists)
            {
                return false;
            }
            else
            {
                _dir.Create();
                return true;
            }
        }

        public static string GetParentPath(string path)
        {
            // Example: "a/b/c.txt" becomes "a\\b\\c.txt" and returns "a\\b"; a path with no
            // separator makes lastIdx -1, and Substring throws.
            path = path.Replace("/", "\\");
            int lastIdx = path.LastIndexOf("\\");
            // 父資料夾路徑
            string parent_path = path.Substring(0, lastIdx);

            return parent_path;
        }

        public static string GetDirectoryName(string directory_path)
        {
            // windows 是 \\,mac 是 /
            int last_edge = directory_path.LastIndexOf("/");
            int last_edge2 = directory_path.LastIndexOf("\\");
            // Takes whichever separator comes last, so mixed paths work: "Assets/Art\\Icons" gives
            // "Icons". No separator gives the whole string, and a trailing separator gives an
            // empty string.
            last_edge = Math.Max(last_edge, last_edge2);

            return directory_path.Substring(last_edge + 1);
        }

        public static string GetDirectoryName(string directory_path, int start_index)
        {
            // windows 是 \\,mac 是 /
            int last_edge = directory_path.LastIndexOf("/", start_index);
            int last_edge2 = directory_path.LastIndexOf("\\", start_index);
            last_edge = Math.Max(last_edge, last_edge2);

            return directory_path.Substring(last_edge + 1);
        }

        /// <summary>
        /// 取得所屬父資料夾
        /// </summary>
        public static string GetParentDirectoryFullName(FileInfo fileInfo)
        {

            // The parent is FullName cut just before the separator that precedes Name. Text up to
            // the separator in front of the first Assets segment is then dropped.
            string path = fileInfo.FullName;

            // 去掉 = File.FullName - File.Name - 1(1是因為 / )
            int parent_count = path.Length - fileInfo.Name.Length - 1;
            // 資料夾的完整路徑
            string parent = path.Substring(0, parent_count);

            // 去掉 Project 路徑
            int asset_index = parent.IndexOf("/Assets");
            // FullName uses backslashes on Windows, hence the second search.
            if (asset_index < 0)
                asset_index = parent.IndexOf(@"\Assets");

            // Example: "C:\\Proj\\Assets\\Tex\\a.png" gives parent "C:\\Proj\\Assets\\Tex", finds
            // "\\Assets" at 7 and returns "Assets\\Tex". With no Assets segment, or one at index
            // 0, the full parent is returned.
            if (asset_index > 0)
            {
                parent = parent.Substring(asset_index + 1, parent.Length - asset_index - 1);
            }

            return parent;
        }

        public static string GetParentDirectoryFullName(string fullPath)
        {
            return GetParentDirectoryFullName(new FileInfo(fullPath));
        }


        public static string GetParentDirectoryName(FileInfo fileInfo)
        {
            string path = fileInfo.FullName;

            // 去掉 = File.FullName - File.Name - 1(1是因為 / )
            int parent_count = path.Length - fileInfo.Name.Length - 1;
            // 資料夾的完整路徑
            string parent = path.Substring(0, parent_count);

            // Uses only the platform separator, which is what FullName contains:
            // "/home/u/Tex/a.png" gives "Tex", and with no separator the whole parent is kept.
            int start_index = parent.LastIndexOfAny(new char[] { Path.DirectorySeparatorChar }) + 1;
            parent =
                parent.Substring(start_index
                , parent.Length - start_index
                );

            return parent;
        }

        public static string GetParentDirectoryName(string fullPath)
        {
            return GetParentDirectoryName(new FileInfo(fullPath));
        }

        /// <summary>
        /// 取得子資料夾路徑
        /// </summary>
        /// <param name="folderPath">資料夾位置</param>
        /// <param name="filter">過濾器功能</param>
        /// <returns></returns>
        public static string[] GetAllDirectoryInFolder(string folderPath, Func<string, bool> filter = null)
        {
            DirectoryInfo selectionFolder = new DirectoryInfo(folderPath);
            var directoryInfos = selectionFolder.GetDirectories();
            var count = directoryInfos.Length;

            List<string> allDirectoryPath = new List<string>();
            for (int i = 0; i < count; i++)
            {
                string _fileName = directoryInfos[i].Name;
                string[] _token = _fileName.Split(".".ToCharArray());
                if (_fileName.EndsWith("meta") == false)
                {
                    // Names ending in "meta" are skipped first. Names without a dot are always
                    // kept; otherwise filter sees the text between the first and second dot, so
                    // "Maps.v2" passes "v2" and "a.b.c" passes "b".
                    if (filter == null || _token.Length < 2 || filter(_token[1]))
                    {
                        // Joined onto folderPath as given, so results are relative when folderPath
                        // is.
                        string relativeDirectoryPath = folderPath + Path.DirectorySeparatorChar.ToString() + _fileName;
                        allDirectoryPath.Add(relativeDirectoryPath);
                    }
                }

            }
            return allDirectoryPath.ToArray();
        }


        /// <summary>
        /// 取得檔案路徑(包含子資料夾)
        /// </summary>
        /// <param name="folderPath">資料夾位置</param>
        /// <param name="filter">過濾器功能</param>
        /// <returns></returns>
        public static string[] GetAllPathInFolder(
            string folderPath
            , Func<string, bool> filter = null
            , bool recurse = false)
        {
            DirectoryInfo selectionFolder = new DirectoryInfo(folderPath);
            var resInfos = selectionFolder.GetFiles();
            var count = resInfos.Length;

            List<string> allFilePath = new List<string>();
            for (int i = 0; i < count; i++)
            {
                string _fileName = resInfos[i].Name;
                string[] _token = _fileName.Split(".".ToCharArray());
                if (_fileName.EndsWith("meta") == false)
                {
                    // "hero.png" calls filter("png"), but "a.tar.gz" calls filter("tar") because
                    // only the second token is checked.
                    if (filter == null || _token.Length < 2 || filter(_token[1]))
                    {
                        string relativeResouRootPath = folderPath + Path.DirectorySeparatorChar.ToString() + _fileName;
                        allFilePath.Add(relativeResouRootPath);
                    }
                }

            }

            if (recurse)
            {
                var directorys = selectionFolder.GetDirectories();
                if (directorys != null)
                {
                    for (int i = 0; i < directorys.Length; i++)
                    {
                        // Recursion passes FullName, so paths from subfolders are absolute even
                        // when folderPath was relative, while top-level paths keep folderPath's
                        // form.
                        string[] subPath = GetAllPathInFolder(directorys[i].FullName, filter, true);
                        allFilePath.AddRange(subPath);
                    }
                }
            }

            return allFilePath.ToArray();
        }

        public static string GetFileNameWithPurePath(string path)
        {
            // Example: "Assets/a/b.png" gives "b".
            return GetFileName(GetPurePath(path));
        }

        public static string GetPurePath(string path)
        {
            // Cuts at the last dot: "Assets/a/b.png" gives "Assets/a/b"; with no dot idx is -1,
            // and Substring throws.
            int idx = path.LastIndexOf(".");
            path = path.Substring(0, idx);
            return path;
        }



        /// <summary>
        ///  把標頭的 (Assets+向斜線)字串 刪除
        /// </summary>
        public static string RemoveAssetString(string path)
        {
            // 7 skips "Assets" plus one separator: "Proj/Assets/Tex/a.png" gives "Tex/a.png".
            int idx = path.IndexOf("Assets");
            path = path.Substring(idx + 7);
            return path;
        }

        /// <summary>
        /// 保留 "Assets" 之後所有字串
        /// </summary>
        public static string KeepAssetString(string path)
        {
            // "C:/Proj/Assets/Tex/a.png" gives "Assets/Tex/a.png"; without "Assets" idx is -1, and
            // Substring throws.
            int idx = path.IndexOf("Assets");
            path = path.Substring(idx);
            return path;
        }

        /// <summary>
        /// 取得檔名 (window '\\', unity '/' )
        /// </summary>
        public static string GetFileName(string path)
        {
            // Backslash is searched only when there is no '/', so the mixed path "a/b\\c" gives
            // "b\\c". With no separator the whole string is returned.
            int slash = path.LastIndexOf('/');
            if (slash < 0)
                slash = path.LastIndexOf('\\');

            path = path.Substring(slash + 1);
            return path;
        }

        /// <summary>
        /// 取得檔名 不帶 . 檔名後綴 format
        /// </summary>
        public static string GetFileNameWithoutDot(string path)
        {
            int slash = path.LastIndexOf('/');
            if (slash < 0)
                slash = path.LastIndexOf('\\');

            path = path.Substring(slash + 1);

            // Only the last extension is removed: "Tex/a.tar.gz" gives "a.tar".
            slash = path.LastIndexOf('.');
            if (slash < 0)
                return path;  // 沒有 . 符號

            path = path.Substring(0, slash);
            return path;
        }


        /// <summary>
        /// 取得分隔號
        /// </summary>
        public static char DirectorySeparator
        {
            get
            {
                return Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// 分隔號修復
        /// </summary>
        public static string ReplaceSeparator(string path)
        {
            // On platforms whose separator is '/' this returns the path unchanged.
            return path.Replace('/', SFileUtils.DirectorySeparator);
        }

        /// <summary>
        /// 取得專案資料夾
        /// </summary>
        public static string GetProjectPath()
        {
            // In the editor dataPath is the project's Assets folder, so "C:/Proj/Assets" yields
            // "C:/Proj/" with the trailing slash kept.
            string projPath = Application.dataPath;

            int assetPathLength = "Assets".Length;
            return projPath.Substring(0, projPath.Length - assetPathLength);
        }


        public static string FullPathToProjectPath(string full_path)
        {
            // Only lengths are used, so full_path must start with the project path:
            // "C:/Proj/Assets/a.png" gives "Assets/a.png".
            int rootLength = GetProjectPath().Length;
            return full_path.Substring(rootLength);
        }

        /// <summary>
        /// 寫字串單檔案
        /// </summary>
        public static void WriteStringToFile(string path, string stringInfo)
        {
            // File.Create truncates an existing file, so the old content is replaced.
            using (FileStream file = File.Create(path))
            {
                // UTF-8, which File.OpenText in the reader below decodes, so non-ASCII text
                // survives a round trip.
                byte[] data = System.Text.Encoding.UTF8.GetBytes(stringInfo);
                file.Write(data, 0, data.Length);
                file.Close();
            }
        }

        /// <summary>
        /// 讀字串單檔案
        /// </summary>
        public static string ReadStringFromFile(string path)
        {
            using (StreamReader file = File.OpenText(path))
            {
                string all = file.ReadToEnd();
                file.Close();
                return all;
            }
        }

        public static string GetChildFilePathFromDirect(string path)
        {
            DirectoryInfo direct = OpenDirectory(path);
            // Returns the first non-.meta file in the order GetFiles yields it, joined with '/',
            // or null when there is none.
            FileInfo[] files = direct.GetFiles();

            foreach (FileInfo f in files)
            {
                if (f.Name.EndsWith(".meta") == false)
                {
                    return path + "/" + f.Name;
                }
            }

            return null;
        }
    }
}
