-- TaskManager's task lists, reports, headers and project tasks (parameters as in procedures.sql).
DELIMITER //

-- Pages through the rows that the calling procedure put into the temporary table TM_TaskPage,
-- newest first: @filterCondition is appended as the WHERE clause's condition, the page's values are
-- passed as parameters, and the number of all matching rows comes back in @recordCount.
CREATE PROCEDURE TM_PageTasks(IN `@filterCondition` TEXT, IN `@pageSize` INT, IN `@pageIndex` INT, OUT `@recordCount` BIGINT)
BEGIN
    SET @tmWhere = IF(IFNULL(`@filterCondition`, '') = '', '', CONCAT(' WHERE ', `@filterCondition`));
    EXECUTE IMMEDIATE CONCAT('SELECT COUNT(*) INTO @tmCount FROM TM_TaskPage', @tmWhere);
    SET `@recordCount` = @tmCount;
    EXECUTE IMMEDIATE CONCAT('SELECT * FROM TM_TaskPage', @tmWhere, ' ORDER BY ID DESC LIMIT ? OFFSET ?')
        USING `@pageSize`, (`@pageIndex` - 1) * `@pageSize`;
END //

-- The tasks of the schedules in @ScheduleId (a comma-separated list; empty or NULL for all).
CREATE PROCEDURE udp_GetAllTaskList_sel_Paging(IN `@userId` BIGINT, IN `@BusinessVerticalId` BIGINT, IN `@ScheduleId` VARCHAR(4000),
    IN `@filterCondition` TEXT, IN `@pageSize` INT, IN `@pageIndex` INT, OUT `@recordCount` BIGINT)
BEGIN
    DROP TEMPORARY TABLE IF EXISTS TM_TaskPage;
    CREATE TEMPORARY TABLE TM_TaskPage AS
    SELECT V.*, V.TaskStatus AS Status, fn_PriorityCode(V.PriorityValue) AS Priority, fn_SeverityCode(V.SeverityValue) AS Severity
    FROM TM_vwTask V
    WHERE IFNULL(`@ScheduleId`, '') = '' OR FIND_IN_SET(V.AgendamentorId_CH_tblAgendamentor, REPLACE(`@ScheduleId`, ' ', ''));
    CALL TM_PageTasks(`@filterCondition`, `@pageSize`, `@pageIndex`, `@recordCount`);
END //

-- The subtasks of task @TaskId.
CREATE PROCEDURE udp_GetAllSubTaskList_sel_Paging(IN `@BusinessVerticalId` BIGINT, IN `@TaskId` BIGINT,
    IN `@filterCondition` TEXT, IN `@pageSize` INT, IN `@pageIndex` INT, OUT `@recordCount` BIGINT)
BEGIN
    DROP TEMPORARY TABLE IF EXISTS TM_TaskPage;
    CREATE TEMPORARY TABLE TM_TaskPage AS
    SELECT V.*, V.TaskStatus AS Status, fn_PriorityCode(V.PriorityValue) AS Priority, fn_SeverityCode(V.SeverityValue) AS Severity
    FROM TM_vwTask V WHERE V.ParentTaskId = `@TaskId`;
    CALL TM_PageTasks(`@filterCondition`, `@pageSize`, `@pageIndex`, `@recordCount`);
END //

-- A schedule's tasks, then their notes.
CREATE PROCEDURE udp_GetAllTaskList_Report(IN `@ScheduleId` INT, IN `@businessverticalId` BIGINT)
BEGIN
    SELECT V.ID AS TaskId, V.InspectionCode, V.NameofEstablishment AS Establishment, V.Question, V.Answer, V.TaskTitle,
           V.TaskStatus AS Status, V.AssignedTo, V.DueDate, fn_PriorityCode(V.PriorityValue) AS Priority,
           fn_SeverityCode(V.SeverityValue) AS Severity
    FROM TM_vwTask V WHERE V.AgendamentorId_CH_tblAgendamentor = `@ScheduleId` ORDER BY V.ID;
    SELECT D.ID_TM_Task AS TaskId, D.Description, IFNULL(E.EmployeeName, X.UserId) AS CreatedBy, D.CreationDate
    FROM TM_TaskDetail D JOIN TM_vwTask V ON V.ID = D.ID_TM_Task
    LEFT JOIN CH_tblEmployeebasics E ON E.EmployeeId = D.CreateUserId_Internal
    LEFT JOIN PI_ExternalUsers X ON X.Id = D.CreateUserId_External
    WHERE V.AgendamentorId_CH_tblAgendamentor = `@ScheduleId` ORDER BY D.ID;
