-- Stand-in for SQL Server's system view SYSOBJECTS, which MariaDB lacks: one row a stored
-- procedure of this database, NAME and TYPE 'P', as CheckEnterpriceConfiguration reads it.
CREATE OR REPLACE VIEW SYSOBJECTS AS
SELECT ROUTINE_NAME AS NAME, 'P' AS TYPE FROM information_schema.ROUTINES
WHERE ROUTINE_SCHEMA = DATABASE() AND ROUTINE_TYPE = 'PROCEDURE';
