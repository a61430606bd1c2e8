/*
 * Tests GetEmailNotificationDetails, which returns a list: [0] the comma-separated recipients, [1]
 * the subject, [2] the HTML body and [3] the schedule id as text, or empty when the task has none.
 * The first test uses internal users from an inspection. The second uses an external user linked
 * to an establishment, and a contact as the owner.
 */
using System.Collections.Generic;
using Xunit;

namespace TaskManager.Tests
{
    public class MailTests
    {
        [Fact]
        public void MailGoesToModifierOwnerAndCreatorWithEveryAttachment()
        {
            Inspection inspection = new Inspection("mail");
            // The delete first keeps the insert from adding a duplicate on later runs. The client
            // 1 row gives the body's translated label.
            Db.Query("delete from PI_Translation where ClientId = 1 and ResourceKey = 'lbl_TaskID'");
            Db.Query("insert into PI_Translation values (1, 1, 1, 'lbl_TaskID', 'ID da tarefa')");
            TaskDetails note = new TaskDetails { Description = "Look <here>", CreateUserId_Internal = inspection.InspectorId, lstImages = new List<Images> { TaskSaveTests.Image("one.jpg"), TaskSaveTests.Image("two.jpg"), TaskSaveTests.Image("three.jpg") } };
            Task saved = new Task().SaveOrUpdateTaskManager(1, inspection.NewTask("Fix & clean"), note, null, 1);
            // Set on the returned task so that the creator's address is among the recipients.
            saved.CreateUserId = inspection.CreatorId;

            List<string> mail = new Task().GetEmailNotificationDetails((int)inspection.InspectorId, saved, 1, 1, 1);

            // The expected order is the modifier (the inspector, whose id is passed), then the
            // owner, then the creator.
            Assert.Equal("mail.inspector@example.com,mail.owner@example.com,mail.creator@example.com", mail[0]);
            Assert.Equal("Task Reference No : " + saved.ID, mail[1]);
            Assert.Contains("ID da tarefa", mail[2]);
            Assert.Contains("Hello Owner mail,", mail[2]);
            // Title and note text are HTML-encoded in the body: & becomes &amp; and < > become
            // &lt; &gt;.
            Assert.Contains("Fix &amp; clean", mail[2]);
            Assert.Contains(">Open </p>", mail[2]);
            Assert.Contains("INS-mail", mail[2]);
            Assert.Contains("Created By Inspector mail on", mail[2]);
            Assert.Contains("Look &lt;here&gt;", mail[2]);
            Assert.Contains("attachment : one.jpg", mail[2]);
            Assert.Contains("attachment : two.jpg", mail[2]);
            Assert.Contains("attachment : three.jpg", mail[2]);
            // Each image link is the images base URL followed by the note's ImageId.
            Assert.Contains("http://localhost/TaskManager/Images/TaskManager/" + saved.lstTaskDetails[0].ImageId, mail[2]);
            Assert.Equal(inspection.ScheduleId.ToString(), mail[3]);
        }

        [Fact]
        public void ExternalModifierContactOwnerAndExternalAuthorAreFound()
        {
            long externalId = Db.Insert("insert into PI_ExternalUsers (UserId, Email) values ('store.user', 'store@example.com')");
            long storeId = Db.Insert("insert into PI_ESTABLISHMENT (NAMEOFESTABLISHMENT) values ('Corner store')");
            // Links the external user to the store, whose name the body shows as the author of
            // that user's note.
            Db.Query("insert into PI_ExternalUsers_Entity_Object (ID_PI_EXTERNALUSERS, ID_PI_ESTABLISHMENT) values (@p0, @p1)", externalId, storeId);
            long contactId = Db.Insert("insert into PI_Contacts (ContactName, EMail) values ('Contact', 'contact@example.com')");
            // isShowContactUsers makes the owner id a contact's id, so the owner's name and
            // address come from PI_Contacts. The task has no schedule, so mail[3] is expected to
            // be empty.
            Task saved = new Task().SaveOrUpdateTask(1, new Task { TaskTitle = "Contact task", ID_TM_Status = 1, DueDate = new System.DateTime(2026, 2, 1), ID_User_Internal_Owner = contactId, isShowContactUsers = true }, 1);
            new TaskDetails().SaveTaskManagerDetails(new TaskDetails { ID_TM_Task = saved.ID, Description = "From the store", CreateUserId_External = externalId });

            List<string> mail = new Task().GetEmailNotificationDetails((int)externalId, saved);

            Assert.Equal("store@example.com,contact@example.com", mail[0]);
            Assert.Contains("Hello Contact,", mail[2]);
            Assert.Contains("Created By Corner store on", mail[2]);
            Assert.Equal("", mail[3]);
        }
    }
}
