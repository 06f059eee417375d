-- Stand-in for Oracle: MariaDB plays the server for tests and tries; not part of the program.
-- The catalog views the program queries, loaded by root into the test database.
CREATE SQL SECURITY INVOKER VIEW user_tables AS
  SELECT UPPER(TABLE_NAME) AS table_name FROM information_schema.TABLES
  WHERE TABLE_SCHEMA = DATABASE() AND TABLE_TYPE = 'BASE TABLE';
CREATE SQL SECURITY INVOKER VIEW user_segments AS
  SELECT DATA_LENGTH + INDEX_LENGTH AS bytes FROM information_schema.TABLES
  WHERE TABLE_SCHEMA = DATABASE() AND TABLE_TYPE = 'BASE TABLE';
CREATE SQL SECURITY INVOKER VIEW session_privs AS
  SELECT 'CREATE SESSION' AS privilege
  UNION SELECT CASE WHEN PRIVILEGE_TYPE = 'CREATE' THEN 'CREATE TABLE' ELSE PRIVILEGE_TYPE END
  FROM information_schema.SCHEMA_PRIVILEGES WHERE TABLE_SCHEMA = DATABASE();
