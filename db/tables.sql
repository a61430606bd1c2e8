-- The tables of TaskManager's database, with the reference rows that the jobs need.
-- Table names are spelled as the given SQL spells them: MariaDB on Linux tells their case apart.

CREATE TABLE PI_Translation (
    ClientId INT NOT NULL,
    VerticalId BIGINT NOT NULL,
    LanguageId INT NOT NULL,
    ResourceKey VARCHAR(200) NOT NULL,
    ResourceValue VARCHAR(4000) NOT NULL,
    PRIMARY KEY (ClientId, VerticalId, LanguageId, ResourceKey)
);

CREATE TABLE TM_Status (
    ID BIGINT NOT NULL PRIMARY KEY,
    Description VARCHAR(100) NOT NULL,
    StatusType VARCHAR(10) NOT NULL
);
INSERT INTO TM_Status (ID, Description, StatusType) VALUES (1, 'Open', 'N'), (2, 'Completed', 'C'), (3, 'Closed', 'F');

CREATE TABLE PI_TaskType (
    ID BIGINT NOT NULL PRIMARY KEY,
    Description VARCHAR(200) NOT NULL,
    ID_PI_TaskWorkFlow BIGINT NULL,
    ID_PI_EscalationWorkFlow BIGINT NULL
);
INSERT INTO PI_TaskType (ID, Description) VALUES (1, 'Corrective action'), (2, 'Preventive action'), (3, 'Non-conformity');

CREATE TABLE PI_ChecklistConfiguration (
    ID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ID_PI_TaskType BIGINT NULL
);

CREATE TABLE CH_tblEmployeebasics (
    EmployeeId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    EmployeeName VARCHAR(200) NULL,
    EmailId VARCHAR(200) NULL
);

CREATE TABLE PI_ExternalUsers (
    Id BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    UserId VARCHAR(200) NULL,
    Email VARCHAR(200) NULL
);

CREATE TABLE PI_Contacts (
    ID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ContactName VARCHAR(200) NULL,
    EMail VARCHAR(200) NULL
);

CREATE TABLE PI_ENTITY (
    ID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    NAME VARCHAR(200) NULL
);

CREATE TABLE PI_ESTABLISHMENT (
    ID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    NAMEOFESTABLISHMENT VARCHAR(200) NULL
);

CREATE TABLE PI_ExternalUsers_Entity_Object (
    ID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ID_PI_EXTERNALUSERS BIGINT NOT NULL,
    ID_PI_ENTITY BIGINT NULL,
    ID_PI_ESTABLISHMENT BIGINT NULL
);

CREATE TABLE PI_Project (
    ID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Code VARCHAR(50) NOT NULL,
    WBS VARCHAR(100) NULL
);

-- A schedule of inspections.
CREATE TABLE CH_tblAgendamentor (
    AgendamentorId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Code VARCHAR(50) NULL,
    InspectorId BIGINT NULL,
    PIServiceTypeId_PI_tblMasterServicetype INT NULL
);

CREATE TABLE PI_ChecklistExecution (
    ID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    AgendamentorId_CH_tblAgendamentor INT NULL,
    Checklist VARCHAR(200) NULL,
    InspectionDate DATETIME NULL,
    ID_PI_Establishment BIGINT NULL,
    ID_PI_Project BIGINT NULL
);

