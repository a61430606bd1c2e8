-- TaskManager's stored procedures. Parameters keep their T-SQL names, quoted (`@ID`), so that the
-- names the library sends match; a parameter a call leaves out arrives as NULL.
DELIMITER //

CREATE FUNCTION fn_PriorityCode(`@Priority` INT) RETURNS VARCHAR(2) DETERMINISTIC
    RETURN CASE `@Priority` WHEN 1 THEN 'H' WHEN 2 THEN 'M' WHEN 3 THEN 'L' END //

CREATE FUNCTION fn_SeverityCode(`@Severity` INT) RETURNS VARCHAR(2) DETERMINISTIC
    RETURN CASE `@Severity` WHEN 1 THEN 'CR' WHEN 2 THEN 'MA' WHEN 3 THEN 'MI' END //

-- Inserts the task when @ID is 0, else updates it; a parameter that comes as NULL leaves its
-- column as it is. Without @ID_TM_Status the status is the first one of type @StatusType.
CREATE PROCEDURE udp_UpdateTask(
    IN `@ID` BIGINT, IN `@TaskTitle` VARCHAR(1000), IN `@ID_TM_Status` BIGINT, IN `@StatusType` VARCHAR(10),
    IN `@InspectionResult` VARCHAR(1000), IN `@ID_PI_ChecklistExecutionDetails` BIGINT, IN `@DueDate` DATETIME,
    IN `@ID_User_Internal_Owner` BIGINT, IN `@ID_User_External_Owner` BIGINT, IN `@CreateUserId` BIGINT,
    IN `@ModifiedUserId` BIGINT, IN `@Priority` INT, IN `@Severity` INT, IN `@isShowContactUsers` TINYINT(1),
    IN `@ID_PI_TaskType` BIGINT, IN `@AgendamentorId` INT, IN `@BPMTaskId` BIGINT,
    IN `@ParentTaskId` BIGINT, IN `@RootCause` TEXT, IN `@CorrectiveAction` TEXT, IN `@SubTaskCategory` INT,
    IN `@ISOClause` VARCHAR(200), IN `@ID_PI_Establishment` BIGINT, IN `@ID_PI_Contact` BIGINT, IN `@EntityID` BIGINT,
    IN `@ProductID` BIGINT, IN `@ID_PI_TaskWorkFlow` BIGINT, IN `@ID_PI_TaskWorkflowExecutionDetails` BIGINT,
    IN `@HorizontalDeployment` INT, IN `@HDDate` DATETIME, IN `@HorizontalDescription` TEXT, IN `@NCClassification` INT)
BEGIN
    DECLARE taskId BIGINT DEFAULT IFNULL(`@ID`, 0);
    DECLARE statusId BIGINT DEFAULT `@ID_TM_Status`;
    IF statusId IS NULL THEN
        SELECT ID INTO statusId FROM TM_Status WHERE StatusType = `@StatusType` ORDER BY ID LIMIT 1;
    END IF;
    IF taskId = 0 THEN
        INSERT INTO TM_TASK (CreationDate) VALUES (NOW());
        SET taskId = LAST_INSERT_ID();
    END IF;
    UPDATE TM_TASK SET
        TaskTitle = IFNULL(`@TaskTitle`, TaskTitle),
        ID_TM_Status = IFNULL(statusId, ID_TM_Status),
        InspectionResult = IFNULL(`@InspectionResult`, InspectionResult),
        ID_PI_ChecklistExecutionDetails = IFNULL(`@ID_PI_ChecklistExecutionDetails`, ID_PI_ChecklistExecutionDetails),
        DueDate = IFNULL(`@DueDate`, DueDate),
        ID_User_Internal_Owner = IFNULL(`@ID_User_Internal_Owner`, ID_User_Internal_Owner),
        ID_User_External_Owner = IFNULL(`@ID_User_External_Owner`, ID_User_External_Owner),
        CreateUserId = IFNULL(`@CreateUserId`, CreateUserId),
        ModifiedUserId = IFNULL(`@ModifiedUserId`, ModifiedUserId),
        Priority = IFNULL(`@Priority`, Priority),
        Severity = IFNULL(`@Severity`, Severity),
        isShowContactUsers = IFNULL(`@isShowContactUsers`, isShowContactUsers),
        ID_PI_TaskType = IFNULL(NULLIF(`@ID_PI_TaskType`, 0), ID_PI_TaskType),
        AgendamentorId_CH_tblAgendamentor = IFNULL(`@AgendamentorId`, AgendamentorId_CH_tblAgendamentor),
        ID_PI_BPMTaskDetails = IFNULL(`@BPMTaskId`, ID_PI_BPMTaskDetails),
        ParentTaskId = IFNULL(`@ParentTaskId`, ParentTaskId),
        RootCause = IFNULL(`@RootCause`, RootCause),
        CorrectiveAction = IFNULL(`@CorrectiveAction`, CorrectiveAction),
        SubTaskCategory = IFNULL(`@SubTaskCategory`, SubTaskCategory),
        ISOClause = IFNULL(`@ISOClause`, ISOClause),
        ID_PI_Establishment = IFNULL(`@ID_PI_Establishment`, ID_PI_Establishment),
        ID_PI_Contact = IFNULL(`@ID_PI_Contact`, ID_PI_Contact),
        ID_PI_Entity = IFNULL(NULLIF(`@EntityID`, 0), ID_PI_Entity),
        ID_PI_TaskWorkFlow = IFNULL(`@ID_PI_TaskWorkFlow`, ID_PI_TaskWorkFlow),
        ID_PI_TaskWorkflowExecutionDetails = IFNULL(`@ID_PI_TaskWorkflowExecutionDetails`, ID_PI_TaskWorkflowExecutionDetails),
        HorizontalDeployment = IFNULL(`@HorizontalDeployment`, HorizontalDeployment),
        HDDate = IFNULL(`@HDDate`, HDDate),
        HorizontalDescription = IFNULL(`@HorizontalDescription`, HorizontalDescription),
        NCClassification = IFNULL(`@NCClassification`, NCClassification),
        ModifiedDate = IF(IFNULL(`@ID`, 0) = 0, ModifiedDate, NOW())
    WHERE ID = taskId;
    UPDATE PI_ChecklistExecutionDetails SET IsTaskCreated = 1 WHERE ID = `@ID_PI_ChecklistExecutionDetails`;
    SELECT taskId AS ID;