END //

-- The same, each note with its image, and only the project's tasks when @projectId is above 0.
CREATE PROCEDURE udp_GetAllTaskList_Report2(IN `@projectId` BIGINT, IN `@ScheduleId` INT, IN `@businessverticalId` BIGINT)
BEGIN
    SELECT V.ID AS TaskId, V.InspectionCode, V.NameofEstablishment AS Establishment, V.Question, V.Answer, V.TaskTitle,
           V.TaskStatus AS Status, V.AssignedTo, V.DueDate, fn_PriorityCode(V.PriorityValue) AS Priority,
           fn_SeverityCode(V.SeverityValue) AS Severity
    FROM TM_vwTask V
    WHERE V.AgendamentorId_CH_tblAgendamentor = `@ScheduleId` AND (IFNULL(`@projectId`, 0) <= 0 OR V.ID_PI_Project = `@projectId`)
    ORDER BY V.ID;
    SELECT D.ID_TM_Task AS TaskId, D.Description, IFNULL(E.EmployeeName, X.UserId) AS CreatedBy, D.CreationDate,
           D.ImageName, D.ImageID
    FROM TM_TaskDetail D JOIN TM_vwTask V ON V.ID = D.ID_TM_Task
    LEFT JOIN CH_tblEmployeebasics E ON E.EmployeeId = D.CreateUserId_Internal
    LEFT JOIN PI_ExternalUsers X ON X.Id = D.CreateUserId_External
    WHERE V.AgendamentorId_CH_tblAgendamentor = `@ScheduleId` AND (IFNULL(`@projectId`, 0) <= 0 OR V.ID_PI_Project = `@projectId`)
    ORDER BY D.ID;
END //

-- The header of the task behind a checklist execution detail: one column a label.
CREATE PROCEDURE udp_GetTaskHeader(IN `@ID_PI_ChecklistExecutionDetails` BIGINT, IN `@businessverticalId` BIGINT)
BEGIN
    SELECT V.InspectionCode AS `Inspection Code`, V.Checklist, V.NameofEstablishment AS Establishment, V.Inspector,
           V.Question, V.Answer
    FROM TM_vwTask V WHERE V.ID_PI_ChecklistExecutionDetails = `@ID_PI_ChecklistExecutionDetails` ORDER BY V.ID DESC LIMIT 1;
END //

-- Client 1, vertical 1's own header.
CREATE PROCEDURE udp_GetTaskHeader_1_1(IN `@ID_PI_ChecklistExecutionDetails` BIGINT, IN `@businessverticalId` BIGINT)
BEGIN
    SELECT V.NameofEstablishment AS Store, V.InspectionCode AS Visit, DATE_FORMAT(V.InspectionDate, '%d/%m/%Y') AS `Visit Date`,
           V.Question AS Finding
    FROM TM_vwTask V WHERE V.ID_PI_ChecklistExecutionDetails = `@ID_PI_ChecklistExecutionDetails` ORDER BY V.ID DESC LIMIT 1;
END //

