/*
 * Saves tasks through the Task save and update methods and reads them back, partly by direct
 * queries on TM_TaskDetail through Db. Each test builds its own Inspection, so no test depends on
 * another's rows. The tests cover how a note's images become chained note rows and how the task
 * status picks the image change type. They also cover how SaveOrUpdateTaskManagerList logs a
 * status change, how an update leaves unset columns alone, and how the task type and workflow
 * links are updated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace TaskManager.Tests
{
    public class TaskSaveTests
    {
        /// <summary>
        /// Builds an image whose data is the Base64 of "bytes of " plus the name, so each saved
        /// file has distinct, readable content; TaskReadTests uses it too.
        /// </summary>
        public static Images Image(string name)
        {
            return new Images { ImageName = name, imageData = Convert.ToBase64String(Encoding.UTF8.GetBytes("bytes of " + name)) };
        }

        [Fact]
        public void TaskSavedWithImagesChainsThemUnderTheFirst()
        {
            Inspection inspection = new Inspection("save");
            // The first image is empty. Four entries go in, but only three rows come out, all with
            // names.
            TaskDetails note = new TaskDetails { Description = "Photos", CreateUserId_Internal = inspection.InspectorId, lstImages = new List<Images> { new Images(), Image("a.jpg"), Image("b.jpg"), Image("c.png") } };

            Task saved = new Task().SaveOrUpdateTaskManager(1, inspection.NewTask("Clean the floor"), note, null, 1);

            Assert.True(saved.ID > 0);
            Assert.Equal("Clean the floor", saved.TaskTitle);
            Assert.Equal("Open", saved.TaskStatus);
            Assert.Equal("Store save", saved.Loja);
            Assert.Equal("INS-save", saved.InspectionCode);
            Assert.Equal("Owner save", saved.AsignTo);
            Assert.Equal(1, saved.Priority);
            Assert.Equal(2, saved.Severity);
            // A single detail holds the first named image, "a.jpg", and counts all three images;
            // the other images hang under it.
            TaskDetails first = Assert.Single(saved.lstTaskDetails);
            Assert.Equal("a.jpg", first.ImageName);
            Assert.Equal(3, first.ImageCount);
            Assert.True(File.Exists(first.ImagePath));
            // Read with the first detail's id as parent, the other two rows come newest first, so
            // c.png comes before b.jpg.
            List<TaskDetails> others = new TaskDetails().GetAllTaskDetails(saved.ID, first.ID);
            Assert.Equal(new[] { "c.png", "b.jpg" }, others.Select(d => d.ImageName));
            Assert.All(others, d => Assert.Equal(first.ID, d.ParentId));
            // An open task's images are the "before" pictures.
            Assert.Equal(new object[] { "B", "B", "B" }, Db.Query("select ImageChangeType from TM_TaskDetail where ID_TM_Task = @p0", saved.ID).Rows.Cast<System.Data.DataRow>().Select(r => r[0]));
        }

        [Fact]
        public void ImagesOfACompletedTaskAreAfterPictures()
        {
            Inspection inspection = new Inspection("after");
            Task task = inspection.NewTask("Fix the door");
            // Status 2 is expected to read back as type "C", with its images marked "A", where an
            // open task's images are "B".
            task.ID_TM_Status = 2;

            Task saved = new Task().SaveOrUpdateTaskManager(1, task, new TaskDetails { lstImages = new List<Images> { Image("door.jpg") } }, null, 1);

            Assert.Equal("C", saved.StatusType);
            Assert.Equal("A", Db.Query("select ImageChangeType from TM_TaskDetail where ID_TM_Task = @p0", saved.ID).Rows[0][0]);
        }

        [Fact]
        public void TaskSavedWithNotesLogsItsStatusChange()
        {
            Inspection inspection = new Inspection("list");
            Task task = inspection.NewTask("Paint the wall");
            // Clearing the detail link leaves the checklist detail without a task, which lets the
            // last step below create a new task for it.
            task.ID_PI_ChecklistExecutionDetails = null;
            task.StatusType = "N";
            task.ID_TaskType = 2;
            // An empty note list still saves the task, and type 2 reads back as "Preventive
            // action".
            Task saved = new Task().SaveOrUpdateTaskManagerList(1, task, new List<TaskDetails>(), 1);
            Assert.Equal("Open", saved.TaskStatus);
            Assert.Equal("Preventive action", saved.TaskTypeDescription);

            // Setting the id turns the second call into an update of the same task, changing its
            // status type from N to C.
            task.ID = saved.ID;
            task.StatusType = "C";
            List<TaskDetails> items = new List<TaskDetails> { new TaskDetails { Description = "Painted", CreateUserId_Internal = inspection.OwnerId }, new TaskDetails { Description = "Cleaned up" } };
            Task changed = new Task().SaveOrUpdateTaskManagerList(1, task, items, 1);

            Assert.Equal("Completed", changed.TaskStatus);
            // The log note sits between the two items, so the list is expected as the first item,
            // then the log, then the second item.
            List<TaskDetails> notes = new Task().GetAllTaskDetails(saved.ID);
            // One log note for the change, whatever the list's length; the caller's items keep their text.
            Assert.Equal(new[] { "Painted", "Open is Changed to Completed", "Cleaned up" }, notes.Select(n => n.Description));
            Assert.Equal("Painted", items[0].Description);
            // The log note carries the status it leaves, and the type of an open task's pictures.
            Assert.Equal(new object[] { 1L, "B" }, Db.Query("select ID_TM_Status, ImageChangeType from TM_TaskDetail where ID = @p0", notes[1].ID).Rows[0].ItemArray);

            // A checklist detail that has no task yet gets one, with its note.
            Task first = new Task().SaveOrUpdateTaskManagerList(1, inspection.NewTask("Sweep"), new List<TaskDetails> { new TaskDetails { Description = "Started" } }, 1);
            Assert.Equal(new[] { "Started" }, new Task().GetAllTaskDetails(first.ID).Select(n => n.Description));
        }

        [Fact]
        public void TaskFieldsAreSavedAndANullFieldKeepsItsColumn()
        {
            Inspection inspection = new Inspection("fields");
            Task task = inspection.NewTask("Replace the lamp");
            task.ID_PI_ChecklistExecutionDetails = null;
            task.RootCause = "Old lamp";
            task.ISOClause = "7.1";
            task.HorizontalDescription = "All stores";
            task.ID_TaskType = 2;
            task.DueDate = null;
            // SaveOrUpdateTask writes the task without notes, and a null DueDate is kept as null.
            Task saved = new Task().SaveOrUpdateTask(1, task, 1);

            Assert.Equal("Replace the lamp", saved.TaskTitle);
            Assert.Equal("Old lamp", saved.RootCause);
            Assert.Equal("Preventive action", saved.TaskTypeDescription);
            Assert.Null(saved.DueDate);

            // Only ID and CorrectiveAction are set, so the asserts below show that the title, ISO
            // clause and status already stored are kept.
            Task update = new Task { ID = saved.ID, CorrectiveAction = "New lamp" };
            Task updated = new Task().SaveOrUpdateTask(1, update, 1);

            Assert.Equal("New lamp", updated.CorrectiveAction);
            Assert.Equal("Replace the lamp", updated.TaskTitle);
            Assert.Equal("7.1", updated.ISOClause);
            Assert.Equal("Open", updated.TaskStatus);
            // A null task saves nothing and yields an ID of 0.
            Assert.Equal(0, new Task().SaveOrUpdateTask(1, null, 1).ID);
        }

        [Fact]
        public void TaskTypeComesFromTheChecklistConfiguration()
        {
            Inspection inspection = new Inspection("type");
            Task task = inspection.NewTask("Train the staff");
            task.DueDate = null;
            Task saved = new Task().SaveOrUpdateTask(1, task, 1);
            Assert.Null(saved.DueDate);
            // This configuration row has task type 3. UpdateTaskType copies that type onto the
            // task of the checklist detail and reports true.
            long configurationId = Db.Insert("insert into PI_ChecklistConfiguration (ID_PI_TaskType) values (3)");

            Assert.True(new Task().UpdateTaskType(inspection.DetailId, configurationId));

            Assert.Equal("Non-conformity", new Task().GetTaskManager(inspection.DetailId, 1).TaskTypeDescription);
        }

        [Fact]
        public void WorkflowLinksAreUpdated()
        {
            Inspection inspection = new Inspection("workflow");
            Task saved = new Task().SaveOrUpdateTask(1, inspection.NewTask("Audit"), 1);

            // Returns the updated task's id, and 0 for a null task.
            long id = new Task().UpdateTaskWorkFlowDetails(new Task { ID = saved.ID, ID_PI_TaskWorkFlow = 5, ID_PI_TaskWorkflowExecutionDetails = 6 });

            Assert.Equal(saved.ID, id);
            Task info = new Task().GetTaskDataInfo(0, saved.ID, 0, 1, 0);
            Assert.Equal(5, info.ID_PI_TaskWorkFlow);
            Assert.Equal(6, info.ID_PI_TaskWorkflowExecutionDetails);
            Assert.Equal(0, new Task().UpdateTaskWorkFlowDetails(null));
        }
    }
}
