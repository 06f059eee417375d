-- Stored procedures of the 2.0.0.0 schema: SP_PURGE_ACTIONS deletes actions older than a date.
-- The reader drops the last ';' of a command and PL/SQL needs "END;", hence "END;;".
CREATE OR REPLACE PROCEDURE SP_PURGE_ACTIONS (P_OLDER_THAN IN DATE) AS
BEGIN DELETE FROM TBL_ACTIONS WHERE TIME_STAMP < P_OLDER_THAN; END;;
