-- Rows for a run of AlertManager's alert pass (see run-alerts.sh): a partner, a manager and a staff member
-- with e-mail and mobile; a client and a job over their fees and WIP budgets; a diary task, a deadline, a
-- credit-control follow-up and an unbilled quote due this week; time posted short of the staff member's
-- accountable units; every section switched on for staff, partner and manager, by e-mail and SMS.
-- run-alerts.sh fills in {DAY} (the program's today) and {FREQ} (Just Once, Daily or Weekly) and sends it as
-- one batch through the SQL Server stand-in; earlier rows of the run (names 'AMRun ...') go first.
DELETE FROM AlertData WHERE ClientID IN (SELECT C.ID FROM Client C INNER JOIN Name N ON N.ID = C.NameID WHERE N.Name = 'AMRun Client Ltd');
DELETE FROM TimesheetAlertData WHERE StaffID IN (SELECT ID FROM Staff WHERE Name LIKE 'AMRun %');
DELETE FROM WIP WHERE StaffID IN (SELECT ID FROM Staff WHERE Name LIKE 'AMRun %');
DELETE FROM Task WHERE TaskDesc = 'AMRun review meeting';
DELETE FROM ClientDeadlineDates WHERE ClientID IN (SELECT C.ID FROM Client C INNER JOIN Name N ON N.ID = C.NameID WHERE N.Name = 'AMRun Client Ltd');
DELETE FROM ClientDeadlineDateSetup WHERE ClientID IN (SELECT C.ID FROM Client C INNER JOIN Name N ON N.ID = C.NameID WHERE N.Name = 'AMRun Client Ltd');
DELETE FROM Communication WHERE ClientID IN (SELECT C.ID FROM Client C INNER JOIN Name N ON N.ID = C.NameID WHERE N.Name = 'AMRun Client Ltd');
DELETE FROM Quote WHERE ClientID IN (SELECT C.ID FROM Client C INNER JOIN Name N ON N.ID = C.NameID WHERE N.Name = 'AMRun Client Ltd');
DELETE FROM Job WHERE Name = 'AMRun Audit 2026';
DELETE FROM Client WHERE NameID IN (SELECT ID FROM Name WHERE Name = 'AMRun Client Ltd');
DELETE FROM Name WHERE Name = 'AMRun Client Ltd';
DELETE FROM Staff WHERE Name LIKE 'AMRun %';

INSERT INTO Staff (Name, FirstName, Email1, Phone1, Mobile1, AccUnits, PartnerID, ManagerID) VALUES ('AMRun Paula Partner', 'Paula', 'paula@example.com', '07700900001', '07700900001', 40, 0, 0);
INSERT INTO Staff (Name, FirstName, Email1, Phone1, Mobile1, AccUnits, PartnerID, ManagerID) VALUES ('AMRun Mark Manager', 'Mark', 'mark@example.com', '07700900002', '07700900002', 40, 0, 0);
INSERT INTO Staff (Name, FirstName, Email1, Phone1, Mobile1, AccUnits, PartnerID, ManagerID)
  SELECT 'AMRun Sam Staff', 'Sam', 'sam@example.com', '07700900003', '07700900003', 40, P.ID, M.ID FROM Staff P, Staff M WHERE P.Name = 'AMRun Paula Partner' AND M.Name = 'AMRun Mark Manager';
INSERT INTO Name (Name) VALUES ('AMRun Client Ltd');
INSERT INTO Client (NameID, PartnerID, ManagerID, FeesBudget, FeesBalance, WIPBudget, WIPBalance)
  SELECT N.ID, S.PartnerID, S.ManagerID, 1000, 1500, 2000, 2600 FROM Name N, Staff S WHERE N.Name = 'AMRun Client Ltd' AND S.Name = 'AMRun Sam Staff';
INSERT INTO Job (Name, ClientID, PartnerID, ManagerID, FeesBudget, FeesBalance, WIPBudget, WIPBalance)
  SELECT 'AMRun Audit 2026', C.ID, C.PartnerID, C.ManagerID, 500, 800, 700, 950 FROM Client C INNER JOIN Name N ON N.ID = C.NameID WHERE N.Name = 'AMRun Client Ltd';
INSERT INTO WIP (StaffID, TranType, TranDate, Units) SELECT ID, 'Time', CONVERT(datetime, '{DAY}'), 12 FROM Staff WHERE Name = 'AMRun Sam Staff';
INSERT INTO Task (TaskType, ClientID, StartDateTime, TaskStatus, StaffID, AssignToID, TaskDesc)
  SELECT 'Meeting', C.ID, DATEADD(hour, 23, CONVERT(datetime, '{DAY}')), 'Open', S.ID, S.ID, 'AMRun review meeting'
  FROM Client C INNER JOIN Name N ON N.ID = C.NameID, Staff S WHERE N.Name = 'AMRun Client Ltd' AND S.Name = 'AMRun Sam Staff';
INSERT INTO DefineDeadlineDates (DescriptionDate) SELECT '2000-01-31' WHERE NOT EXISTS (SELECT * FROM DefineDeadlineDates WHERE DescriptionDate = '2000-01-31');
INSERT INTO DeadlineStatus (Description) SELECT 'Outstanding' WHERE NOT EXISTS (SELECT * FROM DeadlineStatus WHERE Description = 'Outstanding');
INSERT INTO ClientDeadlineDates (ClientID, DateDescID, DeadlineDate, StaffID, StatusID)
  SELECT C.ID, (SELECT MIN(ID) FROM DefineDeadlineDates WHERE DescriptionDate = '2000-01-31'), CONVERT(datetime, '{DAY}'), S.ID, (SELECT MIN(ID) FROM DeadlineStatus WHERE Description = 'Outstanding')
  FROM Client C INNER JOIN Name N ON N.ID = C.NameID, Staff S WHERE N.Name = 'AMRun Client Ltd' AND S.Name = 'AMRun Sam Staff';
INSERT INTO ClientDeadlineDateSetup (ClientID, DateID, Applicable)
  SELECT C.ID, (SELECT MIN(ID) FROM DefineDeadlineDates WHERE DescriptionDate = '2000-01-31'), 'Yes' FROM Client C INNER JOIN Name N ON N.ID = C.NameID WHERE N.Name = 'AMRun Client Ltd';
INSERT INTO CommType (Description) SELECT 'Credit Control' WHERE NOT EXISTS (SELECT * FROM CommType WHERE Description = 'Credit Control');
INSERT INTO CommStatus (Description) SELECT 'Open' WHERE NOT EXISTS (SELECT * FROM CommStatus WHERE Description = 'Open');
INSERT INTO Communication (ClientID, CommType, CallTypeID, StatusID, FollowupDate)
  SELECT C.ID, 'Phone', (SELECT MIN(ID) FROM CommType WHERE Description = 'Credit Control'), (SELECT MIN(ID) FROM CommStatus WHERE Description = 'Open'), DATEADD(hour, 22, CONVERT(datetime, '{DAY}'))
  FROM Client C INNER JOIN Name N ON N.ID = C.NameID WHERE N.Name = 'AMRun Client Ltd';
INSERT INTO Quote (ClientID, QuoteDate, Amount) SELECT C.ID, CONVERT(datetime, '{DAY}'), 1200 FROM Client C INNER JOIN Name N ON N.ID = C.NameID WHERE N.Name = 'AMRun Client Ltd';

-- The shared database may hold other programs' rows: NULL partner/manager/staff/client ids get the 0 that the
-- product's own classes write, ids of rows deleted since point at the ID 0 placeholder rows that a RelateCRM
-- database keeps, as the alert pass reads these ids with Convert.ToInt32 through its joins.
IF NOT EXISTS (SELECT * FROM Client WHERE ID = 0) INSERT INTO Client (ID, PartnerID, ManagerID) VALUES (0, 0, 0);
IF NOT EXISTS (SELECT * FROM Staff WHERE ID = 0) INSERT INTO Staff (ID, PartnerID, ManagerID) VALUES (0, 0, 0);
UPDATE Staff SET PartnerID = 0 WHERE PartnerID IS NULL;
UPDATE Staff SET ManagerID = 0 WHERE ManagerID IS NULL;
UPDATE Client SET PartnerID = 0 WHERE PartnerID IS NULL;
UPDATE Client SET ManagerID = 0 WHERE ManagerID IS NULL;
UPDATE Job SET PartnerID = 0 WHERE PartnerID IS NULL;
UPDATE Job SET ManagerID = 0 WHERE ManagerID IS NULL;
UPDATE Task SET AssignToID = 0 WHERE AssignToID IS NULL;
UPDATE Task SET StaffID = 0 WHERE StaffID IS NULL OR StaffID NOT IN (SELECT ID FROM Staff);
UPDATE Task SET ClientID = 0 WHERE ClientID IS NULL;
UPDATE ClientDeadlineDates SET StaffID = 0 WHERE StaffID IS NULL OR StaffID NOT IN (SELECT ID FROM Staff);
UPDATE Quote SET ClientID = 0 WHERE ClientID IS NULL OR ClientID NOT IN (SELECT ID FROM Client);
UPDATE Communication SET ClientID = 0 WHERE ClientID IS NULL OR ClientID NOT IN (SELECT ID FROM Client);
DELETE FROM AlertManagerSettings;
INSERT INTO AlertManagerSettings (Section, Active, Staff, EMail, SMS, Frequency, Partner, EMailPartner, SMSPartner, FrequencyPartner, Manager, EMailManager, SMSManager, FrequencyManager, ExtraEmail)
  SELECT S.Section, 'Yes', 'Yes', 'Yes', 'Yes', '{FREQ}', 'Yes', 'Yes', 'Yes', '{FREQ}', 'Yes', 'Yes', 'Yes', '{FREQ}', ''
  FROM (SELECT 'Timesheet' AS Section UNION SELECT 'Diary' UNION SELECT 'Deadlines' UNION SELECT 'FeesBudget' UNION SELECT 'JobFeesBudget'
        UNION SELECT 'WIPBudget' UNION SELECT 'JobWIPBudget' UNION SELECT 'Credit Control' UNION SELECT 'Quotes') S;
DELETE FROM MailSettings WHERE StaffID = 0;
INSERT INTO MailSettings (StaffID, AccountName, EMail, SMTPServer, SMTPPort, IsDefault, IsAuthenticate, OutSSL) VALUES (0, 'Relate Practice', 'alerts@example.com', '127.0.0.1', 2525, 'Yes', 'No', 'None');
