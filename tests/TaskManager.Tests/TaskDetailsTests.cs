/*
 * Tests the notes of a task. The field initializer runs for every test, so each test saves its own
 * new task to hang notes on. ImageData is the Base64 of "photo", which lets a saved file be
 * checked by its text. Image files are named by ImageId, which keeps the extension, and lie where
 * Utility.GetFilePath points.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace TaskManager.Tests
{
    public class TaskDetailsTests
    {
        private static readonly string ImageData = Convert.ToBase64String(Encoding.UTF8.GetBytes("photo"));
        private readonly long taskId = new Task().SaveOrUpdateTask(1, new Task { TaskTitle = "Notes", ID_TM_Status = 1, DueDate = new DateTime(2026, 3, 1) }, 1).ID;

        [Fact]
        public void NoteIsSavedWithItsImageFileOrWithoutAnImage()
        {
            TaskDetails note = new TaskDetails { ID_TM_Task = taskId, Description = "Photo", ImageName = "site.jpg" };
            // Returns the note's id. The image data is decoded and written to a file whose content
            // reads back as "photo".
            long id = new TaskDetails().SaveOrUpdateTaskManagerDetails(note, ImageData);

            TaskDetails read = new TaskDetails().GetTaskDetailsById(id);
            Assert.Equal("site.jpg", read.ImageName);
            Assert.EndsWith(".jpg", read.ImageId);
            Assert.Equal("photo", File.ReadAllText(Utility.GetFilePath(read.ImageId, Utility.FileType.TaskManagerImages)));

            TaskDetails unnamed = new TaskDetails { ID_TM_Task = taskId, ImageName = "" };
            // With an empty ImageName, the last argument supplies the extension. The generated
            // ImageId is set on the passed note and also stored as its name.
            long unnamedId = new TaskDetails().SaveOrUpdateTaskImagesDetails(unnamed, ImageData, null, "cam.png");
            Assert.Equal(unnamed.ImageId, new TaskDetails().GetTaskDetailsById(unnamedId).ImageName);
            Assert.EndsWith(".png", unnamed.ImageId);
            unnamed.ID = unnamedId;
            // Saving again with the id set and empty image data clears the stored ImageId.
            new TaskDetails().SaveOrUpdateTaskImagesDetails(unnamed, "", null, null);
            Assert.Null(new TaskDetails().GetTaskDetailsById(unnamedId).ImageId);

            note.ID = id;
            note.Description = "Text only";
            // Resaving an existing note returns the same id, and with no image data its ImageId
            // becomes null.
            Assert.Equal(id, new TaskDetails().SaveOrUpdateTaskManagerDetails(note, null));
            read = new TaskDetails().GetTaskDetailsById(id);
            Assert.Equal("Text only", read.Description);
            Assert.Null(read.ImageId);
        }

        [Fact]
        public void NotesAreReadLatestTopLevelAllAndForTheTablet()
        {
            TaskDetails details = new TaskDetails();
            long first = details.SaveOrUpdateTaskManagerDetails(new TaskDetails { ID_TM_Task = taskId, Description = "First", ImageName = "a.jpg" }, ImageData);
            long reply = details.SaveOrUpdateTaskManagerDetails(new TaskDetails { ID_TM_Task = taskId, ParentId = first, ImageName = "b.jpg" }, ImageData);
            long second = details.SaveOrUpdateTaskManagerDetails(new TaskDetails { ID_TM_Task = taskId, Description = "Second" }, null);

            // GetTaskDetails gives the latest top-level note. The reply to the first note does not
            // count.
            Assert.Equal(second, details.GetTaskDetails(taskId).ID);
            Assert.Equal("b.jpg", details.GetTaskDetailsById(reply).ImageName);
            // Parent 0 lists the top-level notes newest first, and a note's id lists its replies.
            // ImageCount 2 counts the reply's image with the first note's own.
            Assert.Equal(new[] { second, first }, details.GetAllTaskDetails(taskId, 0).Select(n => n.ID));
            Assert.Equal(2, details.GetAllTaskDetails(taskId, 0)[1].ImageCount);
            Assert.Equal(new[] { reply }, details.GetAllTaskDetails(taskId, first).Select(n => n.ID));
            // The tablet view puts the images of a note and of its replies in one list, the note's
            // image first.
            TaskDetails tablet = details.GetAllTaskDetailsIPAD(taskId, 0).Single(n => n.ID == first);
            Assert.Equal(new[] { "a.jpg", "b.jpg" }, tablet.lstImages.Select(i => i.ImageName));
            Assert.Empty(details.GetAllTaskDetails(-1, 0));
        }

        [Fact]
        public void NotesAreDeletedWithTheirFiles()
        {
            TaskDetails details = new TaskDetails();
            long first = details.SaveOrUpdateTaskManagerDetails(new TaskDetails { ID_TM_Task = taskId, ImageName = "a.jpg" }, ImageData);
            details.SaveOrUpdateTaskManagerDetails(new TaskDetails { ID_TM_Task = taskId, ParentId = first, Description = "Reply" }, null);
            long second = details.SaveOrUpdateTaskManagerDetails(new TaskDetails { ID_TM_Task = taskId, ImageName = "b.jpg" }, ImageData);
            string firstFile = Utility.GetFilePath(details.GetTaskDetailsById(first).ImageId, Utility.FileType.TaskManagerImages);
            string secondFile = Utility.GetFilePath(details.GetTaskDetailsById(second).ImageId, Utility.FileType.TaskManagerImages);

            // After the first note is deleted, only the second is listed.
            Assert.True(details.DeleteTaskDetailById(1, first));
            Assert.False(File.Exists(firstFile));
            Assert.Equal(new[] { second }, new Task().GetAllTaskDetails(taskId).Select(n => n.ID));

            Assert.True(details.DeleteTaskDetail(1, taskId));
            Assert.False(File.Exists(secondFile));
            Assert.Empty(new Task().GetAllTaskDetails(taskId));
            // A task with no notes gives false.
            Assert.False(details.DeleteTaskDetail(1, -1));
        }
    }
}
