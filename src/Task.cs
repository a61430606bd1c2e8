/*
 * Stores task records, moving them between Task objects and the database through TMData, which
 * runs stored procedures and SQL text with dictionaries of named parameters. Each save method
 * first looks the task up, by checklist execution detail id when that is set and otherwise by ID.
 * It then sends the fields to udp_UpdateTask, reloads the stored row and returns that reloaded
 * copy. Detail and image rows are written through TaskDetails, and a save can chain later rows
 * under the first one it writes. Loaders map DataSet rows with Field<T>, turning priority and
 * severity codes into Priorities and Severities numbers. No state is shared between calls, since
 * every method that runs a query builds its own TMData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaskManager.DAL;
using System.Data;
using System.Configuration;
using System.Net;
using PI.TranslationLayer;

namespace TaskManager
{
    /// <summary>
    /// Serves both as the task record and as the object that task operations are called on. Its
    /// properties are filled from stored procedure columns and sent back as parameters. The methods
    /// work on the Task passed to them and return new Task objects; they never change the instance
    /// they are called on. The one exception to leaving arguments alone is SaveOrUpdateTaskManager,
    /// which overwrites the StatusType of the task it is given.
    /// </summary>
    public class Task
    {
        #region Member Declaration
        private const string PROC_TASKMANAGER = "udp_UpdateTask";

        private const string PROC_DELETE_TASKMANAGER = "udp_DeleteTask";
        private const string PROC_DELETE_TASKMANAGERDETAILS = "udp_DeleteTaskDetails";


        /// <summary>
        /// Reads one task by checklist execution detail id. GetTaskManager, GetTaskDataInfo and
        /// GetTaskManagerbyId use it whenever they are not looking the task up by its own ID, for
        /// which they call GetTaskbyId.
        /// </summary>
        private const string PROC_GET_TASKMANAGER = "udp_GetTask";


        /// <summary>
        /// Used only by GetAllTaskDetails, which orders the rows it returns by ID.
        /// </summary>
        private const string PROC_GET_TASKMANAGERDETAILS = "udp_GetTaskDetail";

        /// <summary>
        /// This is the only public procedure name here; GetAllTaskListPaging runs it with a by-ref
        /// count dictionary.
        /// </summary>
        public const string PROC_GETALL_TASKMANAGER_LIST_PAGING = "udp_GetAllTaskList_sel_Paging";
        private const string PROC_GETALL_TASKMANAGER_REPORT = "udp_GetAllTaskList_Report";

        /// <summary>
        /// The hard-coded parameter query in GetAllTaskforReportWithImages names this same
        /// procedure, so renaming it means changing both places.
        /// </summary>
        private const string PROC_GETALL_TASKMANAGER_REPORT_WITH_IMAGES = "udp_GetAllTaskList_Report2";
        /// <summary>
        /// A template filled with the client id and vertical id. For example, client 5 and vertical
        /// 2 give "udp_GetAllTaskList_5_2_sel_Paging". Every client and vertical pair therefore
        /// needs its own procedure.
        /// </summary>
        private const string PROC_GETALLENTERPRISE_TASKMANAGER_LIST_PAGING = "udp_GetAllTaskList_{0}_{1}_sel_Paging";
        /// <summary>
        /// The same kind of template, used by GetAllTaskListCP. Client 5 and vertical 2 give
        /// "udp_CP_GetAllTaskList_5_2_sel_Paging".
        /// </summary>
        private const string PROC_GETALLENTERPRISE_CP_TASKMANAGER_LIST_PAGING = "udp_CP_GetAllTaskList_{0}_{1}_sel_Paging";

        /// <summary>
        /// The default header procedure. GetTaskManagerHeader runs it only when the per-client name
        /// "udp_GetTaskHeader_{client}_{vertical}" does not pass
        /// TMData.CheckEnterpriceConfiguration.
        /// </summary>
        private const string PROC_GET_TASKMANAGER_HEADER = "udp_GetTaskHeader";


        private const string PROC_UPDATE_TASKMANAGER_EXECUTIONDETAILS = "udp_UpdateTaskExecutionDetails";

        /// <summary>
        /// Read by GetTaskListForTaskWorkFlowExecutionDetailsCreation, which keeps only the row
        /// with the lowest ID.
        /// </summary>
        private const string PROC_GET_TASKMANAGER_TASK_WORKFLOW_EXECUTION_DETAIL_CREATION = "udp_GetTaskManagerForTaskWorkFlowExecutionDetailCreation";

        /// <summary>
        /// Run by UpdateTaskWorkFlowDetails with the task id and its two workflow ids.
        /// </summary>
        private const string PROC_TASKMANAGER_WORKFLOWEXECUTIONDETAILS = "udp_UpdateTaskWorkFlowExecutionDetails";

        #endregion

        #region Member Method
        public long ID { get; set; }
        public string TaskTitle { get; set; }
        /// <summary>
        /// The status row id. SaveOrUpdateTaskManager uses it to look up StatusType before saving,
        /// and every saved detail row is stamped with it.
        /// </summary>
        public long? ID_TM_Status { get; set; }
        public string InspectionResult { get; set; }
        /// <summary>
        /// When this is non-null and non-zero it becomes the lookup key for loading and reloading
        /// the task, ahead of ID.
        /// </summary>
        public long? ID_PI_ChecklistExecutionDetails { get; set; }
        public DateTime? DueDate { get; set; }
        public long? ID_User_Internal_Owner { get; set; }
        public long? ID_User_External_Owner { get; set; }
        public long? CreateUserId { get; set; }
        public long? ModifiedUserId { get; set; }
        /// <summary>
        /// Filled on load from TaskDetails.GetTaskDetails(ID).
        /// </summary>
        public TaskDetails TaskDetails { get; set; }
        /// <summary>
        /// Filled on load with the task's top-level detail rows. The paging lists fill it with one
        /// extra query per task row.
        /// </summary>
        public List<TaskDetails> lstTaskDetails { get; set; }
        public string ScheduleCode { get; set; }
        /// <summary>
        /// Filled from the "AssignedTo" column, and one of the keys that the paging methods can
        /// sort on.
        /// </summary>
        public string AsignTo { get; set; }
        /// <summary>
        /// Display text of the status. The status-change log line is built from the old and new
        /// values of this field.
        /// </summary>
        public string TaskStatus { get; set; }
        public DateTime CreationDate { get; set; }
        public string Question { get; set; }
        public string Answer { get; set; }
        public string TaskDescription { get; set; }
        public string CreatedUser { get; set; }
        /// <summary>
        /// Mapped from the "NameofEstablishment" column.
        /// </summary>
        public string Loja { get; set; }
        public string Inspector { get; set; }
        public string Checklist { get; set; }
        public string InspectionCode { get; set; }
        /// <summary>
        /// Holds a Priorities number from 1 to 3. It is 0 when the stored code is not "H", "M" or
        /// "L".
        /// </summary>
        public int Priority { get; set; }
        /// <summary>
        /// Holds a Severities number from 1 to 3. It is 0 when the stored code is not "CR", "MA" or
        /// "MI".
        /// </summary>
        public int Severity { get; set; }
        public bool? isShowContactUsers { get; set; }
        /// <summary>
        /// A short status code. The save methods compare it with "N", "C" and "F" to choose the
        /// ImageChangeType of detail rows.
        /// </summary>
        public string StatusType { get; set; }
        public long? ID_TaskType { get; set; }
        public string TaskTypeDescription { get; set; }

        public decimal? ScaleValue { get; set; }

        public string ScaleColor { get; set; }

        public DateTime? InspectionDate { get; set; }

        /// <summary>
        /// Mapped from the column spelled "ImediateLevel".
        /// </summary>
        public string ImmediateLevel { get; set; }

        public DateTime? CloseDate { get; set; }

        public int? AgendamentorId_CH_tblAgendamentor { get; set; }

        public long? ID_PI_BPMTaskDetails { get; set; }
        public string TaskData { get; set; }

        /// <summary>
        /// Not nullable, so the loaders need the ParentTaskId column to be non-null.
        /// SaveOrUpdateTaskManager reads the task type from the row this id points to.
        /// </summary>
        public long ParentTaskId { get; set; }
        public string RootCause { get; set; }

        public string CorrectiveAction { get; set; }
        /// <summary>
        /// Only GetTaskListForTaskWorkFlowExecutionDetailsCreation sets this, together with
        /// IsNonConformity, TaskWorkFlowId and EscalationWorkFlowId.
        /// </summary>
        public string WBS { get; set; }
        public string ISOClause { get; set; }
        public bool IsNonConformity { get; set; }
        public long? ID_PI_TaskWorkFlow { get; set; }

        public long? ID_PI_TaskWorkflowExecutionDetails { get; set; }
        public int? ServiceTypeId { get; set; }
        public long? EntityId { get; set; }
        public long? TaskWorkFlowId { get; set; }
        public long? EscalationWorkFlowId { get; set; }
        public long? ID_PI_Establishment { get; set; }
        public long? ID_PI_Contact { get; set; }
        public long? QuestionID { get; set; }
        public long? ID_PI_ChecklistExecution { get; set; }
        public int? SubTaskCategory { get; set; }
        public int? HorizontalDeployment { get; set; }
        public DateTime? HDDate { get; set; }
        public string HorizontalDescription { get; set; }
        public int? NCClassification { get; set; }
        /// <summary>
        /// The numbers match what the loaders store in Priority. The codes "H", "M" and "L" map
        /// onto them through GetPriorityValue and GetPriorityCode.
        /// </summary>
        public enum Priorities
        {
            High = 1,
            Medium = 2,
            Low = 3,
        }
        /// <summary>
        /// The numbers match what the loaders store in Severity. The codes "CR", "MA" and "MI" map
        /// onto them through GetSeverityValue and GetSeverityCode.
        /// </summary>
        public enum Severities
        {
            Critical = 1,
            Major = 2,
            Minor = 3,
        }

        /// <summary>
        /// A new Task is also the empty result the loaders return when no table comes back, and
        /// callers can recognise it by ID 0.
        /// </summary>
        public Task()
        {
            this.ID = 0;
        }

        /// <summary>
        /// Saves one task and its images. The new status type is looked up first, then the task row
        /// is written through udp_UpdateTask. Each image with data is written as a detail row, and
        /// the stored task is reloaded and returned. The images all travel in one shared
        /// taskDetails object, which is changed on each pass, so its fields end up holding the last
        /// image's values.
        /// </summary>
        public Task SaveOrUpdateTaskManager(int technicianId, Task task, TaskDetails taskDetails, string imageData, long ID_BusinessVerticals)
        {
            try
            {
                Task oTask = new Task();

                // A new task, with both ids zero, skips this lookup.
                if (task.ID_PI_ChecklistExecutionDetails != null && task.ID_PI_ChecklistExecutionDetails != 0)
                {
                    oTask = GetTaskManager((long)task.ID_PI_ChecklistExecutionDetails, ID_BusinessVerticals);
                }
                else if (task.ID != 0)
                {
                    oTask = GetTaskManagerbyId(0, task.ID, ID_BusinessVerticals);
                }

                TMData oTMData = new TMData();
                // The task type sent below comes from the parent task's row through ParentTaskId,
                // so task.ID_TaskType is not used by this save.
                var taskTypeId = oTMData.ExecuteScalar("select ID_PI_TaskType from TM_TASK where ID =" + task.ParentTaskId);
                // This writes into the caller's task object. The ImageChangeType branch below, and
                // anything the caller does with the object afterwards, see the status type of
                // ID_TM_Status rather than whatever StatusType was passed in.
                task.StatusType = oTMData.ExecuteScalarString("select StatusType from TM_Status where ID =" + task.ID_TM_Status);

                // The keys must match the procedure's parameter names. This set sends
                // @ID_TM_Status, @ParentTaskId and @SubTaskCategory, but not the ISO,
                // establishment or workflow fields that SaveOrUpdateTask sends.
                Dictionary<string, object> inputOutputParamTask = new Dictionary<string, object>();
                inputOutputParamTask.Add("@ID", task.ID);
                inputOutputParamTask.Add("@TaskTitle", task.TaskTitle);
                inputOutputParamTask.Add("@ID_TM_Status", task.ID_TM_Status);
                inputOutputParamTask.Add("@StatusType", task.StatusType);
                inputOutputParamTask.Add("@InspectionResult", task.InspectionResult);
                inputOutputParamTask.Add("@ID_PI_ChecklistExecutionDetails", task.ID_PI_ChecklistExecutionDetails);
                inputOutputParamTask.Add("@DueDate", task.DueDate);
                inputOutputParamTask.Add("@ID_User_Internal_Owner", task.ID_User_Internal_Owner);
                inputOutputParamTask.Add("@ID_User_External_Owner", task.ID_User_External_Owner);
                inputOutputParamTask.Add("@CreateUserId", task.CreateUserId);
                inputOutputParamTask.Add("@ModifiedUserId", task.ModifiedUserId);
                inputOutputParamTask.Add("@Priority", task.Priority);
                inputOutputParamTask.Add("@Severity", task.Severity);
                inputOutputParamTask.Add("@isShowContactUsers", task.isShowContactUsers);
                inputOutputParamTask.Add("@ID_PI_TaskType", taskTypeId);
                inputOutputParamTask.Add("@AgendamentorId", task.AgendamentorId_CH_tblAgendamentor);
                inputOutputParamTask.Add("@BPMTaskId", task.ID_PI_BPMTaskDetails);
                inputOutputParamTask.Add("@ParentTaskId", task.ParentTaskId);
                inputOutputParamTask.Add("@RootCause", task.RootCause);
                inputOutputParamTask.Add("@CorrectiveAction", task.CorrectiveAction);
                inputOutputParamTask.Add("@SubTaskCategory", task.SubTaskCategory);
                // The id returned here becomes the ID_TM_Task of each image row. If it is not
                // positive, no images are saved.
                long taskId = oTMData.ExecuteScalar(PROC_TASKMANAGER, inputOutputParamTask);

                // parentId stays null until the first image is written. k counts the images
                // actually written, so images skipped for having no data do not count.
                long? parentId = null;
                int k = 0;
                // Images with an empty imageData are skipped.
                foreach (Images img in taskDetails.lstImages)
                {
                    if (!String.IsNullOrEmpty(img.imageData) && taskId > 0)
                    {
                        k += 1;
                        // oTaskDetails is used only to call the save; the data written comes from
                        // taskDetails plus the image's data, name and id.
                        TaskDetails oTaskDetails = new TaskDetails();
                        taskDetails.ID_TM_Task = taskId;
                        // The image change type here follows the status being saved, as looked up
                        // above: "N" gives "B", "C" gives "A", and anything else gives "N".
                        if (task.StatusType == "N")
                            taskDetails.ImageChangeType = "B";
                        else if (task.StatusType == "C")
                            taskDetails.ImageChangeType = "A";
                        else
                            taskDetails.ImageChangeType = "N";

                        taskDetails.ID_TM_Status = task.ID_TM_Status;
                        taskDetails.ParentId = parentId;
                        // Example: with three images, the first is written with a null ParentId
                        // and returns, say, 40. The second and third are then written with
                        // ParentId 40. This is the parent-and-children chain that the email
                        // builder later reads back.
                        var detailId = oTaskDetails.SaveOrUpdateTaskImagesDetails(taskDetails, img.imageData, img.ImageName, img.ImageId);

                        // Only the first written image becomes the parent, so every later image
                        // hangs directly under it and not under the image before it.
                        if (k == 1)
                            parentId = detailId;
                        
                    }
                }

                Task savedTask;
                // The reload uses the same key order as the lookup. A checklist-linked task is
                // read by its execution detail id; any other task is read by the id just returned,
                // so the caller gets the database's values, such as the status text.
                if (task.ID_PI_ChecklistExecutionDetails != null && task.ID_PI_ChecklistExecutionDetails != 0)
                {
                    savedTask = GetTaskManager((long)task.ID_PI_ChecklistExecutionDetails, ID_BusinessVerticals);
                }
                else
                {
                    savedTask = GetTaskManagerbyId(0, taskId, ID_BusinessVerticals);

                }
                return savedTask;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Saves a task and a list of detail rows, and writes one status-change log row when the
        /// status type changed. Unlike SaveOrUpdateTaskManager, this save does not change the
        /// StatusType of the task passed in.
        /// </summary>
        public Task SaveOrUpdateTaskManagerList(int technicianId, Task task, List<TaskDetails> taskDetails, long ID_BusinessVerticals)
        {
            try
            {
                // The parent chain starts empty, and it is only filled in for tasks that are not
                // linked to a checklist execution detail.
                long? parentId = null;
                Task oldTask = new Task();
                if (task.ID_PI_ChecklistExecutionDetails != null && task.ID_PI_ChecklistExecutionDetails != 0)
                {
                    // Because of the ?? fallback, oldTask is never null. A task with no stored row
                    // gets an empty Task whose null StatusType keeps the status log from being
                    // written.
                    oldTask = GetTaskManager((long)task.ID_PI_ChecklistExecutionDetails, ID_BusinessVerticals) ?? new Task();
                }
                else if (task.ID != 0)
                {
                    oldTask = GetTaskManagerbyId(0, task.ID, ID_BusinessVerticals) ?? new Task();
                }
                // Here StatusType and ID_PI_TaskType are sent just as the caller set them, and no
                // status id, parent task or sub-task category is sent.
                Dictionary<string, object> inputOutputParamTask = new Dictionary<string, object>();
                inputOutputParamTask.Add("@ID", task.ID);
                inputOutputParamTask.Add("@TaskTitle", task.TaskTitle);
                inputOutputParamTask.Add("@StatusType", task.StatusType);
                inputOutputParamTask.Add("@InspectionResult", task.InspectionResult);
                inputOutputParamTask.Add("@ID_PI_ChecklistExecutionDetails", task.ID_PI_ChecklistExecutionDetails);
                inputOutputParamTask.Add("@DueDate", task.DueDate);
                inputOutputParamTask.Add("@ID_User_Internal_Owner", task.ID_User_Internal_Owner);
                inputOutputParamTask.Add("@ID_User_External_Owner", task.ID_User_External_Owner);
                inputOutputParamTask.Add("@CreateUserId", task.CreateUserId);
                inputOutputParamTask.Add("@ModifiedUserId", task.ModifiedUserId);
                inputOutputParamTask.Add("@Priority", task.Priority);
                inputOutputParamTask.Add("@Severity", task.Severity);
                inputOutputParamTask.Add("@isShowContactUsers", task.isShowContactUsers);
                inputOutputParamTask.Add("@ID_PI_TaskType", task.ID_TaskType);
                inputOutputParamTask.Add("@AgendamentorId", task.AgendamentorId_CH_tblAgendamentor);
                inputOutputParamTask.Add("@BPMTaskId", task.ID_PI_BPMTaskDetails);
                inputOutputParamTask.Add("@RootCause", task.RootCause);
                inputOutputParamTask.Add("@CorrectiveAction", task.CorrectiveAction);

                TMData oTMData = new TMData();
                int k = 0;
                // Guards the loop so that at most one status-change row is written, however many
                // items the list holds.
                bool isStatusChangeLogged = false;

                // The task row is written before the reload below and before any detail rows,
                // because the detail rows need the returned id.
                long taskId = oTMData.ExecuteScalar(PROC_TASKMANAGER, inputOutputParamTask);

                // This reload runs before the details are saved. The returned task's TaskDetails
                // and lstTaskDetails therefore do not include the rows that the loop below writes.
                Task savedTask;
                if (task.ID_PI_ChecklistExecutionDetails != null && task.ID_PI_ChecklistExecutionDetails != 0)
                {
                    savedTask = GetTaskManager((long)task.ID_PI_ChecklistExecutionDetails, ID_BusinessVerticals);
                }
                else
                {
                    savedTask = GetTaskManagerbyId(0, taskId, ID_BusinessVerticals);
                }
                // Each item gets the task id, the new status id and the current parentId written
                // into it, so the caller's list objects change.
                foreach (TaskDetails taskDetail in taskDetails)
                {
                    // An item counts as content when it has an image or a description; empty items
                    // are not saved, but they still let the status log below be written.
                    if (!String.IsNullOrEmpty(taskDetail.imageData) || !String.IsNullOrEmpty(taskDetail.Description))
                    {
                        if (taskId > 0)
                        {
                            k += 1;
                            TaskDetails oTaskDetails = new TaskDetails();
                            taskDetail.ID_TM_Task = taskId;
                            taskDetail.ID_TM_Status = task.ID_TM_Status;
                            taskDetail.ParentId = parentId;
                            // The change type here follows the old stored StatusType, not the new
                            // one, and "F" maps to "A", where SaveOrUpdateTaskManager maps "C" to
                            // "A". For example, an old type of "N" gives "B" whatever the new
                            // status is.
                            if (oldTask.StatusType == "N")
                                taskDetail.ImageChangeType = "B";
                            else if (oldTask.StatusType == "F")
                                taskDetail.ImageChangeType = "A";
                            else
                                taskDetail.ImageChangeType = "N";
                            // The returned detail id only matters for the first saved item, which
                            // may become the parent of the rest.
                            var detailId = oTaskDetails.SaveOrUpdateTaskManagerDetails(taskDetail, taskDetail.imageData);
                            // For a task linked to a checklist execution detail, parentId stays
                            // null, so every item is saved as top-level. For other tasks the
                            // second and later items hang under the first.
                            if (k == 1 && (task.ID_PI_ChecklistExecutionDetails == 0 || task.ID_PI_ChecklistExecutionDetails == null))
                                parentId = detailId;
                        }
                    }

                    // A status-change log row is written only when the stored StatusType, trimmed,
                    // differs from the incoming one, and only when the save returned an id. It is
                    // written once, with the first item's author. An empty list writes none.
                    if (!isStatusChangeLogged && oldTask.StatusType != null && oldTask.StatusType.Trim() != task.StatusType.Trim() && taskId > 0)
                    {
                        // statusLog is a new row, so the caller's list item keeps its own text.
                        TaskDetails statusLog = new TaskDetails();
                        // The log row is credited to the author of whichever item is being
                        // processed when the change is first seen, which is the first item in the
                        // list.
                        statusLog.CreateUserId_Internal = taskDetail.CreateUserId_Internal;
                        statusLog.CreateUserId_External = taskDetail.CreateUserId_External;
                        statusLog.ID_TM_Task = taskId;
                        // The log row carries the old status id, while the content rows above
                        // carry the new one.
                        statusLog.ID_TM_Status = oldTask.ID_TM_Status;
                        string translationKey = Translation.GetString("msg_TaskStatusChangedLog", "{0} is Changed to {1}");
                        // The new status text comes from savedTask, which was reloaded after the
                        // save. That is why the reload sits before this loop and not after it. The
                        // format falls back to "{0} is Changed to {1}", for example "Open is
                        // Changed to Closed".
                        statusLog.Description = String.Format(translationKey, oldTask.TaskStatus, savedTask.TaskStatus);
                        // Uses the same old-status mapping as the content rows, so the log and
                        // content rows of one save share an ImageChangeType.
                        if (oldTask.StatusType == "N")
                            statusLog.ImageChangeType = "B";
                        else if (oldTask.StatusType == "F")
                            statusLog.ImageChangeType = "A";
                        else
                            statusLog.ImageChangeType = "N";

                        // Saved with an empty image string, so the row holds only the
                        // status-change text.
                        statusLog.SaveOrUpdateTaskManagerDetails(statusLog, "");
                        isStatusChangeLogged = true;
                    }
                }
                return savedTask;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Saves a task with the widest parameter set, which includes the ISO clause,
        /// establishment, contact, workflow and horizontal deployment fields, and writes no detail
        /// rows. A null task writes nothing and returns an empty Task with ID 0 instead of null.
        /// </summary>
        public Task SaveOrUpdateTask(int technicianId, Task task, long ID_BusinessVerticals)
        {
            try
            {
                Task oTask = new Task();
                if (task != null)
                {
                    // Looks the task up by checklist execution detail id first and by ID second.
                    // The result is only returned when the task is null, and then it is a new,
                    // empty Task.
                    if (task.ID_PI_ChecklistExecutionDetails != null && task.ID_PI_ChecklistExecutionDetails != 0)
                    {
                        oTask = GetTaskManager((long)task.ID_PI_ChecklistExecutionDetails, ID_BusinessVerticals);
                    }
                    else if (task.ID != 0)
                    {
                        oTask = GetTaskManagerbyId(0, task.ID, ID_BusinessVerticals);
                    }
                    Dictionary<string, object> inputOutputParamTask = new Dictionary<string, object>();
                    inputOutputParamTask.Add("@ID", task.ID);
                    inputOutputParamTask.Add("@TaskTitle", task.TaskTitle);
                    inputOutputParamTask.Add("@StatusType", task.StatusType);
                    inputOutputParamTask.Add("@InspectionResult", task.InspectionResult);
                    inputOutputParamTask.Add("@ID_PI_ChecklistExecutionDetails", task.ID_PI_ChecklistExecutionDetails);
                    inputOutputParamTask.Add("@DueDate", task.DueDate);
                    inputOutputParamTask.Add("@ID_User_Internal_Owner", task.ID_User_Internal_Owner);
                    inputOutputParamTask.Add("@ID_User_External_Owner", task.ID_User_External_Owner);
                    inputOutputParamTask.Add("@CreateUserId", task.CreateUserId);
                    inputOutputParamTask.Add("@ModifiedUserId", task.ModifiedUserId);
                    inputOutputParamTask.Add("@Priority", task.Priority);
                    inputOutputParamTask.Add("@Severity", task.Severity);
                    inputOutputParamTask.Add("@isShowContactUsers", task.isShowContactUsers);
                    inputOutputParamTask.Add("@ID_PI_TaskType", task.ID_TaskType);
                    inputOutputParamTask.Add("@AgendamentorId", task.AgendamentorId_CH_tblAgendamentor);
                    inputOutputParamTask.Add("@BPMTaskId", task.ID_PI_BPMTaskDetails);
                    inputOutputParamTask.Add("@RootCause", task.RootCause);
                    inputOutputParamTask.Add("@CorrectiveAction", task.CorrectiveAction);
                    inputOutputParamTask.Add("@ISOClause", task.ISOClause);
                    inputOutputParamTask.Add("@ID_PI_Establishment", task.ID_PI_Establishment);
                    inputOutputParamTask.Add("@ID_PI_Contact", task.ID_PI_Contact);
                    inputOutputParamTask.Add("@ParentTaskId", task.ParentTaskId);
                    // Entity and product ids are always sent as 0, whatever EntityId holds.
                    inputOutputParamTask.Add("@EntityID", 0);
                    inputOutputParamTask.Add("@ProductID", 0);
                    inputOutputParamTask.Add("@ID_PI_TaskWorkFlow", task.ID_PI_TaskWorkFlow);
                    inputOutputParamTask.Add("@ID_PI_TaskWorkflowExecutionDetails", task.ID_PI_TaskWorkflowExecutionDetails);
                    inputOutputParamTask.Add("@SubTaskCategory", task.SubTaskCategory);
                    inputOutputParamTask.Add("@HorizontalDeployment", task.HorizontalDeployment);
                    inputOutputParamTask.Add("@HDDate", task.HDDate);
                    inputOutputParamTask.Add("@HorizontalDescription", task.HorizontalDescription);
                    inputOutputParamTask.Add("@NCClassification", task.NCClassification);
                    inputOutputParamTask.Add("@Id_TM_Status", task.ID_TM_Status);

                    TMData oTMData = new TMData();
                    // The returned id is used for the reload when the task has no checklist
                    // execution detail id.
                    long taskId = oTMData.ExecuteScalar(PROC_TASKMANAGER, inputOutputParamTask);

                    Task savedTask;
                    if (task.ID_PI_ChecklistExecutionDetails != null && task.ID_PI_ChecklistExecutionDetails != 0)
                    {
                        savedTask = GetTaskManager((long)task.ID_PI_ChecklistExecutionDetails, ID_BusinessVerticals);
                    }
                    else
                    {
                        savedTask = GetTaskManagerbyId(0, taskId, ID_BusinessVerticals);

                    }
                    return savedTask;
                }
                return oTask;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Runs udp_UpdateTaskType with the two ids and ignores its scalar. It returns true
        /// whenever the call does not throw, and any failure comes back as a rethrown exception
        /// rather than false.
        /// </summary>
        public bool UpdateTaskType(long checklistExecutionDetatisId, long checklistConfigurationId)
        {
            try
            {
                TMData oTMData = new TMData();
                Dictionary<string, object> inputOutputParamTask = new Dictionary<string, object>();
                inputOutputParamTask.Add("@checklistExecutionDetatisId", checklistExecutionDetatisId);
                inputOutputParamTask.Add("@checklistConfigurationId", checklistConfigurationId);
                oTMData.ExecuteScalar("udp_UpdateTaskType", inputOutputParamTask);
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Deletes the task found by checklist execution detail id. The lookup passes 0 as the
        /// business vertical. Detail rows are deleted first, and only when
        /// TaskDetails.DeleteTaskDetail reports success do the execution-detail update and the task
        /// delete run. The method returns true whether or not a task was found or deleted.
        /// </summary>
        public bool DeleteTaskManager(int technicianId, long checklistExecutionDetatisId)
        {
            try
            {
                TaskDetails taskdetails = new TaskDetails();
                Task task = GetTaskManager(checklistExecutionDetatisId, 0);
                // GetTaskManager returns null when the table has no rows; in that case nothing is
                // deleted.
                if (task != null)
                {
                    bool IsDeletedTaskDetails = taskdetails.DeleteTaskDetail(technicianId, task.ID);
                    if (IsDeletedTaskDetails)
                    {
                        // One dictionary, holding only @ID, serves both procedures below. The
                        // execution-detail update runs before the task row is removed.
                        Dictionary<string, object> inputOutputParamDeleteTask = new Dictionary<string, object>();
                        inputOutputParamDeleteTask.Add("@ID", task.ID);

                        TMData oTMData = new TMData();
                        oTMData.ExecuteScalar(PROC_UPDATE_TASKMANAGER_EXECUTIONDETAILS, inputOutputParamDeleteTask);
                        oTMData.ExecuteScalar(PROC_DELETE_TASKMANAGER, inputOutputParamDeleteTask);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Deletes a task by its own id. Detail rows go first, with technician id 0, and the task
        /// row is deleted only when that reports success. Unlike DeleteTaskManager, this does not
        /// run the execution-details update procedure. It returns true in every case that does not
        /// throw.
        /// </summary>
        public bool DeleteTaskbyId(long ID)
        {
            try
            {
                TaskDetails taskdetails = new TaskDetails();
                bool IsDeletedTaskDetails = taskdetails.DeleteTaskDetail(0, ID);
                if (IsDeletedTaskDetails)
                {
                    Dictionary<string, object> deleteTask = new Dictionary<string, object>();
                    deleteTask.Add("@ID", ID);

                    TMData oTMData = new TMData();
                    oTMData.ExecuteScalar(PROC_DELETE_TASKMANAGER, deleteTask);
                }
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Writes the workflow id and workflow execution detail id for task.ID and returns the
        /// procedure's scalar. A null task returns 0 without touching the database.
        /// </summary>
        public long UpdateTaskWorkFlowDetails(Task task)
        {
            try
            {
                if (task != null)
                {
                    Dictionary<string, object> inputOutputParamTask = new Dictionary<string, object>();
                    inputOutputParamTask.Add("@ID", task.ID);
                    inputOutputParamTask.Add("@ID_PI_TaskWorkFlow", task.ID_PI_TaskWorkFlow);
                    inputOutputParamTask.Add("@ID_PI_TaskWorkflowExecutionDetails", task.ID_PI_TaskWorkflowExecutionDetails);

                    TMData oTMData = new TMData();
                    return oTMData.ExecuteScalar(PROC_TASKMANAGER_WORKFLOWEXECUTIONDETAILS, inputOutputParamTask);
                    
                }
                return 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }


        /// <summary>
        /// Builds a notification email for a task and returns four strings in a fixed order: the
        /// comma-joined recipients, the subject, the HTML body and the schedule id. The recipients
        /// are the user named by technicianId, the task owner and the task's creator. The body is a
        /// translated header table followed by one block per top-level detail row, with links to
        /// its attachments.
        /// </summary>
        public List<string> GetEmailNotificationDetails(int technicianId, Task task, int clientID = 0, int languageId = 0, int verticalId = 0)
        {
            try
            {
                List<string> emailids = new List<string>();
                String toMailAddress = string.Empty, createToMail = string.Empty, CreatedUserEmail = string.Empty, OwnerId = string.Empty;
                String OwnerEmail = String.Empty, OwnerName = String.Empty, ModifiedBy = string.Empty, CreatedUserName = String.Empty;
                string body = string.Empty;
                string subject = string.Empty;
                string inspectionCode = string.Empty;
                string scheduleid = string.Empty;
                // The SiteURL setting is the prefix of every attachment link, so it should end
                // with a slash.
                string url = System.Configuration.ConfigurationManager.AppSettings["SiteURL"];
                string createdby = string.Empty, modifiedDate = string.Empty;

                string DataHtml = string.Empty;
                Dictionary<string, object> inputparam = new Dictionary<string, object>();
                inputparam.Add("@technicianID", technicianId);
                TMData oTMData = new TMData();
                // When several rows match, the last one wins. When none match, the address and
                // name stay empty.
                foreach (DataRow dr in oTMData.ExecuteQueryCommand("select EmailId,EmployeeName from CH_tblEmployeebasics where EmployeeId = @technicianID", inputparam).Tables[0].Rows)
                {
                    toMailAddress = dr["EmailId"].ToString();
                    ModifiedBy = dr["EmployeeName"].ToString();
                }
                // If no employee name was found, the technician id is tried as an external user
                // id. In that case the name shown as the modifier is the UserId column.
                if (ModifiedBy == string.Empty)
                {
                    foreach (DataRow dr in oTMData.ExecuteQueryCommand("select UserId,Email from PI_ExternalUsers where Id = @technicianID", inputparam).Tables[0].Rows)
                    {
                        toMailAddress = dr["Email"].ToString();
                        ModifiedBy = dr["UserId"].ToString();
                    }
                }

                // A null CreateUserId compares as false here, so no creator lookup happens and the
                // creator is not added.
                if (task.CreateUserId > 0)
                {
                    inputparam = new Dictionary<string, object>();
                    inputparam.Add("@CreatedUserId", task.CreateUserId);
                    foreach (DataRow dr in oTMData.ExecuteQueryCommand("select EmailId,EmployeeName from CH_tblEmployeebasics where EmployeeId = @CreatedUserId", inputparam).Tables[0].Rows)
                    {
                        CreatedUserEmail = dr["EmailId"].ToString();
                        CreatedUserName = dr["EmployeeName"].ToString();
                    }
                }

                // The owner is looked up in PI_Contacts only when isShowContactUsers is true.
                // False and null both go to the employee table, always using
                // ID_User_Internal_Owner.
                if (task.isShowContactUsers == true)
                {
                    inputparam = new Dictionary<string, object>();
                    inputparam.Add("@ID_User_Internal_Owner", task.ID_User_Internal_Owner);
                    foreach (DataRow dr in oTMData.ExecuteQueryCommand("select EMail,ContactName from PI_Contacts where ID = @ID_User_Internal_Owner", inputparam).Tables[0].Rows)
                    {
                        OwnerEmail = dr["EMail"].ToString();
                        OwnerName = dr["ContactName"].ToString();
                    }
                }
                else
                {
                    inputparam = new Dictionary<string, object>();
                    inputparam.Add("@ID_User_Internal_Owner", task.ID_User_Internal_Owner);
                    foreach (DataRow dr in oTMData.ExecuteQueryCommand("select EmailId,EmployeeName from CH_tblEmployeebasics where EmployeeId = @ID_User_Internal_Owner", inputparam).Tables[0].Rows)
                    {
                        OwnerEmail = dr["EmailId"].ToString();
                        OwnerName = dr["EmployeeName"].ToString();
                    }
                }

                if (toMailAddress.Trim() != OwnerEmail.Trim())
                    createToMail = toMailAddress + "," + OwnerEmail;
                else
                    createToMail = toMailAddress;

                // Contains is a plain substring test on the joined recipient string, so the
                // creator is left out whenever its address already appears anywhere in it.
                if (!String.IsNullOrEmpty(CreatedUserEmail))
                {
                    if (!createToMail.Contains(CreatedUserEmail))
                    {
                        if (String.IsNullOrEmpty(createToMail))
                            createToMail = CreatedUserEmail;
                        else
                            createToMail = createToMail + "," + CreatedUserEmail;
                    }
                }


                inputparam = new Dictionary<string, object>();
                inputparam.Add("@executionDetailsId", task.ID_PI_ChecklistExecutionDetails);
                // The inspection code and schedule id come from the schedule linked to the task's
                // checklist execution detail. If no row matches, both stay empty and the fourth
                // returned string is empty.
                foreach (DataRow dr in oTMData.ExecuteQueryCommand("select AG.Code,AgendamentorId from CH_tblAgendamentor AG join PI_ChecklistExecution CE on AG.AgendamentorId = CE.AgendamentorId_CH_tblAgendamentor join PI_ChecklistExecutionDetails CED on CE.ID = CED.ID_PI_ChecklistExecution where CED.ID = @executionDetailsId", inputparam).Tables[0].Rows)
                {
                    inspectionCode = dr["Code"].ToString();
                    scheduleid = dr["AgendamentorId"].ToString();
                }
                // Despite its name, modifiedDate holds the due date in day/month/year form, and it
                // fills the $DueDate$ token. A null due date leaves that cell empty.
                if (task.DueDate != null)
                    modifiedDate = task.DueDate.Value.ToString("dd/MM/yyyy");

                // For example, task ID 123 gives "Task Reference No : 123".
                subject = String.Format("Task Reference No : {0}", Convert.ToString(task.ID));
                // The $...$ tokens are filled by the Replace calls that follow. Labels are
                // translated per client, vertical and language, and each falls back to its English
                // default.
                body = @"<html><style>body{font-family:Lucida Grande;}.container{width:700px;}.divCmt{padding:10px;border: 1px solid #6d6d6d;vertical-align:left;min-height:75px;width:800px;margin-top:15px;Height:auto;}" +
                                        @"table{border-collapse: collapse;}table p{font-size:13px;}.text{height:30px;}.text p{float:left;font-size:14px;}" +
                                        @"td, th {border: 1px solid #bfbfbf;text-align: left;padding: 4px;}p{font-size:16px;}p span{font-family:Lucida Grande;font-weight:bold;Font-size:14px;}" +
                                        @".data{margin-top:10px;}</style><body><div class='container'><p style='text-align:left;' >" + Translation.GetString(clientID, verticalId, languageId, "lbl_Hello", "Hello") + " $UserName$," + "</p><div class='text'><p style='text-align:left;'><span> " + Translation.GetString(clientID, verticalId, languageId, "lbl_TaskID", "Task ID") + " </span>$TaskID$ </p><p style='text-align:left; margin-left:30px;'><span> " + Translation.GetString(clientID, verticalId, languageId, "lbl_InspectionCode", "Inspection Code") + "</span> $InspectionCode$ </p></div><div class='data' style='Height:240px;'>" +
                                        @"<table width='700' style='background-color: #ffffff;' border='1' cellspacing='0' cellpadding='0'><tbody>" +
                                        @"<tr><td style='height:30px;width:200px border:1px #F69'><p style='margin-left:20px'>" + Translation.GetString(clientID, verticalId, languageId, "lbl_ModifiedBy", "Modified By") + " </p></td><td style='height:30px;width:350px'><p style='margin-left:20px'>$ModifiedUserName$ </p></td></tr>" +
                                        @"<tr><td style='height:30px;width:200px'><p style='margin-left:20px'>" + Translation.GetString(clientID, verticalId, languageId, "lbl_ModifiedDate", "Modified Date") + " </p></td><td style='height:30px;width:350px'><p style='margin-left:20px'>$ModifiedDate$ </p></td></tr>" +
                                        @"<tr><td style='height:30px;width:200px'><p style='margin-left:20px'>" + Translation.GetString(clientID, verticalId, languageId, "lbl_TaskDescription", "Task Description") + "</p></td><td style='height:30px;width:350px'><p style='margin-left:20px'>$Description$ </p></td></tr>" +
                                        @"<tr><td style='height:30px;width:200px'><p style='margin-left:20px'>" + Translation.GetString(clientID, verticalId, languageId, "lbl_TaskStatus", "Task Status") + "</p></td><td style='height:30px;width:350px'><p style='margin-left:20px'>$Status$ </p></td></tr>" +
                                        @"<tr><td style='height:30px;width:200px'><p style='margin-left:20px'>" + Translation.GetString(clientID, verticalId, languageId, "lbl_DueDate", "Due Date") + "</p></td><td style='height:30px;width:350px'><p style='margin-left:20px'>$DueDate$ </p></td></tr>" +
                                        @"<tr><td style='height:30px;width:200px'><p style='margin-left:20px'>" + Translation.GetString(clientID, verticalId, languageId, "lbl_Priority", "Priority") + "</p></td><td style='height:30px;width:350px'><p style='margin-left:20px'>$Priority$ </p></td></tr>" +
                                        @"<tr><td style='height:30px;width:200px'><p style='margin-left:20px'>" + Translation.GetString(clientID, verticalId, languageId, "lbl_Severity", "Severity") + "</p></td><td style='height:30px;width:350px'><p style='margin-left:20px'>$Severity$ </p></td></tr>" +
                                        @"<tr><td style='height:30px;width:200px'><p style='margin-left:20px'>" + Translation.GetString(clientID, verticalId, languageId, "lbl_TaskType", "TaskType") + "</p></td><td style='height:30px;width:350px'><p style='margin-left:20px'>$TaskType$ </p></td></tr>" +
                                        @"</tbody></table></div></div><br/><br/>";

                // Text coming from users or data is HTML-encoded before it goes into the body.
                // $ModifiedDate$ gets the server's current time, not a value stored on the task.
                body = body.Replace("$ModifiedUserName$", WebUtility.HtmlEncode(ModifiedBy));
                body = body.Replace("$ModifiedDate$", DateTime.Now.ToString());
                body = body.Replace("$TaskID$", Convert.ToString(task.ID));
                body = body.Replace("$Description$", WebUtility.HtmlEncode(task.TaskTitle));
                body = body.Replace("$Status$", WebUtility.HtmlEncode(task.TaskStatus));
                body = body.Replace("$DueDate$", modifiedDate);
                // A priority or severity of 0, or any value outside 1 to 3, leaves its cell empty.
                body = body.Replace("$Priority$", GetPriorityText(clientID, verticalId, languageId, task.Priority));
                body = body.Replace("$Severity$", GetSeverityText(clientID, verticalId, languageId, task.Severity));
                body = body.Replace("$TaskType$", WebUtility.HtmlEncode(task.TaskTypeDescription));
                // The greeting names the owner, even though the list is also sent to the modifier
                // and the creator.
                body = body.Replace("$UserName$", WebUtility.HtmlEncode(OwnerName));
                body = body.Replace("$InspectionCode$", WebUtility.HtmlEncode(inspectionCode));



                TaskDetails oTaskDetails = new TaskDetails();
                // The 0 argument asks for top-level rows, and the Where below keeps only rows with
                // no ParentId. An empty or null result adds nothing after the header table.
                List<TaskDetails> lstTaskDetails = oTaskDetails.GetAllTaskDetails(task.ID, 0);
                List<TaskDetails> sublst = new List<TaskDetails>();
                if (lstTaskDetails != null && lstTaskDetails.Count() > 0)
                {
                    foreach (var item in lstTaskDetails.Where(a => !a.ParentId.HasValue).ToList())
                    {
                        // Reset for each row, so a failed author lookup shows an empty name rather
                        // than the previous row's author.
                        createdby = string.Empty;
                        // An external author is checked first, and its display name is the
                        // establishment's name, or the entity's name when that is null. Only when
                        // there is no external id is the internal employee name used.
                        if (item.CreateUserId_External > 0)
                        {
                            inputparam = new Dictionary<string, object>();
                            inputparam.Add("@CreatedUserId", item.CreateUserId_External);
                            foreach (DataRow dr in oTMData.ExecuteQueryCommand("select ISnULL(ES.NAMEOFESTABLISHMENT,EN.NAME) AS CREATEDUSER from [dbo].[PI_ExternalUsers_Entity_Object] EX LEFT JOIN PI_ENTITY EN ON EX.ID_PI_ENTITY=EN.ID LEFT JOIN PI_ESTABLISHMENT ES ON EX.ID_PI_ESTABLISHMENT = ES.ID  WHERE EX.ID_PI_EXTERNALUSERS = @CreatedUserId", inputparam).Tables[0].Rows)
                            {
                                createdby = dr["CREATEDUSER"].ToString();
                            }
                        }
                        else if (item.CreateUserId_Internal > 0)
                        {
                            inputparam = new Dictionary<string, object>();
                            inputparam.Add("@CreatedUserId", item.CreateUserId_Internal);
                            foreach (DataRow dr in oTMData.ExecuteQueryCommand("select EmailId,EmployeeName from CH_tblEmployeebasics where EmployeeId = @CreatedUserId", inputparam).Tables[0].Rows)
                            {
                                createdby = dr["EmployeeName"].ToString();
                            }
                        }


                        // A row without an image becomes a block with just the author line and the
                        // detail's description.
                        if (string.IsNullOrEmpty(item.ImageId))
                        {
                            DataHtml += @"<div class='divCmt'><label style='font-size:11px;'>$Changeby$</label><br/><br/><label style='font-size:15px;'>$ChangedStatus$</label></div></body></html>";

                        }
                        else
                        {
                            // The link is SiteURL followed by "Images/TaskManager/" and the
                            // ImageId. For example, ImageId "abc.jpg" gives SiteURL +
                            // "Images/TaskManager/abc.jpg". The link is HTML-encoded because it
                            // sits inside an href attribute.
                            string imagepath = WebUtility.HtmlEncode(url + "Images/TaskManager/" + item.ImageId);
                            DataHtml += "<div class='divCmt'><label style='font-size:11px;'>$Changeby$</label><br/><br/><label style='font-size:15px;'>$ChangedStatus$</label>";
                            DataHtml += "<div><p style='margin-left:5px;margin-bottom:20px;font-size:15px;'>attachment : " + WebUtility.HtmlEncode(item.ImageName) + "&nbsp;&nbsp;&nbsp;&nbsp;<a style='font-size:12px;' target='_blank' href=\"" + imagepath + "\">View</a>&nbsp;&nbsp;<a style='font-size:12px;' download='' href=\"" + imagepath + "\" >Download</a></p></div>";

                            // Children are this detail's replies, read by its id, since
                            // lstTaskDetails holds top-level details only. This is the chain
                            // created when the images were saved.
                            sublst = oTaskDetails.GetAllTaskDetails(task.ID, item.ID);
                            if (sublst.Count() > 0)
                            {
                                foreach (var sub in sublst)
                                {
                                    imagepath = WebUtility.HtmlEncode(url + "Images/TaskManager/" + sub.ImageId);
                                    DataHtml += "<div><p style='margin-left:5px;margin-bottom:20px;font-size:15px;'>attachment : " + WebUtility.HtmlEncode(sub.ImageName) + "&nbsp;&nbsp;&nbsp;&nbsp;<a style='font-size:12px;' target='_blank' href=\"" + imagepath + "\">View</a>&nbsp;&nbsp;<a style='font-size:12px;' download='' href=\"" + imagepath + "\" >Download</a></p></div>";
                                }
                            }
                        }
                        // These closing tags are appended after every row, whichever branch built
                        // its block.
                        DataHtml += "</div></div></body></html>";

                        // The tokens are replaced inside the loop, right after each block is
                        // added. Earlier blocks no longer hold tokens, so each author line and
                        // description lands only in its own block; moving this out of the loop
                        // would give every block the last row's values.
                        DataHtml = DataHtml.Replace("$Changeby$", Translation.GetString(clientID, verticalId, languageId, "lbl_CreatedBy", "Created By") + " " + WebUtility.HtmlEncode(createdby) + " " + Translation.GetString(clientID, verticalId, languageId, "lbl_CreatedOn", "on") + " " + item.CreationDate);
                        DataHtml = DataHtml.Replace("$ChangedStatus$", WebUtility.HtmlEncode(item.Description));
                    }
                }
                // The detail blocks follow the header table.
                body += DataHtml;



                // Callers read the result by position, so this order of recipients, subject, body
                // and schedule id must stay the same.
                emailids.Add(createToMail);
                emailids.Add(subject);
                emailids.Add(body);
                emailids.Add(scheduleid);
                return emailids;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reads a task's detail rows through udp_GetTaskDetail and returns them ordered by
        /// ascending ID, with six fields mapped. An empty table gives an empty list. Because
        /// Field&lt;long&gt; and Field&lt;DateTime&gt; are used, the ID, ID_TM_Task and
        /// CreationDate columns must not be null.
        /// </summary>
        public List<TaskDetails> GetAllTaskDetails(long ID_TM_Task)
        {
            try
            {
                Dictionary<string, object> inputOutputParam = new Dictionary<string, object>();
                inputOutputParam.Add("@ID_TM_Task", ID_TM_Task);

                TMData oTMData = new TMData();
                DataSet ds = oTMData.ExecuteCommand(PROC_GET_TASKMANAGERDETAILS, inputOutputParam);

                return (from item in ds.Tables[0].AsEnumerable().OrderBy(item => item.Field<long>("ID"))
                        select new TaskDetails

                        {
                            ID = item.Field<long>("ID"),
                            ID_TM_Task = item.Field<long>("ID_TM_Task"),
                            Description = item.Field<string>("Description"),
                            ImageName = item.Field<string>("ImageName"),
                            ImageId = item.Field<string>("ImageID"),
                            CreationDate = item.Field<DateTime>("CreationDate"),
                        }).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Collects the tasks of one schedule. It first reads the checklist execution detail ids
        /// under that schedule, then loads each task with GetTaskManager, which runs its own task
        /// and detail queries per id. Ids that give a null task or an empty one with ID 0 are
        /// skipped.
        /// </summary>
        public List<Task> GetTaskManagerList(long ScheduleId, long ID_BusinessVerticals)
        {
            List<Task> lstTasks = new List<Task>();

            Dictionary<string, object> inputparam = new Dictionary<string, object>();
            inputparam.Add("@Agendamentor", ScheduleId);
            TMData oTMData = new TMData();
            foreach (DataRow dr in oTMData.ExecuteQueryCommand(
                                        @"select CED.ID from PI_ChecklistExecution  CE join PI_ChecklistExecutionDetails CED on CE.ID = CED.ID_PI_ChecklistExecution where CE.Agendamentorid_ch_tblAgendamentor = @Agendamentor", inputparam).Tables[0].Rows)
            {
                // The id is parsed from its text form, so a null ID column would throw here.
                long id = long.Parse(dr["ID"].ToString());
                Task task = GetTaskManager(id,ID_BusinessVerticals);
                if (task != null && task.ID > 0)
                    lstTasks.Add(task);
            }

            return lstTasks;
        }

        /// <summary>
        /// Loads a full task by checklist execution detail id. When no table comes back it returns
        /// an empty Task with ID 0, and when the table has no rows it returns null, so callers must
        /// handle both. A row found is mapped with priority and severity codes turned into numbers,
        /// and then its detail rows are loaded.
        /// </summary>
        public Task GetTaskManager(long executionDetailsId, long ID_BusinessVerticals)
        {
            try
            {
                {
                    Dictionary<string, object> getTask = new Dictionary<string, object>();
                    getTask.Add("@userId", 0);
                    getTask.Add("@taskActivityId", 0);
                    getTask.Add("@ID_PI_ChecklistExecutionDetails", executionDetailsId);
                    getTask.Add("@businessverticalId", ID_BusinessVerticals);

                    TMData oTMData = new TMData();
                    DataSet ds = oTMData.ExecuteCommand(PROC_GET_TASKMANAGER, getTask);

                    Task task = new Task();
                    if (ds.Tables.Count > 0)
                    {

                        // Only the first row is used, since FirstOrDefault ignores any other rows
                        // the procedure returns.
                        task = (from item in ds.Tables[0].AsEnumerable()
                                select new Task
                                {
                                    ID = item.Field<long>("ID"),
                                    TaskTitle = item.Field<string>("TaskTitle"),
                                    ID_TM_Status = item.Field<long?>("ID_TM_Status"),
                                    InspectionResult = item.Field<string>("InspectionResult"),
                                    ID_PI_ChecklistExecutionDetails = item.Field<long?>("ID_PI_ChecklistExecutionDetails"),
                                    DueDate = item.Field<DateTime?>("DueDate"),
                                    ID_User_Internal_Owner = item.Field<long?>("ID_User_Internal_Owner"),
                                    ID_User_External_Owner = item.Field<long?>("ID_User_External_Owner"),
                                    CreationDate = item.Field<DateTime>("CreationDate"),
                                    Question = item.Field<string>("Question"),
                                    Answer = item.Field<string>("Answer"),
                                    CreatedUser = item.Field<string>("CreatedUser"),
                                    TaskStatus = item.Field<string>("TaskStatus"),
                                    Inspector = item.Field<string>("Inspector"),
                                    Checklist = item.Field<string>("Checklist"),
                                    Loja = item.Field<string>("NameofEstablishment"),
                                    InspectionCode = item.Field<string>("InspectionCode"),
                                    AsignTo = item.Field<string>("AssignedTo"),
                                    Priority = GetPriorityValue(item.Field<string>("Priority")),
                                    Severity = GetSeverityValue(item.Field<string>("Severity")),
                                    isShowContactUsers = item.Field<bool?>("isShowContactUsers"),
                                    StatusType = item.Field<string>("StatusType"),
                                    ID_TaskType = item.Field<long?>("ID_PI_TaskType"),
                                    TaskTypeDescription = item.Field<string>("TaskTypeDescription"),
                                    ScaleValue = item.Field<decimal?>("ScaleValue"),
                                    ScaleColor = item.Field<string>("ScaleColor"),
                                    InspectionDate = item.Field<DateTime?>("InspectionDate"),
                                    ImmediateLevel = item.Field<string>("ImediateLevel"),
                                    AgendamentorId_CH_tblAgendamentor = item.Field<int?>("AgendamentorId_CH_tblAgendamentor"),
                                    ID_PI_BPMTaskDetails = item.Field<long?>("ID_PI_BPMTaskDetails"),
                                    QuestionID = item.Field<long?>("QuestionID"),
                                    ID_PI_ChecklistExecution = item.Field<long?>("ID_PI_ChecklistExecution"),
                                    ISOClause = item.Field<string>("ISOClause"),
                                    CorrectiveAction = item.Field<string>("CorrectiveAction"),
                                    RootCause = item.Field<string>("RootCause"),
                                    ID_PI_Establishment = item.Field<long?>("ID_PI_Establishment"),
                                    ParentTaskId = item.Field<long>("ParentTaskId"),
                                    ID_PI_Contact = item.Field<long?>("ID_PI_Contact"),
                                    EntityId = item.Field<long?>("ID_PI_Entity"),
                                    ServiceTypeId = item.Field<int?>("PIServiceTypeId_PI_tblMasterServicetype"),
                                    ID_PI_TaskWorkFlow = item.Field<long?>("ID_PI_TaskWorkFlow"),
                                    ID_PI_TaskWorkflowExecutionDetails = item.Field<long?>("ID_PI_TaskWorkflowExecutionDetails"),
                                    SubTaskCategory = item.Field<int?>("SubTaskCategory"),
                                    HorizontalDeployment = item.Field<int?>("HorizontalDeployment"),
                                    HDDate = item.Field<DateTime?>("HDDate"),
                                    HorizontalDescription = item.Field<string>("HorizontalDescription"),
                                    NCClassification = item.Field<int?>("NCClassification"),
                                }).FirstOrDefault();

                        // Two more queries per task: GetTaskDetails fills the single TaskDetails,
                        // and GetAllTaskDetails with 0 fills the list of top-level rows.
                        if (task != null)
                        {
                            TaskDetails taskdetail = new TaskDetails();
                            task.TaskDetails = taskdetail.GetTaskDetails(task.ID);
                        }
                        if (task != null)
                        {
                            TaskDetails taskdetail = new TaskDetails();
                            task.lstTaskDetails = taskdetail.GetAllTaskDetails(task.ID, 0);
                        }
                    }
                    return task;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// A lighter load of nine fields, with no detail rows. A positive taskId reads through
        /// GetTaskbyId and anything else through udp_GetTask by execution detail id. It returns
        /// null both when no table comes back and when the table has no rows.
        /// </summary>
        public Task GetTaskDataInfo(long userId, long taskId, long executionDetailsId, long ID_BusinessVerticals, long activityId)
        {
            try
            {
                DataSet ds;
                TMData oTMData = new TMData();
                Dictionary<string, object> getTask = new Dictionary<string, object>();
                if (taskId > 0)
                {
                    getTask.Add("@ID", taskId);
                    getTask.Add("@userId", 0);
                    getTask.Add("@taskActivityId", 0);
                    getTask.Add("@businessverticalId", ID_BusinessVerticals);

                    ds = oTMData.ExecuteCommand("GetTaskbyId", getTask);
                }
                else
                {
                    getTask.Add("@userId", 0);
                    getTask.Add("@taskActivityId", 0);
                    getTask.Add("@ID_PI_ChecklistExecutionDetails", executionDetailsId);
                    getTask.Add("@businessverticalId", ID_BusinessVerticals);
                    // This branch only runs when taskId is 0 or less, so that is the value @TaskId
                    // gets.
                    getTask.Add("@TaskId", taskId);
                    ds = oTMData.ExecuteCommand(PROC_GET_TASKMANAGER, getTask);
                }
                if (ds.Tables.Count > 0)
                {

                    return (from item in ds.Tables[0].AsEnumerable()
                            select new Task
                            {
                                ID = item.Field<long>("ID"),
                                ID_TM_Status = item.Field<long?>("ID_TM_Status"),
                                TaskStatus = item.Field<string>("TaskStatus"),
                                ID_PI_TaskWorkFlow = item.Field<long?>("ID_PI_TaskWorkFlow"),
                                ID_PI_TaskWorkflowExecutionDetails = item.Field<long?>("ID_PI_TaskWorkflowExecutionDetails"),
                                StatusType = item.Field<string>("StatusType"),
                                ParentTaskId = item.Field<long>("ParentTaskId"),
                                DueDate = item.Field<DateTime?>("DueDate"),
                                CreationDate = item.Field<DateTime>("CreationDate"),
                            }).FirstOrDefault();
                }
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Loads a full task either by checklist execution detail id, when it is positive, or else
        /// by its own Id. It returns the same results as GetTaskManager for no table (an empty
        /// Task) and no rows (null). Its detail list comes from GetAllTaskDetailsIPAD rather than
        /// GetAllTaskDetails.
        /// </summary>
        public Task GetTaskManagerbyId(long executionDetailsID, long Id, long ID_BusinessVerticals, bool isIPAD = false)
        {
            try
            {
                DataSet ds;
                TMData oTMData = new TMData();
                Dictionary<string, object> getTask = new Dictionary<string, object>();
                if (executionDetailsID > 0)
                {
                    getTask.Add("@userId", 0);
                    getTask.Add("@taskActivityId", 0);
                    getTask.Add("@ID_PI_ChecklistExecutionDetails", executionDetailsID);
                    getTask.Add("@businessverticalId", ID_BusinessVerticals);

                    ds = oTMData.ExecuteCommand(PROC_GET_TASKMANAGER, getTask);
                }
                else
                {
                    getTask.Add("@ID", Id);
                    getTask.Add("@userId", 0);
                    getTask.Add("@taskActivityId", 0);
                    getTask.Add("@businessverticalId", ID_BusinessVerticals);

                    // SaveOrUpdateTaskManager and the other saves reach this branch by passing 0
                    // as the execution detail id.
                    ds = oTMData.ExecuteCommand("GetTaskbyId", getTask);
                }

                Task task = new Task();
                if (ds.Tables.Count > 0)
                {

                    task = (from item in ds.Tables[0].AsEnumerable()
                            select new Task
                            {
                                ID = item.Field<long>("ID"),
                                TaskTitle = item.Field<string>("TaskTitle"),
                                ID_TM_Status = item.Field<long?>("ID_TM_Status"),
                                InspectionResult = item.Field<string>("InspectionResult"),
                                ID_PI_ChecklistExecutionDetails = item.Field<long?>("ID_PI_ChecklistExecutionDetails"),
                                DueDate = item.Field<DateTime?>("DueDate"),
                                ID_User_Internal_Owner = item.Field<long?>("ID_User_Internal_Owner"),
                                ID_User_External_Owner = item.Field<long?>("ID_User_External_Owner"),
                                CreationDate = item.Field<DateTime>("CreationDate"),
                                Question = item.Field<string>("Question"),
                                Answer = item.Field<string>("Answer"),
                                CreatedUser = item.Field<string>("CreatedUser"),
                                TaskStatus = item.Field<string>("TaskStatus"),
                                Inspector = item.Field<string>("Inspector"),
                                Checklist = item.Field<string>("Checklist"),
                                Loja = item.Field<string>("NameofEstablishment"),
                                InspectionCode = item.Field<string>("InspectionCode"),
                                AsignTo = item.Field<string>("AssignedTo"),
                                // udp_GetTask gives the priority and severity as codes,
                                // GetTaskbyId as numbers.
                                Priority = executionDetailsID > 0 ? GetPriorityValue(item.Field<string>("Priority")) : Convert.ToInt32(item.Field<string>("Priority")),
                                Severity = executionDetailsID > 0 ? GetSeverityValue(item.Field<string>("Severity")) : Convert.ToInt32(item.Field<string>("Severity")),
                                isShowContactUsers = item.Field<bool?>("isShowContactUsers"),
                                StatusType = item.Field<string>("StatusType"),
                                ID_TaskType = item.Field<long?>("ID_PI_TaskType"),
                                TaskTypeDescription = item.Field<string>("TaskTypeDescription"),
                                ScaleValue = item.Field<decimal?>("ScaleValue"),
                                ScaleColor = item.Field<string>("ScaleColor"),
                                InspectionDate = item.Field<DateTime?>("InspectionDate"),
                                ImmediateLevel = item.Field<string>("ImediateLevel"),
                                AgendamentorId_CH_tblAgendamentor = item.Field<int?>("AgendamentorId_CH_tblAgendamentor"),
                                ID_PI_BPMTaskDetails = item.Field<long?>("ID_PI_BPMTaskDetails"),
                                QuestionID = item.Field<long?>("QuestionID"),
                                ID_PI_ChecklistExecution = item.Field<long?>("ID_PI_ChecklistExecution"),
                                ISOClause = item.Field<string>("ISOClause"),
                                CorrectiveAction = item.Field<string>("CorrectiveAction"),
                                RootCause = item.Field<string>("RootCause"),
                                ID_PI_Establishment = item.Field<long?>("ID_PI_Establishment"),
                                ParentTaskId = item.Field<long>("ParentTaskId"),
                                ID_PI_Contact = item.Field<long?>("ID_PI_Contact"),
                                EntityId = item.Field<long?>("ID_PI_Entity"),
                                ServiceTypeId = item.Field<int?>("PIServiceTypeId_PI_tblMasterServicetype"),
                                ID_PI_TaskWorkFlow = item.Field<long?>("ID_PI_TaskWorkFlow"),
                                ID_PI_TaskWorkflowExecutionDetails = item.Field<long?>("ID_PI_TaskWorkflowExecutionDetails"),
                                SubTaskCategory = item.Field<int?>("SubTaskCategory"),
                                HorizontalDeployment = item.Field<int?>("HorizontalDeployment"),
                                HDDate = item.Field<DateTime?>("HDDate"),
                                HorizontalDescription = item.Field<string>("HorizontalDescription"),
                                NCClassification = item.Field<int?>("NCClassification"),
                            }).FirstOrDefault();

                    // Two further queries fill the single TaskDetails and the list of top-level
                    // rows, as GetTaskManager does, but here the list comes from the IPAD variant.
                    if (task != null)
                    {
                        TaskDetails taskdetail = new TaskDetails();
                        task.TaskDetails = taskdetail.GetTaskDetails(task.ID);
                    }
                    if (task != null)
                    {
                        TaskDetails taskdetail = new TaskDetails();
                        task.lstTaskDetails = taskdetail.GetAllTaskDetailsIPAD(task.ID, 0);
                    }
                }
                return task;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the header of the task for one checklist execution detail as label and value
        /// pairs: one pair per column of the first row, in column order, with values as text. A
        /// procedure named "udp_GetTaskHeader_{clientId}_{verticalId}", such as
        /// "udp_GetTaskHeader_7_3", is used in place of the default when
        /// TMData.CheckEnterpriceConfiguration accepts that name.
        /// </summary>
        public List<TaskHeader> GetTaskManagerHeader(long executionDetailsId, long ID_BusinessVerticals, int clientId, int verticalId)
        {
            try
            {
                Dictionary<string, object> inputOutputParam = new Dictionary<string, object>();

                inputOutputParam.Add("@ID_PI_ChecklistExecutionDetails", executionDetailsId);
                inputOutputParam.Add("@businessverticalId", ID_BusinessVerticals);
                TMData oTMData = new TMData();
                DataSet ds;
                if (oTMData.CheckEnterpriceConfiguration("udp_GetTaskHeader_" + Convert.ToString(clientId) + "_" + Convert.ToString(verticalId)))
                {

                    ds = oTMData.ExecuteCommand("udp_GetTaskHeader_" + Convert.ToString(clientId) + "_" + Convert.ToString(verticalId), inputOutputParam);
                }
                else
                {
                    ds = oTMData.ExecuteCommand(PROC_GET_TASKMANAGER_HEADER, inputOutputParam);
                }

                List<TaskHeader> lstTaskHeader = new List<TaskHeader>();

                if (ds.Tables.Count > 0)
                {
                    // Reads Rows[0], so when a table comes back it must hold at least one row. The
                    // column names themselves become the labels, and they are not translated here.
                    foreach (DataColumn col in ds.Tables[0].Columns)
                    {
                        TaskHeader taskHeader = new TaskHeader();
                        taskHeader.label = col.ColumnName;
                        taskHeader.Value = ds.Tables[0].Rows[0][col.ColumnName].ToString();
                        lstTaskHeader.Add(taskHeader);
                    }
                }

                return lstTaskHeader;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns one page of tasks from the paging procedure and sets recordCount to the total
        /// from its count output. Each row costs one more query for its detail list. The rows of
        /// this page only are then re-sorted in memory. It returns null, with recordCount
        /// untouched, when no table comes back.
        /// </summary>
        public List<Task> GetAllTaskListPaging(long businessVerticalId, string scheduleId, string filterCondition, int pageIndex, int pageSize, string sortingOrder, ref int recordCount)
        {
            try
            {
                Dictionary<string, object> inputOutputParam = new Dictionary<string, object>();
                Dictionary<string, object> inputOutputParamCount = new Dictionary<string, object>();


                // @userId is always 0, and scheduleId is passed as text.
                inputOutputParam.Add("@userId", 0);
                inputOutputParam.Add("@BusinessVerticalId", businessVerticalId);
                inputOutputParam.Add("@ScheduleId", scheduleId);
                inputOutputParam.Add("@filterCondition", filterCondition);
                inputOutputParam.Add("@pageSize", pageSize);
                inputOutputParam.Add("@pageIndex", pageIndex);
                inputOutputParamCount.Add("@recordCount", 0);
                TMData oTMData = new TMData();
                TaskDetails loDetails = new TaskDetails();
                // The total row count comes back in inputOutputParamCount, which this overload of
                // ExecuteCommand fills.
                DataSet ds = oTMData.ExecuteCommand(PROC_GETALL_TASKMANAGER_LIST_PAGING, inputOutputParam, ref inputOutputParamCount);
                List<Task> listTask = new List<Task>();
                if (ds.Tables.Count > 0)
                {
                    // isShowContactUsers is read as a non-nullable Boolean here, so a null in that
                    // column throws, unlike the loaders that use bool?.
                    listTask = (from item in ds.Tables[0].AsEnumerable()
                                select new Task
                                {
                                    ID = item.Field<long>("ID"),
                                    ID_PI_ChecklistExecutionDetails = item.Field<long?>("ID_PI_ChecklistExecutionDetails"),
                                    ScheduleCode = item.Field<string>("InspectionCode"),
                                    TaskTitle = item.Field<string>("TaskTitle"),
                                    AsignTo = item.Field<string>("AssignedTo"),
                                    TaskStatus = item.Field<string>("Status"),
                                    StatusType = item.Field<string>("StatusType"),
                                    InspectionResult = item.Field<string>("InspectionResult"),
                                    DueDate = item.Field<DateTime?>("DueDate"),
                                    lstTaskDetails = loDetails.GetAllTaskDetailsIPAD(item.Field<long>("ID"), 0),
                                    Question = item.Field<string>("Question"),
                                    AgendamentorId_CH_tblAgendamentor = item.Field<int?>("AgendamentorId_CH_tblAgendamentor"),
                                    Priority = GetPriorityValue(item.Field<string>("Priority")),
                                    Severity = GetSeverityValue(item.Field<string>("Severity")),
                                    ID_User_Internal_Owner = item.Field<long?>("ID_User_Internal_Owner"),
                                    isShowContactUsers = item.Field<Boolean>("isShowContactUsers"),
                                    ID_TaskType = item.Field<long?>("ID_PI_TaskType"),
                                    TaskDescription = item.Field<string>("TaskTypeDescription")
                                }).ToList();

                    // The total counts all pages, not just the rows in listTask.
                    recordCount = Convert.ToInt32(inputOutputParamCount["@recordCount"]);
                    // Only these six exact strings re-sort, and they are case-sensitive; any other
                    // value keeps the procedure's order. With "DueDate ASC", tasks with no due
                    // date sort first. The sort never crosses page boundaries.
                    switch (sortingOrder)
                    {
                        case "AsignTo DESC":
                            listTask = listTask.OrderByDescending(a => a.AsignTo).ToList();
                            break;
                        case "AsignTo ASC":
                            listTask = listTask.OrderBy(a => a.AsignTo).ToList();
                            break;
                        case "TaskStatus DESC":
                            listTask = listTask.OrderByDescending(a => a.TaskStatus).ToList();
                            break;
                        case "TaskStatus ASC":
                            listTask = listTask.OrderBy(a => a.TaskStatus).ToList();
                            break;
                        case "DueDate DESC":
                            listTask = listTask.OrderByDescending(a => a.DueDate).ToList();
                            break;
                        case "DueDate ASC":
                            listTask = listTask.OrderBy(a => a.DueDate).ToList();
                            break;
                    }
                    return listTask;
                }
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Works like GetAllTaskListPaging but for the sub-tasks of taskId, through
        /// udp_GetAllSubTaskList_sel_Paging. It also maps RootCause, CorrectiveAction and
        /// ParentTaskId. It returns null when no table comes back.
        /// </summary>
        public List<Task> GetAllSubTaskListPaging(long businessVerticalId, long taskId, string filterCondition, int pageIndex, int pageSize, string sortingOrder, ref int recordCount)
        {
            try
            {
                Dictionary<string, object> inputOutputParam = new Dictionary<string, object>();
                Dictionary<string, object> inputOutputParamCount = new Dictionary<string, object>();
                inputOutputParam.Add("@BusinessVerticalId", businessVerticalId);
                inputOutputParam.Add("@TaskId", taskId);
                inputOutputParam.Add("@filterCondition", filterCondition);
                inputOutputParam.Add("@pageSize", pageSize);
                inputOutputParam.Add("@pageIndex", pageIndex);
                inputOutputParamCount.Add("@recordCount", 0);
                TMData oTMData = new TMData();
                TaskDetails loDetails = new TaskDetails();
                DataSet ds = oTMData.ExecuteCommand("udp_GetAllSubTaskList_sel_Paging", inputOutputParam, ref inputOutputParamCount);
                List<Task> listTask = new List<Task>();
                if (ds.Tables.Count > 0)
                {
                    listTask = (from item in ds.Tables[0].AsEnumerable()
                                select new Task
                                {
                                    ID = item.Field<long>("ID"),
                                    ID_PI_ChecklistExecutionDetails = item.Field<long?>("ID_PI_ChecklistExecutionDetails"),
                                    ScheduleCode = item.Field<string>("InspectionCode"),
                                    TaskTitle = item.Field<string>("TaskTitle"),
                                    AsignTo = item.Field<string>("AssignedTo"),
                                    TaskStatus = item.Field<string>("Status"),
                                    StatusType = item.Field<string>("StatusType"),
                                    InspectionResult = item.Field<string>("InspectionResult"),
                                    DueDate = item.Field<DateTime?>("DueDate"),
                                    lstTaskDetails = loDetails.GetAllTaskDetailsIPAD(item.Field<long>("ID"), 0),
                                    Question = item.Field<string>("Question"),
                                    AgendamentorId_CH_tblAgendamentor = item.Field<int?>("AgendamentorId_CH_tblAgendamentor"),
                                    Priority = GetPriorityValue(item.Field<string>("Priority")),
                                    Severity = GetSeverityValue(item.Field<string>("Severity")),
                                    ID_User_Internal_Owner = item.Field<long?>("ID_User_Internal_Owner"),
                                    isShowContactUsers = item.Field<Boolean>("isShowContactUsers"),
                                    ID_TaskType = item.Field<long?>("ID_PI_TaskType"),
                                    TaskDescription = item.Field<string>("TaskTypeDescription"),
                                    RootCause = item.Field<string>("RootCause"),
                                    CorrectiveAction = item.Field<string>("CorrectiveAction"),
                                    ParentTaskId = item.Field<long>("ParentTaskId")
                                }).ToList();

                    // Same in-memory sort on the current page as in GetAllTaskListPaging, keyed by
                    // the same six strings.
                    recordCount = Convert.ToInt32(inputOutputParamCount["@recordCount"]);
                    switch (sortingOrder)
                    {
                        case "AsignTo DESC":
                            listTask = listTask.OrderByDescending(a => a.AsignTo).ToList();
                            break;
                        case "AsignTo ASC":
                            listTask = listTask.OrderBy(a => a.AsignTo).ToList();
                            break;
                        case "TaskStatus DESC":
                            listTask = listTask.OrderByDescending(a => a.TaskStatus).ToList();
                            break;
                        case "TaskStatus ASC":
                            listTask = listTask.OrderBy(a => a.TaskStatus).ToList();
                            break;
                        case "DueDate DESC":
                            listTask = listTask.OrderByDescending(a => a.DueDate).ToList();
                            break;
                        case "DueDate ASC":
                            listTask = listTask.OrderBy(a => a.DueDate).ToList();
                            break;
                    }
                    return listTask;
                }
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Runs the task report for a schedule and returns the raw DataSet, or null when no table
        /// comes back. When at least two tables are returned, the column names of the first two are
        /// translated for display.
        /// </summary>
        public DataSet GetAllTaskforReport(int scheduleId, long? ID_BusinessVerticals, int clientID, long verticalId, int languageId)
        {
            try
            {
                Dictionary<string, object> inputOutputParam = new Dictionary<string, object>();
                Dictionary<string, object> inputOutputParamCount = new Dictionary<string, object>();

                inputOutputParam.Add("@ScheduleId", scheduleId);
                inputOutputParam.Add("@businessverticalId", ID_BusinessVerticals);
                TMData oTMData = new TMData();
                DataSet ds = oTMData.ExecuteCommand(PROC_GETALL_TASKMANAGER_REPORT
                                                                , inputOutputParam, ref inputOutputParamCount);

                // With only one table, no column is renamed and the raw names come back.
                if (ds.Tables.Count > 1)
                {
                    foreach (DataColumn col in ds.Tables[0].Columns)
                    {
                        // Client-specific translation is used only when verticalId and languageId
                        // are both positive; otherwise the shorter overload is called. A column
                        // "TaskTitle" looks up "lbl_TaskTitle" and keeps "TaskTitle" as its
                        // fallback. A DataTable rejects a duplicate column name, so two columns
                        // translating to the same text would throw.
                        if (verticalId > 0 && languageId > 0)
                        {
                            col.ColumnName = Translation.GetString(clientID, verticalId, languageId, "lbl_" + col.ColumnName, col.ColumnName);
                        }
                        else
                        {
                            col.ColumnName = Translation.GetString("lbl_" + col.ColumnName, col.ColumnName);
                        }
                    }
                    foreach (DataColumn col in ds.Tables[1].Columns)
                    {
                        if (verticalId > 0 && languageId > 0)
                        {
                            col.ColumnName = Translation.GetString(clientID, verticalId, languageId, "lbl_" + col.ColumnName, col.ColumnName);
                        }
                        else
                        {
                            col.ColumnName = Translation.GetString("lbl_" + col.ColumnName, col.ColumnName);
                        }
                    }
                }

                if (ds.Tables.Count > 0)
                {
                    return ds;
                }
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Runs the report with images. It sends only the parameters that the procedure declares,
        /// then translates the column names of the first two tables, always with the client,
        /// vertical and language overload.
        /// </summary>
        public DataSet GetAllTaskforReportWithImages(int scheduleId, long? ID_BusinessVerticals, int clientID, long verticalId, int languageId, int projectId=0)
        {
            try
            {
                Dictionary<string, object> inputOutputParam = new Dictionary<string, object>();
                Dictionary<string, object> inputOutputParamCount = new Dictionary<string, object>();

                TMData oTMData = new TMData();
                string sql = "SELECT parameter_name FROM INFORMATION_SCHEMA.parameters WHERE SPECIFIC_NAME = 'udp_GetAllTaskList_Report2'";
                // The parameter names come from INFORMATION_SCHEMA, so the call works whether or
                // not the procedure declares @projectId, @ScheduleId or @businessverticalId. A
                // parameter it does not declare is never sent.
                List<string> parameters = oTMData.ExecuteQueryCommand(sql, null).Tables[0].AsEnumerable().Select(r => r.Field<string>("parameter_name")).ToList();

                if (parameters.Contains("@projectId"))
                {
                    inputOutputParam.Add("@projectId", projectId);
                }
                if (parameters.Contains("@ScheduleId"))
                {
                    inputOutputParam.Add("@ScheduleId", scheduleId);
                }
                if (parameters.Contains("@businessverticalId"))
                {
                    inputOutputParam.Add("@businessverticalId", ID_BusinessVerticals);
                }

                DataSet ds = oTMData.ExecuteCommand(PROC_GETALL_TASKMANAGER_REPORT_WITH_IMAGES
                                                   , inputOutputParam, ref inputOutputParamCount);

                // As in GetAllTaskforReport, a lone table is returned with its raw column names.
                if (ds.Tables.Count > 1)
                {
                    foreach (DataColumn col in ds.Tables[0].Columns)
                    {
                        col.ColumnName = Translation.GetString(clientID, verticalId, languageId, "lbl_" + col.ColumnName, col.ColumnName);
                    }
                    foreach (DataColumn col in ds.Tables[1].Columns)
                    {
                        col.ColumnName = Translation.GetString(clientID, verticalId, languageId, "lbl_" + col.ColumnName, col.ColumnName);
                    }
                }

                if (ds.Tables.Count > 0)
                {
                    return ds;
                }
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Runs the client and vertical specific list procedure and returns its first table,
        /// setting recordCount from the count output. When no table comes back it returns an empty
        /// DataTable with no columns and leaves recordCount unchanged.
        /// </summary>
        public DataTable GetAllTaskList(int clientId, int languageId, int verticalId, int UserID, long entityId, long objectId, int scheduleId, string filterCondition, string StartDate, string EndDate, int pageSize, int pageIndex, string sortingOrder, bool myInspections, ref int recordCount)
        {
            try
            {
                DataTable dtTask = new DataTable();
                string procName = string.Format(PROC_GETALLENTERPRISE_TASKMANAGER_LIST_PAGING, clientId, verticalId);

                // Dates are parsed with Convert.ToDateTime under the current culture and sent as
                // day/month/year text. Empty strings are sent empty, and text that cannot be
                // parsed throws.
                if (!string.IsNullOrEmpty(StartDate))
                {
                    StartDate = string.Format("{0:dd/MM/yyyy}", Convert.ToDateTime(StartDate));
                }

                if (!string.IsNullOrEmpty(EndDate))
                {
                    EndDate = string.Format("{0:dd/MM/yyyy}", Convert.ToDateTime(EndDate));
                }

                Dictionary<string, object> inputOutputParam = new Dictionary<string, object>();
                Dictionary<string, object> inputOutputParamCount = new Dictionary<string, object>();


                inputOutputParam.Add("@clientId", clientId);
                inputOutputParam.Add("@entityId", entityId);
                inputOutputParam.Add("@objectId", objectId);
                inputOutputParam.Add("@StartDate", StartDate);
                inputOutputParam.Add("@EndDate", EndDate);
                inputOutputParam.Add("@filterCondition", filterCondition);
                inputOutputParam.Add("@pageSize", pageSize);
                inputOutputParam.Add("@pageIndex", pageIndex);
                inputOutputParam.Add("@scheduleId", scheduleId);
                inputOutputParam.Add("@UserID", UserID);
                inputOutputParam.Add("@MyInspections", myInspections);
                inputOutputParamCount.Add("@recordCount", 0);
                TMData oTMData = new TMData();
                DataSet ds = oTMData.ExecuteCommand(procName, inputOutputParam, ref inputOutputParamCount);
                if (ds.Tables.Count > 0)
                {
                    dtTask = ds.Tables[0];
                    // An empty result gets one blank row with every field null, so a caller
                    // reading the first row never hits an empty table. recordCount still reports
                    // the real total.
                    if(dtTask.Rows.Count == 0)
                    {
                        dtTask.Rows.Add();
                    }
                    recordCount = Convert.ToInt32(inputOutputParamCount["@recordCount"]);                   
                }
                return dtTask;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same as GetAllTaskList, but it uses the "udp_CP_" template, takes entity and object ids
        /// as strings, and also sends the business vertical.
        /// </summary>
        public DataTable GetAllTaskListCP(int clientId, int languageId, int verticalId, int UserID, string entityId, string objectId, int scheduleId, string filterCondition, string StartDate, string EndDate, int pageSize, int pageIndex, string sortingOrder, bool myInspections, long ID_BusinessVerticals, ref int recordCount)
        {
            try
            {
                DataTable dtTask = new DataTable();
                string procName = string.Format(PROC_GETALLENTERPRISE_CP_TASKMANAGER_LIST_PAGING, clientId, verticalId);

                if (!string.IsNullOrEmpty(StartDate))
                {
                    StartDate = string.Format("{0:dd/MM/yyyy}", Convert.ToDateTime(StartDate));
                }

                if (!string.IsNullOrEmpty(EndDate))
                {
                    EndDate = string.Format("{0:dd/MM/yyyy}", Convert.ToDateTime(EndDate));
                }

                Dictionary<string, object> inputOutputParam = new Dictionary<string, object>();
                Dictionary<string, object> inputOutputParamCount = new Dictionary<string, object>();


                inputOutputParam.Add("@clientId", clientId);
                inputOutputParam.Add("@entityId", entityId);
                inputOutputParam.Add("@objectId", objectId);
                inputOutputParam.Add("@StartDate", StartDate);
                inputOutputParam.Add("@EndDate", EndDate);
                inputOutputParam.Add("@filterCondition", filterCondition);
                inputOutputParam.Add("@pageSize", pageSize);
                inputOutputParam.Add("@pageIndex", pageIndex);
                inputOutputParam.Add("@scheduleId", scheduleId);
                inputOutputParam.Add("@UserID", UserID);
                inputOutputParam.Add("@MyInspections", myInspections);
                inputOutputParam.Add("@businessverticalId", ID_BusinessVerticals);
                inputOutputParamCount.Add("@recordCount", 0);
                TMData oTMData = new TMData();
                DataSet ds = oTMData.ExecuteCommand(procName, inputOutputParam, ref inputOutputParamCount);
                if (ds.Tables.Count > 0)
                {
                    dtTask = ds.Tables[0];
                    // Same blank-row padding as GetAllTaskList when the page is empty.
                    if (dtTask.Rows.Count == 0)
                    {
                        dtTask.Rows.Add();
                    }
                    recordCount = Convert.ToInt32(inputOutputParamCount["@recordCount"]);
                }
                return dtTask;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The keys are the codes stored in the database and accepted by GetPriorityValue, so a
        /// dropdown built from this writes back codes that the loaders can map.
        /// </summary>
        public Dictionary<string, string> GetAllPriorities(int clientId, int languageId, int verticalId, int userId)
        {
            return new Dictionary<string, string>()
            {
                {"H",Translation.GetString(clientId, verticalId, languageId, "lbl_TaskHighPriority", "High") },
                {"M",Translation.GetString(clientId, verticalId, languageId, "lbl_TaskMediumPriority", "Medium") },
                {"L",Translation.GetString(clientId, verticalId, languageId, "lbl_TaskLowPriority", "Low") },
            };
        }

        /// <summary>
        /// The keys match GetSeverityValue. Each label falls back to the default shown when no
        /// translation exists.
        /// </summary>
        public Dictionary<string, string> GetAllSeverities(int clientId, int languageId, int verticalId, int userId)
        {
            return new Dictionary<string, string>()
            {
                {"CR",Translation.GetString(clientId, verticalId, languageId, "lbl_TaskCritical", "Critcal") },
                {"MA",Translation.GetString(clientId, verticalId, languageId, "lbl_TaskMajor", "Major") },
                {"MI",Translation.GetString(clientId, verticalId, languageId, "lbl_TaskMinor", "Minor") },
            };
        }

        /// <summary>
        /// The reverse of GetPriorityValue: 2 gives "M", and 0 or any number outside 1 to 3 gives
        /// "". Casting an out-of-range int to the enum does not throw, so it lands in the default
        /// case.
        /// </summary>
        public string GetPriorityCode(int id)
        {
            switch ((Priorities)id)
            {
                case Priorities.High:
                    return "H";
                case Priorities.Medium:
                    return "M";
                case Priorities.Low:
                    return "L";
                default:
                    return "";
            }
        }

        /// <summary>
        /// For example, 1 gives the translation of "lbl_TaskHighPriority", or "High" when there is
        /// none. Unknown numbers give "", which leaves the email cell blank.
        /// </summary>
        public string GetPriorityText(int clientId, int verticalId, int languageId, int id)
        {
            switch ((Priorities)id)
            {
                case Priorities.High:
                    return Translation.GetString(clientId, verticalId, languageId, "lbl_TaskHighPriority", "High");
                case Priorities.Medium:
                    return Translation.GetString(clientId, verticalId, languageId, "lbl_TaskMediumPriority", "Medium");
                case Priorities.Low:
                    return Translation.GetString(clientId, verticalId, languageId, "lbl_TaskLowPriority", "Low");
                default:
                    return "";
            }
        }

        /// <summary>
        /// For example, 3 gives the translation of "lbl_TaskMinor", or "Minor" when there is none.
        /// Unknown numbers give "".
        /// </summary>
        public string GetSeverityText(int clientId, int verticalId, int languageId, int id)
        {
            switch ((Severities)id)
            {
                case Severities.Critical:
                    return Translation.GetString(clientId, verticalId, languageId, "lbl_TaskCritical", "Critcal");
                case Severities.Major:
                    return Translation.GetString(clientId, verticalId, languageId, "lbl_TaskMajor", "Major");
                case Severities.Minor:
                    return Translation.GetString(clientId, verticalId, languageId, "lbl_TaskMinor", "Minor");
                default:
                    return "";
            }

        }

        /// <summary>
        /// The reverse of GetSeverityValue: 1 gives "CR", and anything outside 1 to 3 gives "".
        /// </summary>
        public string GetSeverityCode(int id)
        {
            switch ((Severities)id)
            {
                case Severities.Critical:
                    return "CR";
                case Severities.Major:
                    return "MA";
                case Severities.Minor:
                    return "MI";
                default:
                    return "";
            }
        }

        /// <summary>
        /// The loaders call this on the stored code. The match is exact and case-sensitive, so "h",
        /// null or any other text gives 0.
        /// </summary>
        public int GetPriorityValue(string code)
        {
            switch (code)
            {
                case "H":
                    return (int)Priorities.High;
                case "M":
                    return (int)Priorities.Medium;
                case "L":
                    return (int)Priorities.Low;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// For example, "MA" gives 2, and null or any unknown code gives 0.
        /// </summary>
        public int GetSeverityValue(string code)
        {
            switch (code)
            {
                case "CR":
                    return (int)Severities.Critical;
                case "MA":
                    return (int)Severities.Major;
                case "MI":
                    return (int)Severities.Minor;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Loads the fields needed to create workflow execution details for a task. The rows are
        /// ordered by ID and only the lowest one is kept, so the result is null when there are
        /// none. ServiceTypeId becomes 0 when its column is null, and IsNonConformity must not be
        /// null because it is read as a non-nullable bool.
        /// </summary>
        public Task GetTaskListForTaskWorkFlowExecutionDetailsCreation(long ID_TM_Task)
        {
            try
            {
                TMData oTMData = new TMData();

                Dictionary<string, object> inputOutputParam = new Dictionary<string, object>();
                inputOutputParam.Add("@ID_TM_Task", ID_TM_Task);

                DataSet ds = oTMData.ExecuteCommand(PROC_GET_TASKMANAGER_TASK_WORKFLOW_EXECUTION_DETAIL_CREATION, inputOutputParam);

                return (from item in ds.Tables[0].AsEnumerable().OrderBy(item => item.Field<long>("ID"))
                        select new Task
                        {
                            ID = item.Field<long>("ID"),
                            TaskTitle = item.Field<string>("TaskName"),
                            DueDate = item.Field<DateTime?>("DueDate"),
                            ID_User_Internal_Owner = item.Field<long?>("InternalUser"),
                            CreateUserId = item.Field<long?>("CreatedUser"),
                            AgendamentorId_CH_tblAgendamentor = item.Field<int?>("AgentID"),
                            WBS = item.Field<string>("WBS"),
                            IsNonConformity = item.Field<bool>("IsNonConformity"),
                            ServiceTypeId = item.Field<int?>("PIServiceTypeId") ?? 0,
                            TaskWorkFlowId = item.Field<long?>("TaskWorkFlowId"),
                            EscalationWorkFlowId = item.Field<long?>("EscalationWorkFlowId")
                        }).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
    }
}