-- One answered question of a checklist execution; IsTaskCreated marks that a task follows it up.
CREATE TABLE PI_ChecklistExecutionDetails (
    ID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ID_PI_ChecklistExecution BIGINT NOT NULL,
    QuestionID BIGINT NULL,
    Question VARCHAR(1000) NULL,
    Answer VARCHAR(1000) NULL,
    ScaleValue DECIMAL(10, 2) NULL,
    ScaleColor VARCHAR(20) NULL,
    ImediateLevel VARCHAR(50) NULL,
    IsTaskCreated TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE TM_TASK (
    ID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    TaskTitle VARCHAR(1000) NULL,
    ID_TM_Status BIGINT NULL,
    InspectionResult VARCHAR(1000) NULL,
    ID_PI_ChecklistExecutionDetails BIGINT NULL,
    DueDate DATETIME NULL,
    ID_User_Internal_Owner BIGINT NULL,
    ID_User_External_Owner BIGINT NULL,
    CreateUserId BIGINT NULL,
    ModifiedUserId BIGINT NULL,
    CreationDate DATETIME NOT NULL,
    ModifiedDate DATETIME NULL,
    Priority INT NOT NULL DEFAULT 0,
    Severity INT NOT NULL DEFAULT 0,
    isShowContactUsers TINYINT(1) NOT NULL DEFAULT 0,
    ID_PI_TaskType BIGINT NULL,
    AgendamentorId_CH_tblAgendamentor INT NULL,
    ID_PI_BPMTaskDetails BIGINT NULL,
    ParentTaskId BIGINT NOT NULL DEFAULT 0,
    RootCause TEXT NULL,
    CorrectiveAction TEXT NULL,
    ISOClause VARCHAR(200) NULL,
    ID_PI_Establishment BIGINT NULL,
    ID_PI_Contact BIGINT NULL,
    ID_PI_Entity BIGINT NULL,
    ID_PI_TaskWorkFlow BIGINT NULL,
    ID_PI_TaskWorkflowExecutionDetails BIGINT NULL,
    SubTaskCategory INT NULL,
    HorizontalDeployment INT NULL,
    HDDate DATETIME NULL,
    HorizontalDescription TEXT NULL,
    NCClassification INT NULL,
    IsNonConformity TINYINT(1) NOT NULL DEFAULT 0
);

-- A task's notes. A note with a ParentId is a reply to that note, or one more image of it.
CREATE TABLE TM_TaskDetail (
    ID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ID_TM_Task BIGINT NOT NULL,
    Description TEXT NULL,
    ImageName VARCHAR(500) NULL,
    ImageID VARCHAR(500) NULL,
    ParentId BIGINT NULL,
    CreateUserId_Internal BIGINT NULL,
    CreateUserId_External BIGINT NULL,
    ModifiedUserId_Internal BIGINT NULL,
    ModifiedUserId_External BIGINT NULL,
    ImageChangeType VARCHAR(1) NULL,
    ID_TM_Status BIGINT NULL,
    Latitude DOUBLE NULL,
    Longitude DOUBLE NULL,
    CreationDate DATETIME NOT NULL,
    ModifiedDate DATETIME NULL
);

-- A task with the names and codes that its readers show, from its status, type, checklist
-- execution and detail, schedule, establishment and people. Priority and Severity stay numbers.
CREATE VIEW TM_vwTask AS
SELECT T.ID, T.TaskTitle, T.ID_TM_Status, S.Description AS TaskStatus, S.StatusType, T.InspectionResult,
       T.ID_PI_ChecklistExecutionDetails, T.DueDate,
       T.ID_User_Internal_Owner, T.ID_User_External_Owner, T.CreateUserId, T.CreationDate, T.ModifiedDate,
       CED.QuestionID, CED.Question, CED.Answer, CED.ScaleValue, CED.ScaleColor, CED.ImediateLevel,
       CED.ID_PI_ChecklistExecution, CE.Checklist, CE.InspectionDate, CE.ID_PI_Project,
       CR.EmployeeName AS CreatedUser, INSP.EmployeeName AS Inspector, AG.Code AS InspectionCode,
       ES.NAMEOFESTABLISHMENT AS NameofEstablishment,
       IF(T.isShowContactUsers, CT.ContactName, OWN.EmployeeName) AS AssignedTo,
       T.Priority AS PriorityValue, T.Severity AS SeverityValue, T.isShowContactUsers,
       T.ID_PI_TaskType, TT.Description AS TaskTypeDescription,
       IFNULL(T.AgendamentorId_CH_tblAgendamentor, CE.AgendamentorId_CH_tblAgendamentor) AS AgendamentorId_CH_tblAgendamentor,
       AG.PIServiceTypeId_PI_tblMasterServicetype, T.ID_PI_BPMTaskDetails, T.ISOClause, T.CorrectiveAction, T.RootCause,
       IFNULL(T.ID_PI_Establishment, CE.ID_PI_Establishment) AS ID_PI_Establishment, T.ParentTaskId,
       T.ID_PI_Contact, T.ID_PI_Entity, T.ID_PI_TaskWorkFlow, T.ID_PI_TaskWorkflowExecutionDetails,
       T.SubTaskCategory, T.HorizontalDeployment, T.HDDate, T.HorizontalDescription, T.NCClassification
FROM TM_TASK T
LEFT JOIN TM_Status S ON S.ID = T.ID_TM_Status
LEFT JOIN PI_TaskType TT ON TT.ID = T.ID_PI_TaskType
LEFT JOIN PI_ChecklistExecutionDetails CED ON CED.ID = T.ID_PI_ChecklistExecutionDetails
LEFT JOIN PI_ChecklistExecution CE ON CE.ID = CED.ID_PI_ChecklistExecution
LEFT JOIN CH_tblAgendamentor AG ON AG.AgendamentorId = IFNULL(T.AgendamentorId_CH_tblAgendamentor, CE.AgendamentorId_CH_tblAgendamentor)
LEFT JOIN PI_ESTABLISHMENT ES ON ES.ID = IFNULL(T.ID_PI_Establishment, CE.ID_PI_Establishment)
LEFT JOIN CH_tblEmployeebasics CR ON CR.EmployeeId = T.CreateUserId
LEFT JOIN CH_tblEmployeebasics INSP ON INSP.EmployeeId = AG.InspectorId
LEFT JOIN CH_tblEmployeebasics OWN ON OWN.EmployeeId = T.ID_User_Internal_Owner
LEFT JOIN PI_Contacts CT ON CT.ID = T.ID_User_Internal_Owner;
