/*
 * Tests for the task lists, reports, header and project notes. xUnit builds a new instance for
 * each test, so the constructor gives every test a fresh inspection, coded with six hex characters
 * of a GUID. It saves three tasks for that schedule, with status 1, 2 and 3, each following its
 * own question. The open task also gets a note with an image. The due dates run against the save
 * order: the open task is saved first but falls due last, so a due-date sort and the save order
 * give different sequences.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace TaskManager.Tests
{
    public class ListTests
    {
        private readonly Inspection inspection;
        private readonly Task open, completed, closed;

        public ListTests()
        {
            inspection = new Inspection("list" + Guid.NewGuid().ToString("N").Substring(0, 6));
            open = Save("Open task", 1, new DateTime(2026, 7, 3), inspection.DetailId);
            completed = Save("Completed task", 2, new DateTime(2026, 7, 1), inspection.AddQuestion("Second?", "No"));
            closed = Save("Closed task", 3, new DateTime(2026, 7, 2), inspection.AddQuestion("Third?", "No"));
            // The two-byte image gives the open task the only note with a file, which the image
            // report and project tests look for as p.jpg.
            new TaskDetails().SaveOrUpdateTaskManagerDetails(new TaskDetails { ID_TM_Task = open.ID, Description = "Photo", ImageName = "p.jpg", CreateUserId_Internal = inspection.OwnerId }, Convert.ToBase64String(new byte[] { 1, 2 }));
        }

        private Task Save(string title, long status, DateTime due, long detailId)
        {
            Task task = inspection.NewTask(title);
            task.ID_TM_Status = status;
            task.DueDate = due;
            task.ID_PI_ChecklistExecutionDetails = detailId;
            return new Task().SaveOrUpdateTask(1, task, 1);
        }

        [Fact]
        public void TasksArePagedWithTheirCountAndSortedInThePage()
        {
            int recordCount = 0;
            // The schedule filter is a comma list, here with 0 beside the real id. The call asks
            // for page 1 with two rows per page. recordCount comes back by ref as the total across
            // all pages, so it is 3 while the page holds 2.
            List<Task> page = new Task().GetAllTaskListPaging(1, "0, " + inspection.ScheduleId, null, 1, 2, "DueDate ASC", ref recordCount);

            Assert.Equal(3, recordCount);
            // The page holds the two newest, sorted by due date.
            Assert.Equal(new[] { "Completed task", "Closed task" }, page.Select(t => t.TaskTitle));
            Assert.Equal("INS-" + inspection.Code, page[0].ScheduleCode);
            Assert.Equal(1, page[0].Priority);
            Assert.Equal(2, page[0].Severity);
            Assert.Equal("Owner " + inspection.Code, page[0].AsignTo);

            // The filter drops the open task. A descending text sort puts "Completed" before
            // "Closed", because its second letter 'o' is greater than 'l'.
            page = new Task().GetAllTaskListPaging(1, inspection.ScheduleId.ToString(), "StatusType <> 'N'", 1, 10, "TaskStatus DESC", ref recordCount);
            Assert.Equal(2, recordCount);
            Assert.Equal(new[] { "Completed", "Closed" }, page.Select(t => t.TaskStatus));
        }

        [Fact]
        public void SubtasksOfATaskArePaged()
        {
            Task sub = inspection.NewTask("Subtask");
            sub.ID_PI_ChecklistExecutionDetails = null;
            sub.ParentTaskId = open.ID;
            sub.RootCause = "Cause";
            // The same unsaved object is saved twice, and the count of 2 below expects two subtask
            // rows from it.
            new Task().SaveOrUpdateTask(1, sub, 1);
            new Task().SaveOrUpdateTask(1, sub, 1);

            int recordCount = 0;
            // Page 2 with one row per page, out of two subtasks, gives a single row.
            List<Task> page = new Task().GetAllSubTaskListPaging(1, open.ID, "", 2, 1, null, ref recordCount);

            Assert.Equal(2, recordCount);
            Assert.Equal(open.ID, Assert.Single(page).ParentTaskId);
            Assert.Equal("Cause", page[0].RootCause);
        }

        [Fact]
        public void ReportHasTasksAndNotesUnderTranslatedNames()
        {
            Db.Query("delete from PI_Translation where ResourceKey = 'lbl_TaskTitle'");
            // The client 1 row gives the scoped column name. The 0, 0, 0 row is what the unscoped
            // call below falls back to.
            Db.Query("insert into PI_Translation values (1, 1, 1, 'lbl_TaskTitle', 'Título'), (0, 0, 0, 'lbl_TaskTitle', 'Title')");

            // Tables[0] holds the tasks under translated column names, and Tables[1] holds the
            // notes. The two calls differ only in the fourth argument, 1 against 0.
            DataSet report = new Task().GetAllTaskforReport(inspection.ScheduleId, 1, 1, 1, 1);
            DataSet unscoped = new Task().GetAllTaskforReport(inspection.ScheduleId, 1, 1, 0, 1);

            Assert.Equal(new object[] { "Open task", "Completed task", "Closed task" }, report.Tables[0].Rows.Cast<DataRow>().Select(r => r["Título"]));
            Assert.Equal("Photo", report.Tables[1].Rows[0]["Description"]);
            Assert.True(unscoped.Tables[0].Columns.Contains("Title"));
        }

        [Fact]
        public void ReportWithImagesKeepsToTheProject()
        {
            DataSet report = new Task().GetAllTaskforReportWithImages(inspection.ScheduleId, 1, 1, 1, 1, (int)inspection.ProjectId);
            // Adding 1000 aims at a project id that none of these tasks uses, so no rows are
            // expected.
            DataSet otherProject = new Task().GetAllTaskforReportWithImages(inspection.ScheduleId, 1, 1, 1, 1, (int)inspection.ProjectId + 1000);

            Assert.Equal(3, report.Tables[0].Rows.Count);
            Assert.Equal("p.jpg", report.Tables[1].Rows[0]["ImageName"]);
            Assert.Empty(otherProject.Tables[0].Rows);
        }

        [Fact]
        public void HeaderIsTheClientsOwnWhereItExists()
        {
            // The third argument picks the label set: 2 expects the six default labels, and 1
            // expects a different set of four.
            List<TaskHeader> header = new Task().GetTaskManagerHeader(inspection.DetailId, 1, 2, 1);
            List<TaskHeader> clientHeader = new Task().GetTaskManagerHeader(inspection.DetailId, 1, 1, 1);

            Assert.Equal(new[] { "Inspection Code", "Checklist", "Establishment", "Inspector", "Question", "Answer" }, header.Select(h => h.label));
            Assert.Equal("Store " + inspection.Code, header[2].Value);
            Assert.Equal(new[] { "Store", "Visit", "Visit Date", "Finding" }, clientHeader.Select(h => h.label));
            Assert.Equal("04/05/2026", clientHeader[2].Value);
        }

        [Fact]
        public void EnterpriseListPagesTheScheduleAndGivesABlankRowWhenEmpty()
        {
            int recordCount = 0;
            // Only the open and completed tasks pass the status filter, so recordCount is 2. The
            // page holds one row.
            DataTable list = new Task().GetAllTaskList(1, 1, 1, (int)inspection.OwnerId, 0, inspection.EstablishmentId, inspection.ScheduleId, "Status <> 'Closed'", DateTime.Today.ToString("yyyy-MM-dd"), null, 1, 1, null, true, ref recordCount);

            Assert.Equal(2, recordCount);
            Assert.Equal(completed.ID, Assert.Single(list.Rows.Cast<DataRow>())["ID"]);

            // With nothing matching, the count is 0, yet the table still holds one row whose ID is
            // DBNull.
            DataTable empty = new Task().GetAllTaskList(1, 1, 1, 0, 0, 0, inspection.ScheduleId, null, null, DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"), 10, 1, null, false, ref recordCount);
            Assert.Equal(0, recordCount);
            Assert.Equal(DBNull.Value, Assert.Single(empty.Rows.Cast<DataRow>())["ID"]);
        }

        [Fact]
        public void ClientPortalListTakesListsOfEstablishments()
        {
            int recordCount = 0;
            // The establishments go in as a comma list. Page 2 with two rows per page holds only
            // the third of the three tasks, the open one.
            DataTable list = new Task().GetAllTaskListCP(1, 1, 1, 0, "", "0," + inspection.EstablishmentId, 0, null, null, null, 2, 2, null, false, 1, ref recordCount);

            Assert.Equal(3, recordCount);
            Assert.Equal(open.ID, Assert.Single(list.Rows.Cast<DataRow>())["ID"]);
        }

        [Fact]
        public void ProjectListsTheNotesOfItsTasks()
        {
            // Only the open task has a note, so the project yields a single detail, which carries
            // the task's status code and its text.
            List<ProjectTaskDetails> details = new ProjectTaskDetails().GetProjectTaskDetails((int)inspection.ProjectId);

            ProjectTaskDetails photo = Assert.Single(details);
            Assert.Equal(open.ID, photo.ID_TM_Task);
            Assert.Equal("p.jpg", photo.ImageName);
            Assert.Equal("PRJ-" + inspection.Code, photo.ProjectCode);
            Assert.Equal("Open", photo.StatusDecription);
            Assert.Equal(1, photo.Status);
        }
    }
}
