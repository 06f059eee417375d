-- Stand-in for SQL Server: MariaDB plays the server for tests and tries; not part of the program.
-- The catalog views and function the program queries, loaded by root into the test database.
CREATE SQL SECURITY INVOKER VIEW sysobjects AS
  SELECT TABLE_NAME AS name, CASE WHEN TABLE_TYPE = 'VIEW' THEN 'V' ELSE 'U' END AS xtype
  FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE();
CREATE SQL SECURITY INVOKER VIEW sysfiles AS
  SELECT GREATEST(1, CEIL(COALESCE(SUM(DATA_LENGTH + INDEX_LENGTH), 0) / 8192)) AS size
  FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE();
CREATE FUNCTION IS_MEMBER(role VARCHAR(128) CHARACTER SET utf8mb3) RETURNS INT
  READS SQL DATA SQL SECURITY INVOKER
  RETURN EXISTS (SELECT 1 FROM information_schema.APPLICABLE_ROLES WHERE ROLE_NAME = role);
