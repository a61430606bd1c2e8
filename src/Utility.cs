/*
 * Stores uploaded files under a folder named by the FileTransferLocation appSetting. GetFilePath
 * builds the target path, creates the folder and rejects names that resolve outside it. UploadFile
 * writes bytes there, and Base64Decode supplies those bytes from base64 text.
 */
using System;
using System.Configuration;
using System.IO;
using TaskManager.DAL;

namespace TaskManager
{
    public class Utility
    {
        public enum FileType
        {
            TaskManagerImages
        }

        public static string GetFilePath(string fileName, FileType eFileType)
        {
            string path = Convert.ToString(ConfigurationManager.AppSettings["FileTransferLocation"]);

            if (eFileType == FileType.TaskManagerImages)
            {
                // The suffix is joined by plain concatenation, so the setting needs a trailing
                // separator: "/srv/files/" gives "/srv/files/Images/TaskManager/", but
                // "/srv/files" gives "/srv/filesImages/TaskManager/".
                path += Path.Combine("Images", "TaskManager") + Path.DirectorySeparatorChar;
            }

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            string fullPath = Path.GetFullPath(path + fileName);
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            // A name such as "../x.png" resolves above basePath and is rejected. The trailing
            // separator stops a sibling folder like "TaskManagerX" from matching as a prefix.
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid file name.", "fileName");
            }

            return path + fileName;
        }

        public static int UploadFile(byte[] fileBytes, string fileName, FileType fileType)
        {
            try
            {
                // FileMode.Create replaces any existing file of that name, and 0 is returned only
                // on success.
                using (BinaryWriter bw = new BinaryWriter(File.Open(GetFilePath(fileName, fileType), FileMode.Create)))
                {
                    bw.Write(fileBytes);
                }
                return 0;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        public static byte[] Base64Decode(string data)
        {
            return Convert.FromBase64String(data);
        }
    }
}