END //

-- The task of a checklist execution detail, Priority and Severity as codes.
CREATE PROCEDURE udp_GetTask(IN `@userId` BIGINT, IN `@taskActivityId` BIGINT, IN `@ID_PI_ChecklistExecutionDetails` BIGINT,
    IN `@businessverticalId` BIGINT, IN `@TaskId` BIGINT)
BEGIN
    SELECT V.*, fn_PriorityCode(V.PriorityValue) AS Priority, fn_SeverityCode(V.SeverityValue) AS Severity
    FROM TM_vwTask V WHERE V.ID_PI_ChecklistExecutionDetails = `@ID_PI_ChecklistExecutionDetails`
    ORDER BY V.ID DESC LIMIT 1;
END //

-- A task by id, Priority and Severity as numbers in text.
CREATE PROCEDURE GetTaskbyId(IN `@ID` BIGINT, IN `@userId` BIGINT, IN `@taskActivityId` BIGINT, IN `@businessverticalId` BIGINT)
BEGIN
    SELECT V.*, CAST(V.PriorityValue AS CHAR) AS Priority, CAST(V.SeverityValue AS CHAR) AS Severity
    FROM TM_vwTask V WHERE V.ID = `@ID`;
END //

-- Note @ID when it is above 0; else the notes of task @ID_TM_Task: all of them when @ParentId is
-- 0, the replies of note @ParentId otherwise.
CREATE PROCEDURE udp_GetTaskDetail(IN `@ID` BIGINT, IN `@ID_TM_Task` BIGINT, IN `@ParentId` BIGINT)
BEGIN
    SELECT D.ID, D.ID_TM_Task, D.Description, D.ImageName, D.ImageID, D.ParentId, D.ID_TM_Status, D.CreationDate,
           D.CreateUserId_Internal, D.CreateUserId_External, IFNULL(E.EmployeeName, X.UserId) AS CreatedUser,
           CAST(CAST((SELECT COUNT(*) FROM TM_TaskDetail I WHERE (I.ID = D.ID OR I.ParentId = D.ID) AND I.ImageID IS NOT NULL)
                AS DECIMAL(8, 0)) AS INT) AS ImageCount
    FROM TM_TaskDetail D
    LEFT JOIN CH_tblEmployeebasics E ON E.EmployeeId = D.CreateUserId_Internal
    LEFT JOIN PI_ExternalUsers X ON X.Id = D.CreateUserId_External
    WHERE IF(`@ID` > 0, D.ID = `@ID`,
             D.ID_TM_Task = `@ID_TM_Task` AND (IFNULL(`@ParentId`, 0) = 0 OR D.ParentId = `@ParentId`));
END //

CREATE PROCEDURE udp_UpdateTaskDetail(IN `@ID` BIGINT, IN `@ID_TM_Task` BIGINT, IN `@Description` TEXT,
    IN `@ImageName` VARCHAR(500), IN `@ImageId` VARCHAR(500), IN `@ParentId` BIGINT, IN `@CreateUserId_Internal` BIGINT,
    IN `@CreateUserId_External` BIGINT, IN `@ModifiedUserId_Internal` BIGINT, IN `@ImageChangeType` VARCHAR(1),
    IN `@ModifiedUserId_External` BIGINT, IN `@ID_TM_Status` BIGINT, IN `@Latitude` DOUBLE, IN `@Longitude` DOUBLE)
