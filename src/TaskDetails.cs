/*
 * Stores, reads and deletes task notes and their images, with TaskDetails serving as both the row
 * record and the service. Save methods upload an optional base64 image to disk under a GUID-based
 * name, then pass the row's fields to udp_UpdateTaskDetail. Read methods call udp_GetTaskDetail
 * with ID, ID_TM_Task and ParentId, map the first result table, and rebuild ImagePath from the
 * stored image id. Delete methods remove image files before calling udp_DeleteTaskDetails. A row
 * with a null ParentId is a top-level note, and a row whose ParentId holds another row's ID is a
 * reply to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.IO;

namespace TaskManager
{
    public class TaskDetails
    {

        public long ID { get; set; }
        public long? ID_TM_Task { get; set; }
        public string Description { get; set; }
        public string ImageName { get; set; }
        public string ImageId { get; set; }
        public string ImagePath { get; set; }
        /// <summary>
        /// Read from the ImageCount column by some of the reads. GetTaskDetailsById leaves it at 0,
        /// and it is never sent when saving.
        /// </summary>
        public int ImageCount { get; set; }
        public long? CreateUserId_Internal { get; set; }
        public long? CreateUserId_External { get; set; }
        public long? ModifiedUserId_Internal { get; set; }
        public long? ModifiedUserId_External { get; set; }
        /// <summary>
        /// This property is non-nullable, so reads throw if a CreationDate column value is null.
        /// </summary>
        public DateTime CreationDate { get; set; }
        public string CreatedUser { get; set; }
        private const string PROC_SAVE_TASKMANAGERDETAILS = "udp_UpdateTaskDetail";
        private const string PROC_GET_TASKMANAGERDETAILS = "udp_GetTaskDetail";
        private const string PROC_DELETE_TASKMANAGERDETAILS = "udp_DeleteTaskDetails";
        /// <summary>
        /// Null marks a top-level note, and a value is the ID of the note this row replies to.
        /// Reads use it to separate notes from replies.
        /// </summary>
        public long? ParentId { get; set; }
        public string imageData { get; set; }
        /// <summary>
        /// Filled only by GetAllTaskDetailsIPAD, with one entry for the note itself and one for
        /// each direct reply.
        /// </summary>
        public List<Images> lstImages { get; set; }
        public string ImageChangeType { get; set; }
        public long? ID_TM_Status { get; set; }
        public double? Latitude { set; get; }
        public double? Longitude { set; get; }
        public TaskDetails()
        {
            // A new instance starts at ID 0, which is the value then sent as @ID when it is saved.
            this.ID = 0;
        }


        /// <summary>
        /// Mutates the passed task before saving it. With image data, the extension comes from
        /// ImageName, or from ImageId when the name is empty. ImageId is always replaced by a new
        /// GUID plus that extension, and ImageName is kept if given. Example: ImageName photo.jpg
        /// gives ImageId &lt;guid&gt;.jpg and keeps the name. Without image data, all three image
        /// fields are cleared, so the save stores no image reference.
        /// </summary>
        public long SaveOrUpdateTaskManagerDetails(TaskDetails task, string imageData)
        {
            try
            {
                if (!string.IsNullOrEmpty(imageData))
                {
                    string extension = string.Empty;
                    if (string.IsNullOrEmpty(task.ImageName))
                    {
                        // When ImageName is empty, the old ImageId supplies the extension, so a
                        // replaced image keeps its file type.
                        extension = System.IO.Path.GetExtension(task.ImageId);
                    }
                    else
                    {
                        extension = System.IO.Path.GetExtension(task.ImageName);
                    }

                    string uniqueId = System.Guid.NewGuid().ToString();
                    task.ImageId = uniqueId + extension;
                    if (string.IsNullOrEmpty(task.ImageName))
                    {
                        task.ImageName = uniqueId + extension;
                    }

                    // The file is written before the database call, so a failed save leaves an
                    // uploaded file that no row names.
                    Utility.UploadFile(Utility.Base64Decode(imageData), task.ImageId, Utility.FileType.TaskManagerImages);
                }
                else
                {
                    task.ImageId = null;
                    task.ImageName = null;
                    task.ImagePath = null;
                }
                return SaveTaskManagerDetails(task);
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Follows the same naming rule as SaveOrUpdateTaskManagerDetails, but the name and id come
        /// in as arguments. They are copied onto the task only after the upload returns, so an
        /// upload failure leaves the task's image fields untouched. ImagePath is reset to null
        /// either way.
        /// </summary>
        public long SaveOrUpdateTaskImagesDetails(TaskDetails task, string imageData, string imageName, string imageId)
        {
            try
            {
                if (!string.IsNullOrEmpty(imageData))
                {
                    string extension = string.Empty;
                    if (string.IsNullOrEmpty(imageName))
                    {
                        extension = System.IO.Path.GetExtension(imageId);
                    }
                    else
                    {
                        extension = System.IO.Path.GetExtension(imageName);
                    }

                    string uniqueId = System.Guid.NewGuid().ToString();
                    imageId = uniqueId + extension;
                    if(string.IsNullOrEmpty(imageName))
                    {
                        imageName = uniqueId + extension;
                    }

                    Utility.UploadFile(Utility.Base64Decode(imageData), imageId, Utility.FileType.TaskManagerImages);
                    task.ImageId = imageId;
                    task.ImageName = imageName;
                    task.ImagePath = null;
                }
                else
                {
                    task.ImageId = null;
                    task.ImageName = null;
                    task.ImagePath = null;
                }
                return SaveTaskManagerDetails(task);
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        

        /// <summary>
        /// Sends every field below to udp_UpdateTaskDetail and returns the procedure's scalar
        /// result. It does no image handling, so ImageId and ImageName must already be set on the
        /// task.
        /// </summary>
        public long SaveTaskManagerDetails(TaskDetails task)
        {
            Dictionary<string, object> spMappings = new Dictionary<string, object>() { 
                                               {"@ID",task.ID}, 
                                               {"@ID_TM_Task",task.ID_TM_Task},
                                               {"@Description",task.Description}, 
                                               {"@ImageName",task.ImageName}, 
                                               {"@ImageId",task.ImageId},
                                               {"@ParentId",task.ParentId},
                                               {"@CreateUserId_Internal",task.CreateUserId_Internal},
                                               {"@CreateUserId_External",task.CreateUserId_External},
                                               {"@ModifiedUserId_Internal",task.ModifiedUserId_Internal},
                                               {"@ImageChangeType",task.ImageChangeType},
                                               {"@ModifiedUserId_External",task.ModifiedUserId_External},
                                               {"@ID_TM_Status",task.ID_TM_Status},
                                               {"@Latitude",task.Latitude},
                                               {"@Longitude",task.Longitude}
            };

            DAL.TMData objDataAccess = new DAL.TMData();
            return objDataAccess.ExecuteScalar(PROC_SAVE_TASKMANAGERDETAILS, spMappings);
        }

        public TaskDetails GetTaskDetails(long ID_TM_Task)
        {
            try
            {
                Dictionary<string, object> spMappings = new Dictionary<string, object>() { 
                                               {"@ID",0}, 
                                               {"@ID_TM_Task",ID_TM_Task},
                                               {"@ParentId",0}
                    };

                DAL.TMData objDataAccess = new DAL.TMData();
                DataSet taskDetailsData = objDataAccess.ExecuteCommand(PROC_GET_TASKMANAGERDETAILS, spMappings);

                return taskDetailsData.Tables[0].AsEnumerable().Where(item => item.Field<long?>("ParentId").HasValue == false).OrderByDescending(item => item.Field<long>("ID"))
                    .Select(item => new TaskDetails
                    {
                        ID = item.Field<long>("ID"),
                        ID_TM_Task = item.Field<long>("ID_TM_Task"),
                        Description = item.Field<string>("Description"),
                        ImageName = item.Field<string>("ImageName"),
                        ImageCount = item.Field<int>("ImageCount"),
                        ImageId = item.Field<string>("ImageID"),
                        ImagePath = item.Field<string>("ImageID") == null ? string.Empty : Utility.GetFilePath(item.Field<string>("ImageID"), Utility.FileType.TaskManagerImages),
                        CreationDate = item.Field<DateTime>("CreationDate"),
                        CreatedUser = item.Field<string>("CreatedUser"),
                        ParentId = item.Field<long?>("ParentId")
                    }).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Looks up one row by its own ID, passing 0 for the task and the parent. Unlike
        /// GetTaskDetails, it applies no ParentId filter, leaves ImagePath and ImageCount unset,
        /// and adds ID_TM_Status. It returns null when nothing matches.
        /// </summary>
        public TaskDetails GetTaskDetailsById(long id)
        {
            try
            {
                Dictionary<string, object> spMappings = new Dictionary<string, object>() { 
                                               {"@ID",id}, 
                                               {"@ID_TM_Task",0},
                                               {"@ParentId",0}
                    };

                DAL.TMData objDataAccess = new DAL.TMData();
                DataSet taskDetailsData = objDataAccess.ExecuteCommand(PROC_GET_TASKMANAGERDETAILS, spMappings);

                return taskDetailsData.Tables[0].AsEnumerable().OrderByDescending(item => item.Field<long>("ID"))
                    .Select(item => new TaskDetails
                    {
                        ID = item.Field<long>("ID"),
                        ID_TM_Task = item.Field<long>("ID_TM_Task"),
                        Description = item.Field<string>("Description"),
                        ImageName = item.Field<string>("ImageName"),
                        ImageId = item.Field<string>("ImageID"),
                        CreationDate = item.Field<DateTime>("CreationDate"),
                        CreatedUser = item.Field<string>("CreatedUser"),
                        ID_TM_Status = item.Field<long?>("ID_TM_Status")
                    }).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Returns an empty list when the result has no tables, unlike the other reads, which index
        /// Tables[0] directly.
        /// </summary>
        public List<TaskDetails> GetAllTaskDetails(long ID_TM_Task, long ParentId)
        {
            try
            {
                Dictionary<string, object> spMappings = new Dictionary<string, object>() { 
                                               {"@ID",0}, 
                                               {"@ID_TM_Task",ID_TM_Task},
                                               {"@ParentId",ParentId}
                    };

                DAL.TMData objDataAccess = new DAL.TMData();
                DataSet taskDetailsData = objDataAccess.ExecuteCommand(PROC_GET_TASKMANAGERDETAILS, spMappings);

                List<TaskDetails> taskDetails = new List<TaskDetails>();

                if (taskDetailsData.Tables.Count > 0)
                {
                    taskDetails = taskDetailsData.Tables[0].AsEnumerable().OrderByDescending(item => item.Field<long>("ID"))
                        .Select(item => new TaskDetails
                        {
                            ID = item.Field<long>("ID"),
                            ID_TM_Task = item.Field<long>("ID_TM_Task"),
                            Description = item.Field<string>("Description"),
                            ImageName = item.Field<string>("ImageName"),
                            ImageId = item.Field<string>("ImageID"),
                            ImageCount = item.Field<int>("ImageCount"),
                            ImagePath = item.Field<string>("ImageID") == null ? string.Empty : Utility.GetFilePath(item.Field<string>("ImageID"), Utility.FileType.TaskManagerImages),
                            CreationDate = item.Field<DateTime>("CreationDate"),
                            CreatedUser = item.Field<string>("CreatedUser"),
                            CreateUserId_External = item.Field<long?>("CreateUserId_External"),
                            CreateUserId_Internal = item.Field<long?>("CreateUserId_Internal"),
                            ParentId = item.Field<long?>("ParentId"),
                            ID_TM_Status = item.Field<long?>("ID_TM_Status")
                        }).ToList();

                    // A ParentId of 0 asks for top-level notes only, so replies are dropped here.
                    // Any other value keeps every row the procedure returned.
                    if (ParentId == 0)
                    {
                        taskDetails = taskDetails.Where(a => !a.ParentId.HasValue).ToList();
                    }
                }
                return taskDetails;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Builds one entry per top-level note, with that note's image data moved into lstImages,
        /// while the entry's own ImageId, ImageName and ImagePath stay null. Example: rows 9 (a
        /// note), 12 and 15 (ParentId 9), and 10 (a note) give two entries: 10 with one image, then
        /// 9 with three images from rows 9, 12 and 15. Replies whose parent is not a top-level row
        /// in the result appear in no entry.
        /// </summary>
        public List<TaskDetails> GetAllTaskDetailsIPAD(long ID_TM_Task, long ParentId)
        {
            try
            {
                Dictionary<string, object> spMappings = new Dictionary<string, object>() { 
                                               {"@ID",0}, 
                                               {"@ID_TM_Task",ID_TM_Task},
                                               {"@ParentId",ParentId}
                    };

                DAL.TMData objDataAccess = new DAL.TMData();
                DataSet taskDetailsData = objDataAccess.ExecuteCommand(PROC_GET_TASKMANAGERDETAILS, spMappings);

                List<TaskDetails> taskDetailsNew = new List<TaskDetails>();
                // Tables[0] is read without a count check, so a result with no tables throws here.
                List<TaskDetails> taskDetails = taskDetailsData.Tables[0].AsEnumerable().OrderByDescending(item => item.Field<long>("ID"))
                    .Select(item => new TaskDetails
                    {
                        ID = item.Field<long>("ID"),
                        ID_TM_Task = item.Field<long>("ID_TM_Task"),
                        Description = item.Field<string>("Description"),
                        ImageName = item.Field<string>("ImageName"),
                        ImageId = item.Field<string>("ImageID"),
                        ImageCount = item.Field<int>("ImageCount"),
                        ImagePath = item.Field<string>("ImageID") == null ? string.Empty : Utility.GetFilePath(item.Field<string>("ImageID"), Utility.FileType.TaskManagerImages),
                        CreationDate = item.Field<DateTime>("CreationDate"),
                        CreatedUser = item.Field<string>("CreatedUser"),
                        CreateUserId_External = item.Field<long?>("CreateUserId_External"),
                        CreateUserId_Internal = item.Field<long?>("CreateUserId_Internal"),
                        ParentId = item.Field<long?>("ParentId"),
                        ID_TM_Status = item.Field<long?>("ID_TM_Status")
                    }).ToList();

                // Only top-level rows become entries, and their replies are reached through the
                // inner query on ParentId.
                foreach (TaskDetails item in taskDetails.Where(a => !a.ParentId.HasValue).ToList())
                {
                    TaskDetails tasknew = new TaskDetails();
                    List<Images> lstImages = new List<Images>();
                    tasknew.ID = item.ID;
                    tasknew.ID_TM_Task = item.ID_TM_Task;
                    tasknew.Description = item.Description;
                    tasknew.ImageCount = item.ImageCount;
                    tasknew.ParentId = item.ParentId;
                    tasknew.CreatedUser = item.CreatedUser;
                    tasknew.CreateUserId_External = item.CreateUserId_External;
                    tasknew.CreateUserId_Internal = item.CreateUserId_Internal;
                    tasknew.CreationDate = item.CreationDate;
                    tasknew.ID_TM_Status = item.ID_TM_Status;
                    // The note's own row comes first, then its replies, oldest first. A row with no
                    // image still adds an entry, with ImagePath empty.
                    foreach (TaskDetails imageRow in taskDetails.Where(a=>a.ParentId==item.ID || a.ID==item.ID).OrderBy(a => a.ID).ToList())
                    {
                        
                            Images image = new Images();
                            image.ImageId = imageRow.ImageId;
                            image.ImageName = imageRow.ImageName;
                            image.ImagePath = imageRow.ImagePath;
                            lstImages.Add(image);
                    }
                        tasknew.lstImages = lstImages;
                        // Entries are added in the outer loop's order, newest note first, because
                        // the rows were sorted by ID descending.
                        taskDetailsNew.Add(tasknew);
                }
                return taskDetailsNew;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Removes each note's image file, and those of its replies, before the database delete, so
        /// a failed delete leaves rows pointing at missing files.
        /// </summary>
        public bool DeleteTaskDetail(int technicianId, long taskId)
        {
            try
            {
                // A ParentId of 0 gives the top-level notes with their direct replies in
                // lstImages, so every image file named by those rows is visited.
                List<TaskDetails> taskDetails = GetAllTaskDetailsIPAD(taskId, 0);
                foreach (TaskDetails task in taskDetails)
                {
                    // lstImages is set for every entry GetAllTaskDetailsIPAD returns, so this loop
                    // needs no null check.
                    foreach (Images image in task.lstImages)
                    {
                        string filePath = Utility.GetFilePath(image.ImageId, Utility.FileType.TaskManagerImages);
                        // File.Exists returns false for a missing file, so rows whose file is
                        // already gone are skipped rather than causing a failure.
                        if (File.Exists(filePath))
                        {
                            File.Delete(filePath);
                        }
                    }
                }
                Dictionary<string, object> spMappings = new Dictionary<string, object>() { 
                                               {"@ID_TM_Task",taskId}
                    };
                DAL.TMData objDataAccess = new DAL.TMData();
                // The method reports true only when the procedure's scalar result is positive.
                long result = objDataAccess.ExecuteScalar(PROC_DELETE_TASKMANAGERDETAILS, spMappings);
                if (result > 0)
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Removes the image file for a single row and then deletes that row. An unknown id has no
        /// file, and the delete reports false.
        /// </summary>
        public bool DeleteTaskDetailById(int technicianId, long id)
        {
            try
            {
                TaskDetails taskDetails = GetTaskDetailsById(id);
                // The null-conditional operator passes a null ImageId to GetFilePath when no row
                // was found.
                string filePath = Utility.GetFilePath(taskDetails?.ImageId, Utility.FileType.TaskManagerImages);
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                // @ID_TM_Task is 0 here, whereas DeleteTaskDetail sends only @ID_TM_Task, so the
                // same procedure is called once by row id and once by task.
                Dictionary<string, object> spMappings = new Dictionary<string, object>() { 
                                               {"@ID",id},
                                               {"@ID_TM_Task",0}
                    };
                DAL.TMData objDataAccess = new DAL.TMData();
                long result = objDataAccess.ExecuteScalar(PROC_DELETE_TASKMANAGERDETAILS, spMappings);
                if (result > 0)
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

    }

    /// <summary>
    /// Represents one image of a note or reply as listed in TaskDetails.lstImages: its display
    /// name, stored file id and resolved path.
    /// </summary>
    public class Images
    {
        public string ImageName
        {
            get;
            set;
        }

        public string ImageId
        {
            get;
            set;
        }

        public string ImagePath
        {
            get;
            set;
        }

        public string imageData
        {
            get;
            set;
        }
    }
}
