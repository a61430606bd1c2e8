/*
 * Tests deleting tasks. Removing the task of a checklist question also removes its notes, their
 * image files and the rows of its notes. It also resets the question's IsTaskCreated flag, which
 * saving the task set. A task with no question or notes is deleted by its id.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace TaskManager.Tests
{
    public class TaskDeleteTests
    {
        [Fact]
        public void TaskOfAChecklistDetailIsDeletedWithItsNotesAndFiles()
        {
            Inspection inspection = new Inspection("delete");
            Task saved = new Task().SaveOrUpdateTaskManager(1, inspection.NewTask("Remove"), new TaskDetails { lstImages = new List<Images> { TaskSaveTests.Image("x.jpg") } }, null, 1);
            string file = saved.lstTaskDetails[0].ImagePath;
            Assert.Equal(true, Db.Query("select IsTaskCreated from PI_ChecklistExecutionDetails where ID = @p0", inspection.DetailId).Rows[0][0]);

            Assert.True(new Task().DeleteTaskManager(1, inspection.DetailId));

            Assert.Null(new Task().GetTaskManager(inspection.DetailId, 1));
            Assert.False(File.Exists(file));
            // The count comes back through the query path as a long, so 0L is compared.
            Assert.Equal(0L, Db.Query("select count(*) from TM_TaskDetail where ID_TM_Task = @p0", saved.ID).Rows[0][0]);
            Assert.Equal(false, Db.Query("select IsTaskCreated from PI_ChecklistExecutionDetails where ID = @p0", inspection.DetailId).Rows[0][0]);
        }

        [Fact]
        public void TaskWithNoNotesIsDeletedById()
        {
            Task saved = new Task().SaveOrUpdateTask(1, new Task { TaskTitle = "Alone", ID_TM_Status = 1, DueDate = new System.DateTime(2026, 1, 1) }, 1);

            Assert.True(new Task().DeleteTaskbyId(saved.ID));

            // GetTaskDataInfo is expected to give null once the task is gone.
            Assert.Null(new Task().GetTaskDataInfo(0, saved.ID, 0, 1, 0));
        }
    }
}