BEGIN
    DECLARE detailId BIGINT DEFAULT IFNULL(`@ID`, 0);
    IF detailId = 0 THEN
        INSERT INTO TM_TaskDetail (ID_TM_Task, CreateUserId_Internal, CreateUserId_External, CreationDate)
        VALUES (`@ID_TM_Task`, `@CreateUserId_Internal`, `@CreateUserId_External`, NOW());
        SET detailId = LAST_INSERT_ID();
    END IF;
    UPDATE TM_TaskDetail SET Description = `@Description`, ImageName = `@ImageName`, ImageID = `@ImageId`,
        ParentId = `@ParentId`, ModifiedUserId_Internal = `@ModifiedUserId_Internal`,
        ModifiedUserId_External = `@ModifiedUserId_External`, ImageChangeType = `@ImageChangeType`,
        ID_TM_Status = `@ID_TM_Status`, Latitude = `@Latitude`, Longitude = `@Longitude`,
        ModifiedDate = IF(IFNULL(`@ID`, 0) = 0, NULL, NOW())
    WHERE ID = detailId;
    SELECT detailId AS ID;
END //

-- Deletes note @ID with its replies or, without @ID, every note of task @ID_TM_Task. Selects
-- how many of that note or task there were.
CREATE PROCEDURE udp_DeleteTaskDetails(IN `@ID` BIGINT, IN `@ID_TM_Task` BIGINT)
BEGIN
    DECLARE found BIGINT;
    IF IFNULL(`@ID`, 0) > 0 THEN
        SELECT COUNT(*) INTO found FROM TM_TaskDetail WHERE ID = `@ID`;
        DELETE FROM TM_TaskDetail WHERE ID = `@ID` OR ParentId = `@ID`;
    ELSE
        SELECT COUNT(*) INTO found FROM TM_TASK WHERE ID = `@ID_TM_Task`;
        DELETE FROM TM_TaskDetail WHERE ID_TM_Task = `@ID_TM_Task`;
    END IF;
    SELECT found;
END //

CREATE PROCEDURE udp_DeleteTask(IN `@ID` BIGINT)
BEGIN
    DELETE FROM TM_TASK WHERE ID = `@ID`;
END //

-- Clears the mark of task @ID on its checklist execution detail.
CREATE PROCEDURE udp_UpdateTaskExecutionDetails(IN `@ID` BIGINT)
BEGIN
    UPDATE PI_ChecklistExecutionDetails CED JOIN TM_TASK T ON T.ID_PI_ChecklistExecutionDetails = CED.ID
    SET CED.IsTaskCreated = 0 WHERE T.ID = `@ID`;
END //

CREATE PROCEDURE udp_UpdateTaskType(IN `@checklistExecutionDetatisId` BIGINT, IN `@checklistConfigurationId` BIGINT)
BEGIN
    UPDATE TM_TASK SET ID_PI_TaskType = (SELECT ID_PI_TaskType FROM PI_ChecklistConfiguration WHERE ID = `@checklistConfigurationId`)
    WHERE ID_PI_ChecklistExecutionDetails = `@checklistExecutionDetatisId`;
END //

CREATE PROCEDURE udp_UpdateTaskWorkFlowExecutionDetails(IN `@ID` BIGINT, IN `@ID_PI_TaskWorkFlow` BIGINT,
    IN `@ID_PI_TaskWorkflowExecutionDetails` BIGINT)
BEGIN
    UPDATE TM_TASK SET ID_PI_TaskWorkFlow = `@ID_PI_TaskWorkFlow`,
        ID_PI_TaskWorkflowExecutionDetails = `@ID_PI_TaskWorkflowExecutionDetails`
    WHERE ID = `@ID`;
    SELECT ID FROM TM_TASK WHERE ID = `@ID`;
END //

CREATE PROCEDURE udp_GetTaskManagerForTaskWorkFlowExecutionDetailCreation(IN `@ID_TM_Task` BIGINT)
BEGIN
    SELECT T.ID, T.TaskTitle AS TaskName, T.DueDate, T.ID_User_Internal_Owner AS InternalUser, T.CreateUserId AS CreatedUser,
           V.AgendamentorId_CH_tblAgendamentor AS AgentID, P.WBS, T.IsNonConformity,
           V.PIServiceTypeId_PI_tblMasterServicetype AS PIServiceTypeId,
           TT.ID_PI_TaskWorkFlow AS TaskWorkFlowId, TT.ID_PI_EscalationWorkFlow AS EscalationWorkFlowId
    FROM TM_TASK T
    JOIN TM_vwTask V ON V.ID = T.ID
    LEFT JOIN PI_Project P ON P.ID = V.ID_PI_Project
    LEFT JOIN PI_TaskType TT ON TT.ID = T.ID_PI_TaskType
    WHERE T.ID = `@ID_TM_Task`;
END //

DELIMITER ;
