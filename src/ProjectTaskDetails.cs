/*
 * Loads the tasks of one project through the udp_GetProjectTaskDetail stored procedure and maps
 * each result row to a ProjectTaskDetails object. The class serves as both the row shape and the
 * loader. GetProjectTaskDetails builds a one-parameter map, hands it to DAL.TMData.ExecuteCommand,
 * reads the first table of the returned DataSet and returns the rows newest first by ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace TaskManager
{

    public class ProjectTaskDetails
    {
        public long ID { get; set; }
        /// <summary>
        /// This property is nullable, but it is filled with Field&lt;long&gt;, so a database null
        /// in ID_TM_Task makes the load throw rather than yield null.
        /// </summary>
        public long? ID_TM_Task { get; set; }
        public string Description { get; set; }
        public string ImageName { get; set; }
        public string ImageId { get; set; }
        public string ProjectCode { get; set; }
        public long Status { get; set; }
        public string TaskTitle { get; set; }
        public long ID_PI_ChecklistExecutionDetails { get; set; }
        public string StatusDecription { get; set; }
        /// <summary>
        /// Both dates are read as DateTime?, so a null column gives null here instead of an
        /// exception.
        /// </summary>
        public DateTime? CreationDate { get; set; }
        public DateTime? ModifiedDate { get; set; }

        #region Constants

        private const string PROC_GET_PROJECTTASKDETAILS = "udp_GetProjectTaskDetail";

        #endregion


        #region Methods

        /// <summary>
        /// Gets the Project Task Details.
        /// </summary>
        /// <param name="ProjectID">ProjectId.</param>
        /// <returns>Returns list of ProjectTask Details.</returns>
        public List<ProjectTaskDetails> GetProjectTaskDetails(int ProjectID)
        {
            try
            {
                Dictionary<string, object> spMappings = new Dictionary<string, object>() { 
                                               {"@ProjectID",ProjectID}                        
                    };

                DAL.TMData objDataAccess = new DAL.TMData();
                // Only Tables[0] is read below, so a DataSet with no tables makes the indexer
                // throw.
                DataSet projectTaskData = objDataAccess.ExecuteCommand(PROC_GET_PROJECTTASKDETAILS, spMappings);

                // Rows are sorted by ID descending, so IDs 3, 9, 5 come back as 9, 5, 3. Some
                // column names differ from property names (Code becomes ProjectCode, StatusDesc
                // becomes StatusDecription). The long columns must be non-null.
                var projectTasks = projectTaskData.Tables[0].AsEnumerable().OrderByDescending(item => item.Field<long>("ID"))
                .Select(item => new ProjectTaskDetails
                {
                    ID = item.Field<long>("ID"),
                    ID_TM_Task = item.Field<long>("ID_TM_Task"),
                    Description = item.Field<string>("DESCRIPTION"),
                    ImageName = item.Field<string>("ImageName"),
                    ImageId = item.Field<string>("ImageID"),
                    ProjectCode = item.Field<string>("Code"),
                    Status = item.Field<long>("ID_TM_STATUS"),
                    TaskTitle = item.Field<string>("TASKTITLE"),
                    ID_PI_ChecklistExecutionDetails = item.Field<long>("ID_PI_ChecklistExecutionDetails"),
                    StatusDecription = item.Field<string>("StatusDesc"),
                    CreationDate = item.Field<DateTime?>("CreationDate"),
                    ModifiedDate = item.Field<DateTime?>("ModifiedDate")
                }).ToList();
                return projectTasks;
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        #endregion


    }
}
