/*
 * Checks the read methods of Task against one stored task. The constructor runs again before every
 * test, as xUnit does, so each test starts from a fresh task. That task is saved for a checklist
 * detail with a "Before" note carrying two images, and then gets a second note, "Done", from the
 * owner. The tests read the task back through the list, by-detail, by-id, short-form and workflow
 * readers, and compare what each one returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace TaskManager.Tests
{
    public class TaskReadTests
    {
        /// <summary>
        /// The expected names "Inspector read", "Creator read", "Owner read" and "WBS-read" all end
        /// with the "read" passed here.
        /// </summary>
        private readonly Inspection inspection = new Inspection("read");
        private readonly Task saved;

        public TaskReadTests()
        {
            TaskDetails note = new TaskDetails { Description = "Before", CreateUserId_Internal = inspection.InspectorId, lstImages = new List<Images> { TaskSaveTests.Image("1.jpg"), TaskSaveTests.Image("2.jpg") } };
            // Saving the note with two images gives two note rows, one per image; the "Done" note
            // added next makes a third row.
            saved = new Task().SaveOrUpdateTaskManager(1, inspection.NewTask("Clean the shelf"), note, null, 1);
            new TaskDetails().SaveTaskManagerDetails(new TaskDetails { ID_TM_Task = saved.ID, Description = "Done", CreateUserId_Internal = inspection.OwnerId });
        }

        [Fact]
        public void NotesAreListedOldestFirst()
        {
            List<TaskDetails> notes = new Task().GetAllTaskDetails(saved.ID);

            // Three rows come back for two notes: each image of "Before" has a row of its own, and
            // the plain "Done" note has no image name, so it reads as null and comes last.
            Assert.Equal(new[] { "1.jpg", "2.jpg", null }, notes.Select(n => n.ImageName));
            Assert.Equal("Done", notes[2].Description);
        }

        [Fact]
        public void ScheduleListsItsTasks()
        {
            Task other = new Task().SaveOrUpdateTask(1, inspection.NewTask("Second"), 1);
            // A question that has no task is left out.
            inspection.AddQuestion("Is the door closed?", "Yes");

            List<Task> tasks = new Task().GetTaskManagerList(inspection.ScheduleId, 1);

            // Only other is expected; the constructor's task, saved through
            // SaveOrUpdateTaskManager, is not in this list.
            Assert.Equal(new[] { other.ID }, tasks.Select(t => t.ID));
        }

        [Fact]
        public void TaskOfAChecklistDetailComesWithItsLatestNoteAndNoteList()
        {
            Task task = new Task().GetTaskManager(inspection.DetailId, 1);

            Assert.Equal(saved.ID, task.ID);
            Assert.Equal("Is the floor clean?", task.Question);
            Assert.Equal("No", task.Answer);
            Assert.Equal("Inspector read", task.Inspector);
            Assert.Equal("Creator read", task.CreatedUser);
            Assert.Equal("Hygiene", task.Checklist);
            Assert.Equal(2.5m, task.ScaleValue);
            Assert.Equal(inspection.ScheduleId, task.AgendamentorId_CH_tblAgendamentor);
            Assert.Equal("Done", task.TaskDetails.Description);
            Assert.Equal("Owner read", task.TaskDetails.CreatedUser);
            // Here the notes come newest first, and "Before" appears once although its two images
            // give it two rows in GetAllTaskDetails.
            Assert.Equal(new[] { "Done", "Before" }, task.lstTaskDetails.Select(n => n.Description));
            // An unknown checklist detail gives null, not an empty task.
            Assert.Null(new Task().GetTaskManager(-1, 1));
        }

        [Fact]
        public void TaskByIdHasItsNotesShapedForTheTablet()
        {
            // The first id is the checklist detail and the second is the task. Passing 0 for one
            // of them lets the other select the task, as the by-detail call below shows.
            Task task = new Task().GetTaskManagerbyId(0, saved.ID, 1);

            Assert.Equal("Clean the shelf", task.TaskTitle);
            Assert.Equal(1, task.Priority);
            Assert.Equal(2, task.Severity);
            Assert.Equal(inspection.DetailId, task.ID_PI_ChecklistExecutionDetails);
            TaskDetails withImages = task.lstTaskDetails.Single(n => n.Description == "Before");
            Assert.Equal(new[] { "1.jpg", "2.jpg" }, withImages.lstImages.Select(i => i.ImageName));
            // The images were written to disk when the note was saved, so each ImagePath must name
            // an existing file.
            Assert.All(withImages.lstImages, i => Assert.True(File.Exists(i.ImagePath)));
            Task byDetail = new Task().GetTaskManagerbyId(inspection.DetailId, 0, 1);
            Assert.Equal(saved.ID, byDetail.ID);
            Assert.Equal(2, byDetail.Severity);
        }

        [Fact]
        public void ShortFormIsReadByIdOrByChecklistDetail()
        {
            // The second argument is a task id and the third a checklist detail id, and either may
            // be 0 when the other is given.
            Task byId = new Task().GetTaskDataInfo(0, saved.ID, 0, 1, 0);
            Task byDetail = new Task().GetTaskDataInfo(0, 0, inspection.DetailId, 1, 0);

            Assert.Equal("Open", byId.TaskStatus);
            Assert.Equal("N", byId.StatusType);
            Assert.Equal(new DateTime(2026, 6, 1), byId.DueDate);
            Assert.Equal(saved.ID, byDetail.ID);
            // -1 matches no detail, so null comes back.
            Assert.Null(new Task().GetTaskDataInfo(0, 0, -1, 1, 0));
        }

        [Fact]
        public void WorkflowCreationDataIsRead()
        {
            Task task = new Task().GetTaskListForTaskWorkFlowExecutionDetailsCreation(saved.ID);

            Assert.Equal("Clean the shelf", task.TaskTitle);
            Assert.Equal(inspection.OwnerId, task.ID_User_Internal_Owner);
            Assert.Equal(inspection.CreatorId, task.CreateUserId);
            Assert.Equal(inspection.ScheduleId, task.AgendamentorId_CH_tblAgendamentor);
            Assert.Equal("WBS-read", task.WBS);
            Assert.Equal(4, task.ServiceTypeId);
            Assert.False(task.IsNonConformity);
            // A task with no schedule has no service type, so 0 is expected for it.
            long standalone = new Task().SaveOrUpdateTask(1, new Task { TaskTitle = "No schedule", ID_TM_Status = 1 }, 1).ID;
            Assert.Equal(0, new Task().GetTaskListForTaskWorkFlowExecutionDetailsCreation(standalone).ServiceTypeId);
        }
    }
}
