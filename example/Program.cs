using System;
using System.Collections.Generic;
using System.Text;
using TaskManager;
using TaskManager.DAL;

// TaskManager's example: saves a task with two images, adds a note, reloads the task by id and
// prints it, its notes with their image paths, and its notification mail's recipients and subject.
// It runs against the database that db/setup.sh makes, with the settings in App.config.
class Program
{
    static void Main()
    {
        // The people a caller's database already holds: the task's owner, who also makes the change.
        Dictionary<string, object> owner = new Dictionary<string, object> { { "@Name", "Maria Silva" }, { "@Email", "maria@example.com" } };
        TMData data = new TMData();
        data.ExecuteQueryCommand("insert into CH_tblEmployeebasics (EmployeeName, EmailId) values (@Name, @Email)", owner);
        int ownerId = (int)data.ExecuteScalar("select max(EmployeeId) from CH_tblEmployeebasics");

        Task task = new Task { TaskTitle = "Clean the storeroom floor", ID_TM_Status = 1, DueDate = DateTime.Today.AddDays(7), ID_User_Internal_Owner = ownerId, CreateUserId = ownerId, Priority = (int)Task.Priorities.High, Severity = (int)Task.Severities.Major };
        TaskDetails photos = new TaskDetails
        {
            Description = "Photos of the floor",
            CreateUserId_Internal = ownerId,
            lstImages = new List<Images>
            {
                new Images { ImageName = "floor.jpg", imageData = Convert.ToBase64String(Encoding.UTF8.GetBytes("floor photo")) },
                new Images { ImageName = "corner.jpg", imageData = Convert.ToBase64String(Encoding.UTF8.GetBytes("corner photo")) }
            }
        };
        Task saved = new Task().SaveOrUpdateTaskManager(ownerId, task, photos, null, 1);
        new TaskDetails().SaveOrUpdateTaskManagerDetails(new TaskDetails { ID_TM_Task = saved.ID, Description = "Cleaning is booked for Monday", CreateUserId_Internal = ownerId }, null);

        Task reloaded = new Task().GetTaskManagerbyId(0, saved.ID, 1);
        Console.WriteLine("Task {0}: {1} ({2}), due {3:dd/MM/yyyy}, priority {4}, severity {5}", reloaded.ID, reloaded.TaskTitle, reloaded.TaskStatus, reloaded.DueDate, reloaded.GetPriorityCode(reloaded.Priority), reloaded.GetSeverityCode(reloaded.Severity));
        foreach (TaskDetails note in reloaded.lstTaskDetails)
        {
            Console.WriteLine("  Note {0} by {1}: {2}", note.ID, note.CreatedUser, note.Description);
            foreach (Images image in note.lstImages)
            {
                if (!string.IsNullOrEmpty(image.ImageId))
                {
                    Console.WriteLine("    {0} -> {1}", image.ImageName, image.ImagePath);
                }
            }
        }

        reloaded.CreateUserId = ownerId;
        List<string> mail = new Task().GetEmailNotificationDetails(ownerId, reloaded);
        Console.WriteLine("Mail to: {0}", mail[0]);
        Console.WriteLine("Subject: {0}", mail[1]);
    }
}