-- Client 1, vertical 1's client-portal task list: the schedule's tasks where its id is above 0, the
-- entities' and establishments' where their comma-separated lists are given, created from
-- @StartDate to @EndDate (dd/MM/yyyy) where they are given, and only @UserID's own tasks with
-- @MyInspections.
CREATE PROCEDURE udp_CP_GetAllTaskList_1_1_sel_Paging(IN `@clientId` INT, IN `@entityId` VARCHAR(4000),
    IN `@objectId` VARCHAR(4000), IN `@StartDate` VARCHAR(10), IN `@EndDate` VARCHAR(10), IN `@filterCondition` TEXT,
    IN `@pageSize` INT, IN `@pageIndex` INT, IN `@scheduleId` INT, IN `@UserID` INT, IN `@MyInspections` TINYINT(1),
    IN `@businessverticalId` BIGINT, OUT `@recordCount` BIGINT)
BEGIN
    DROP TEMPORARY TABLE IF EXISTS TM_TaskPage;
    CREATE TEMPORARY TABLE TM_TaskPage AS
    SELECT V.ID, V.InspectionCode, V.NameofEstablishment AS Establishment, V.TaskTitle, V.TaskStatus AS Status,
           V.StatusType, V.AssignedTo, V.DueDate, fn_PriorityCode(V.PriorityValue) AS Priority,
           fn_SeverityCode(V.SeverityValue) AS Severity, V.CreationDate
    FROM TM_vwTask V
    WHERE (IFNULL(`@scheduleId`, 0) = 0 OR V.AgendamentorId_CH_tblAgendamentor = `@scheduleId`)
      AND (IFNULL(`@entityId`, '') IN ('', '0') OR FIND_IN_SET(V.ID_PI_Entity, REPLACE(`@entityId`, ' ', '')))
      AND (IFNULL(`@objectId`, '') IN ('', '0') OR FIND_IN_SET(V.ID_PI_Establishment, REPLACE(`@objectId`, ' ', '')))
      AND (IFNULL(`@StartDate`, '') = '' OR V.CreationDate >= STR_TO_DATE(`@StartDate`, '%d/%m/%Y'))
      AND (IFNULL(`@EndDate`, '') = '' OR V.CreationDate < STR_TO_DATE(`@EndDate`, '%d/%m/%Y') + INTERVAL 1 DAY)
      AND (IFNULL(`@MyInspections`, 0) = 0 OR V.ID_User_Internal_Owner = `@UserID`);
    CALL TM_PageTasks(`@filterCondition`, `@pageSize`, `@pageIndex`, `@recordCount`);
END //

-- Client 1, vertical 1's task list: the client portal's, for one entity and establishment.
CREATE PROCEDURE udp_GetAllTaskList_1_1_sel_Paging(IN `@clientId` INT, IN `@entityId` BIGINT, IN `@objectId` BIGINT,
    IN `@StartDate` VARCHAR(10), IN `@EndDate` VARCHAR(10), IN `@filterCondition` TEXT, IN `@pageSize` INT, IN `@pageIndex` INT,
    IN `@scheduleId` INT, IN `@UserID` INT, IN `@MyInspections` TINYINT(1), OUT `@recordCount` BIGINT)
BEGIN
    CALL udp_CP_GetAllTaskList_1_1_sel_Paging(`@clientId`, `@entityId`, `@objectId`, `@StartDate`, `@EndDate`, `@filterCondition`,
        `@pageSize`, `@pageIndex`, `@scheduleId`, `@UserID`, `@MyInspections`, NULL, `@recordCount`);
END //

-- The notes of a project's tasks: those whose checklist execution belongs to the project.
CREATE PROCEDURE udp_GetProjectTaskDetail(IN `@ProjectID` BIGINT)
BEGIN
    SELECT D.ID, D.ID_TM_Task, D.Description, D.ImageName, D.ImageID, P.Code, IFNULL(V.ID_TM_Status, 0) AS ID_TM_STATUS,
           V.TaskTitle, V.ID_PI_ChecklistExecutionDetails, V.TaskStatus AS StatusDesc, V.CreationDate, V.ModifiedDate
    FROM TM_TaskDetail D
    JOIN TM_vwTask V ON V.ID = D.ID_TM_Task
    JOIN PI_Project P ON P.ID = V.ID_PI_Project
    WHERE P.ID = `@ProjectID`;
END //

DELIMITER ;
