/*
 * Checks the file helpers of Utility. A Base64 payload is decoded and uploaded under a name into
 * the task-manager image folder. GetFilePath then finds it again by that name, but refuses a name
 * that leads out of the folder.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace TaskManager.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void UploadedFileIsFoundAgainUnderItsName()
        {
            byte[] bytes = Utility.Base64Decode(Convert.ToBase64String(Encoding.UTF8.GetBytes("image bytes")));

            // UploadFile is expected to return 0 for this upload.
            Assert.Equal(0, Utility.UploadFile(bytes, "utility-test.png", Utility.FileType.TaskManagerImages));

            string path = Utility.GetFilePath("utility-test.png", Utility.FileType.TaskManagerImages);
            Assert.Equal("image bytes", File.ReadAllText(path));
            Assert.EndsWith(Path.Combine("Images", "TaskManager", "utility-test.png"), path);
        }

        [Fact]
        public void NameThatClimbsOutOfTheFolderIsRefused()
        {
            // The name goes up two folders, out of Images/TaskManager.
            Assert.Throws<ArgumentException>(() => Utility.GetFilePath("../../outside.png", Utility.FileType.TaskManagerImages));
        }
    }
}
