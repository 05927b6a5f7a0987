-- Stand-in for Oracle's data dictionary, for PostgreSQL: the views that DBTFOracleConnector
-- reads, over PostgreSQL's catalogs. Names are upper-cased as Oracle stores unquoted names, and a
-- user's schema has the user's name. Load it into the database that the connection names:
--   psql -d DATABASE -f stubs/oracle.sql
CREATE OR REPLACE VIEW all_tab_columns AS
SELECT upper(c.table_schema) AS owner, upper(c.table_name) AS table_name, upper(c.column_name) AS column_name,
       CASE c.data_type WHEN 'text' THEN 'CLOB' WHEN 'character varying' THEN 'VARCHAR2' WHEN 'character' THEN 'CHAR'
            ELSE upper(c.data_type) END AS data_type,
       c.ordinal_position::integer AS column_id
FROM information_schema.columns c
WHERE c.table_schema NOT IN ('pg_catalog', 'information_schema');

CREATE OR REPLACE VIEW all_constraints AS
SELECT upper(n.nspname) AS owner, upper(k.conname) AS constraint_name, upper(t.relname) AS table_name,
       CASE k.contype WHEN 'p' THEN 'P' WHEN 'u' THEN 'U' WHEN 'f' THEN 'R' ELSE 'C' END AS constraint_type
FROM pg_constraint k JOIN pg_class t ON t.oid = k.conrelid JOIN pg_namespace n ON n.oid = t.relnamespace;

CREATE OR REPLACE VIEW all_cons_columns AS
SELECT upper(n.nspname) AS owner, upper(k.conname) AS constraint_name, upper(t.relname) AS table_name,
       upper(a.attname) AS column_name, u.position::integer AS position
FROM pg_constraint k JOIN pg_class t ON t.oid = k.conrelid JOIN pg_namespace n ON n.oid = t.relnamespace
CROSS JOIN LATERAL unnest(k.conkey) WITH ORDINALITY AS u(attnum, position)
JOIN pg_attribute a ON a.attrelid = t.oid AND a.attnum = u.attnum;

CREATE OR REPLACE VIEW all_views AS
SELECT upper(schemaname) AS owner, upper(viewname) AS view_name, definition AS text_vc
FROM pg_views
WHERE schemaname NOT IN ('pg_catalog', 'information_schema');

CREATE OR REPLACE VIEW all_procedures AS
SELECT upper(n.nspname) AS owner, upper(p.proname) AS object_name,
       CASE p.prokind WHEN 'p' THEN 'PROCEDURE' ELSE 'FUNCTION' END AS object_type
FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace
WHERE p.prokind IN ('f', 'p') AND n.nspname NOT IN ('pg_catalog', 'information_schema');

-- Each routine's definition line by line, each line with its line feed, without the leading
-- "CREATE OR REPLACE " that the connector adds itself.
CREATE OR REPLACE VIEW all_source AS
SELECT upper(n.nspname) AS owner, upper(p.proname) AS name,
       CASE p.prokind WHEN 'p' THEN 'PROCEDURE' ELSE 'FUNCTION' END AS type,
       s.line::integer AS line, s.text || chr(10) AS text
FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace
CROSS JOIN LATERAL regexp_split_to_table(rtrim(regexp_replace(pg_get_functiondef(p.oid), '^CREATE OR REPLACE ', ''), chr(10)), chr(10))
     WITH ORDINALITY AS s(text, line)
WHERE p.prokind IN ('f', 'p') AND n.nspname NOT IN ('pg_catalog', 'information_schema');

GRANT SELECT ON all_tab_columns, all_constraints, all_cons_columns, all_views, all_procedures, all_source TO PUBLIC;
