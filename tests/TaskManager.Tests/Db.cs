/*
 * Builds the rows the tests need. Db turns a list of values into the positional parameters @p0,
 * @p1, … and runs the SQL through TMData.ExecuteQueryCommand, so every test row goes through the
 * same data access as the library. Insert adds a LAST_INSERT_ID select to the same command so that
 * it can return the new row's id. Inspection inserts its rows in a fixed order, because each
 * insert uses ids from the earlier ones: employees, then the establishment and project, then the
 * schedule, execution and question. NewTask only builds an unsaved Task that points at those rows.
 */
using System.Collections.Generic;
using System.Data;
using TaskManager.DAL;

namespace TaskManager.Tests
{
    /// <summary>Writes and reads the tests' own rows through the library's data access.</summary>
    internal static class Db
    {
        public static DataTable Query(string sql, params object[] values)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            for (int i = 0; i < values.Length; i++)
            {
                parameters.Add("@p" + i, values[i]);
            }
            DataSet ds = new TMData().ExecuteQueryCommand(sql, parameters);
            return ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }

        public static long Insert(string sql, params object[] values)
        {
            // The select runs in the same command, and so on the same connection, as the insert.
            // That makes LAST_INSERT_ID the id of this insert. The insert yields no table, so
            // Tables[0] is the select's one-cell result. Convert.ToInt64 takes whichever integer
            // type the driver returns.
            return System.Convert.ToInt64(Query(sql + "; select LAST_INSERT_ID()", values).Rows[0][0]);
        }
    }
}

namespace TaskManager.Tests
{
    /// <summary>
    /// An inspection made for a test: a schedule with its inspector, a checklist execution at an
    /// establishment within a project, and one answered question that a task can follow up.
    /// </summary>
    internal class Inspection
    {
        /// <summary>
        /// Ids of the rows made by the constructor. Tests filter on these, so rows left by other
        /// runs stay out of their counts.
        /// </summary>
        public long InspectorId, OwnerId, CreatorId, EstablishmentId, ProjectId, ExecutionId, DetailId;
        public int ScheduleId;
        public string Code;

        public Inspection(string code)
        {
            Code = code;
            InspectorId = Db.Insert("insert into CH_tblEmployeebasics (EmployeeName, EmailId) values (@p0, @p1)", "Inspector " + code, code + ".inspector@example.com");
            OwnerId = Db.Insert("insert into CH_tblEmployeebasics (EmployeeName, EmailId) values (@p0, @p1)", "Owner " + code, code + ".owner@example.com");
            CreatorId = Db.Insert("insert into CH_tblEmployeebasics (EmployeeName, EmailId) values (@p0, @p1)", "Creator " + code, code + ".creator@example.com");
            EstablishmentId = Db.Insert("insert into PI_ESTABLISHMENT (NAMEOFESTABLISHMENT) values (@p0)", "Store " + code);
            ProjectId = Db.Insert("insert into PI_Project (Code, WBS) values (@p0, @p1)", "PRJ-" + code, "WBS-" + code);
            ScheduleId = (int)Db.Insert("insert into CH_tblAgendamentor (Code, InspectorId, PIServiceTypeId_PI_tblMasterServicetype) values (@p0, @p1, 4)", "INS-" + code, InspectorId);
            // The fixed inspection date is the value that the header test expects back in
            // day/month/year form.
            ExecutionId = Db.Insert("insert into PI_ChecklistExecution (AgendamentorId_CH_tblAgendamentor, Checklist, InspectionDate, ID_PI_Establishment, ID_PI_Project) values (@p0, 'Hygiene', '2026-05-04', @p1, @p2)", ScheduleId, EstablishmentId, ProjectId);
            DetailId = AddQuestion("Is the floor clean?", "No");
        }

        /// <summary>
        /// Each call adds another answered question to the same execution and returns its id. This
        /// lets several tasks each follow up their own question, as ListTests does with three.
        /// </summary>
        public long AddQuestion(string question, string answer)
        {
            return Db.Insert("insert into PI_ChecklistExecutionDetails (ID_PI_ChecklistExecution, QuestionID, Question, Answer, ScaleValue, ScaleColor, ImediateLevel) values (@p0, 11, @p1, @p2, 2.5, 'red', 'High')", ExecutionId, question, answer);
        }

        /// <summary>A new task that follows up the question, as the tablet first saves it.</summary>
        public Task NewTask(string title)
        {
            // The task is not saved. Priority 1 and severity 2 are the values that ListTests reads
            // back from the page.
            return new Task
            {
                TaskTitle = title,
                ID_TM_Status = 1,
                ID_PI_ChecklistExecutionDetails = DetailId,
                DueDate = new System.DateTime(2026, 6, 1),
                ID_User_Internal_Owner = OwnerId,
                CreateUserId = CreatorId,
                Priority = 1,
                Severity = 2,
                AgendamentorId_CH_tblAgendamentor = ScheduleId
            };
        }
    }
}
