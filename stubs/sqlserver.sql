-- Stand-in for SQL Server's INFORMATION_SCHEMA, for PostgreSQL: a schema "INFORMATION_SCHEMA"
-- with the views that SqlServerService queries, over the user schemas. As in SQL Server,
-- ROUTINES.routine_definition holds the first 4000 characters of the CREATE text and
-- VIEWS.view_definition the whole of it. Load it into the database that the service's
-- connection string names:
--   psql -d DATABASE -f stubs/sqlserver.sql
CREATE SCHEMA IF NOT EXISTS "INFORMATION_SCHEMA";

-- QUOTENAME, OBJECT_ID (of a routine) and OBJECT_DEFINITION, which give a routine's whole text,
-- and the + that joins strings; the stand-in's connections have this schema on their search path.
CREATE OR REPLACE FUNCTION "INFORMATION_SCHEMA".quotename(name text) RETURNS text LANGUAGE sql IMMUTABLE
AS $$ SELECT '[' || replace(name, ']', ']]') || ']' $$;
CREATE OR REPLACE FUNCTION "INFORMATION_SCHEMA".object_id(name text) RETURNS oid LANGUAGE sql STABLE
AS $$ SELECT p.oid FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace
      WHERE "INFORMATION_SCHEMA".quotename(n.nspname) || '.' || "INFORMATION_SCHEMA".quotename(p.proname) = name LIMIT 1 $$;
CREATE OR REPLACE FUNCTION "INFORMATION_SCHEMA".object_definition(id oid) RETURNS text LANGUAGE sql STABLE
AS $$ SELECT regexp_replace(pg_get_functiondef(id), '^CREATE OR REPLACE ', 'CREATE ') $$;
DO $$ BEGIN
  IF NOT EXISTS (SELECT 1 FROM pg_operator WHERE oprname = '+' AND oprnamespace = '"INFORMATION_SCHEMA"'::regnamespace AND oprleft = 'text'::regtype AND oprright = 'text'::regtype) THEN
    CREATE OPERATOR "INFORMATION_SCHEMA".+ (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);
  END IF;
END $$;

CREATE OR REPLACE VIEW "INFORMATION_SCHEMA"."TABLES" AS
SELECT table_schema::text AS table_schema, table_name::text AS table_name, table_type::text AS table_type
FROM information_schema.tables
WHERE table_schema NOT IN ('pg_catalog', 'information_schema', 'INFORMATION_SCHEMA');

CREATE OR REPLACE VIEW "INFORMATION_SCHEMA"."VIEWS" AS
SELECT n.nspname::text AS table_schema, c.relname::text AS table_name,
       'CREATE VIEW ' || quote_ident(n.nspname) || '.' || quote_ident(c.relname) || ' AS' || chr(10) || pg_get_viewdef(c.oid) AS view_definition
FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace
WHERE c.relkind = 'v' AND n.nspname NOT IN ('pg_catalog', 'information_schema', 'INFORMATION_SCHEMA');

CREATE OR REPLACE VIEW "INFORMATION_SCHEMA"."ROUTINES" AS
SELECT n.nspname::text AS routine_schema, p.proname::text AS routine_name,
       CASE p.prokind WHEN 'p' THEN 'PROCEDURE' ELSE 'FUNCTION' END AS routine_type,
       left("INFORMATION_SCHEMA".object_definition(p.oid), 4000) AS routine_definition
FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace
WHERE p.prokind IN ('f', 'p') AND n.nspname NOT IN ('pg_catalog', 'information_schema', 'INFORMATION_SCHEMA');

CREATE OR REPLACE VIEW "INFORMATION_SCHEMA"."COLUMNS" AS
SELECT table_schema::text AS table_schema, table_name::text AS table_name, column_name::text AS column_name,
       ordinal_position::integer AS ordinal_position, data_type::text AS data_type
FROM information_schema.columns
WHERE table_schema NOT IN ('pg_catalog', 'information_schema', 'INFORMATION_SCHEMA');

CREATE OR REPLACE VIEW "INFORMATION_SCHEMA"."KEY_COLUMN_USAGE" AS
SELECT constraint_schema::text AS constraint_schema, constraint_name::text AS constraint_name,
       table_schema::text AS table_schema, table_name::text AS table_name, column_name::text AS column_name,
       ordinal_position::integer AS ordinal_position
FROM information_schema.key_column_usage;

CREATE OR REPLACE VIEW "INFORMATION_SCHEMA"."TABLE_CONSTRAINTS" AS
SELECT constraint_schema::text AS constraint_schema, constraint_name::text AS constraint_name,
       table_schema::text AS table_schema, table_name::text AS table_name, constraint_type::text AS constraint_type
FROM information_schema.table_constraints;

GRANT USAGE ON SCHEMA "INFORMATION_SCHEMA" TO PUBLIC;
GRANT SELECT ON ALL TABLES IN SCHEMA "INFORMATION_SCHEMA" TO PUBLIC;
