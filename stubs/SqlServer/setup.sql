-- Stands in for Microsoft SQL Server: what the stand-in creates once in each PostgreSQL database it serves:
-- schema dbo, case-insensitive text (citext), T-SQL's built-in functions, the + operator on strings,
-- the sys catalog views and INFORMATION_SCHEMA the product and DbUp query, and the fixed database roles.
CREATE EXTENSION IF NOT EXISTS citext SCHEMA public;
CREATE SCHEMA IF NOT EXISTS dbo;
CREATE SCHEMA tsql;
CREATE SCHEMA sys;
CREATE SCHEMA tsql_is;

-- How DDL spelled each name (PostgreSQL keeps them folded to lower case).
CREATE TABLE tsql.names (lname text PRIMARY KEY, name text NOT NULL);
-- Stored procedures, kept as T-SQL and run by the stand-in.
CREATE TABLE tsql.procedures (id serial, name text PRIMARY KEY, body text NOT NULL, created timestamp NOT NULL DEFAULT localtimestamp);

CREATE OPERATOR tsql.+ (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);

CREATE FUNCTION tsql.spell(text) RETURNS citext LANGUAGE sql STABLE AS $$ SELECT coalesce((SELECT name FROM tsql.names WHERE lname = $1), $1)::citext $$;
CREATE FUNCTION tsql.getdate() RETURNS timestamp LANGUAGE sql STABLE AS $$ SELECT statement_timestamp()::timestamp(3) $$;
CREATE FUNCTION tsql.getutcdate() RETURNS timestamp LANGUAGE sql STABLE AS $$ SELECT (statement_timestamp() AT TIME ZONE 'utc')::timestamp(3) $$;
CREATE FUNCTION tsql.suser_sname() RETURNS citext LANGUAGE sql STABLE AS $$ SELECT session_user::text::citext $$;
CREATE FUNCTION tsql.user_name() RETURNS citext LANGUAGE sql STABLE AS $$ SELECT 'dbo'::citext $$;
-- As its owner, so that any login gets the identity it inserted (SQL Server asks no right for it).
CREATE FUNCTION tsql.scope_identity() RETURNS numeric LANGUAGE plpgsql SECURITY DEFINER AS $$ BEGIN RETURN lastval(); EXCEPTION WHEN others THEN RETURN NULL; END $$;
CREATE FUNCTION tsql.len(text) RETURNS int LANGUAGE sql IMMUTABLE AS $$ SELECT length(rtrim($1)) $$;
CREATE FUNCTION tsql.datalength(text) RETURNS int LANGUAGE sql IMMUTABLE AS $$ SELECT octet_length(convert_to($1, 'UTF8')) $$;
CREATE FUNCTION tsql.charindex(text, text, int DEFAULT 1) RETURNS int LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE WHEN coalesce($3, 1) <= 1 THEN strpos(lower($2), lower($1))
              ELSE coalesce(nullif(strpos(lower(substr($2, $3)), lower($1)), 0) + $3 - 1, 0) END $$;
CREATE FUNCTION tsql.space(int) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT repeat(' ', $1) $$;
CREATE FUNCTION tsql.stuff(text, int, int, text) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT overlay($1 placing $4 from $2 for $3) $$;
CREATE FUNCTION tsql.quotename(text, text DEFAULT '[') RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE WHEN $2 = '''' THEN '''' || replace($1, '''', '''''') || ''''
              WHEN $2 = '"' THEN '"' || replace($1, '"', '""') || '"'
              ELSE '[' || replace($1, ']', ']]') || ']' END $$;
CREATE FUNCTION tsql.round(double precision, int) RETURNS double precision LANGUAGE sql IMMUTABLE AS $$ SELECT round($1::numeric, $2)::double precision $$;
CREATE FUNCTION tsql.year(timestamp) RETURNS int LANGUAGE sql IMMUTABLE AS $$ SELECT extract(year FROM $1)::int $$;
CREATE FUNCTION tsql.month(timestamp) RETURNS int LANGUAGE sql IMMUTABLE AS $$ SELECT extract(month FROM $1)::int $$;
CREATE FUNCTION tsql.day(timestamp) RETURNS int LANGUAGE sql IMMUTABLE AS $$ SELECT extract(day FROM $1)::int $$;
CREATE FUNCTION tsql.datepart(text, timestamp) RETURNS int LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE $1 WHEN 'weekday' THEN extract(dow FROM $2)::int + 1 WHEN 'dayofyear' THEN extract(doy FROM $2)::int
                 WHEN 'quarter' THEN extract(quarter FROM $2)::int ELSE date_part($1, $2)::int END $$;
CREATE FUNCTION tsql.dateadd(text, int, timestamp) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$
  SELECT $3 + $2 * CASE $1 WHEN 'year' THEN interval '1 year' WHEN 'quarter' THEN interval '3 months' WHEN 'month' THEN interval '1 month'
    WHEN 'week' THEN interval '7 days' WHEN 'hour' THEN interval '1 hour' WHEN 'minute' THEN interval '1 minute'
    WHEN 'second' THEN interval '1 second' WHEN 'millisecond' THEN interval '1 millisecond' ELSE interval '1 day' END $$;
CREATE FUNCTION tsql.datediff(text, timestamp, timestamp) RETURNS int LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE $1
    WHEN 'year' THEN extract(year FROM $3)::int - extract(year FROM $2)::int
    WHEN 'quarter' THEN (extract(year FROM $3)::int * 4 + extract(quarter FROM $3)::int) - (extract(year FROM $2)::int * 4 + extract(quarter FROM $2)::int)
    WHEN 'month' THEN (extract(year FROM $3)::int * 12 + extract(month FROM $3)::int) - (extract(year FROM $2)::int * 12 + extract(month FROM $2)::int)
    WHEN 'week' THEN ((date_trunc('week', $3 + interval '1 day')::date - date_trunc('week', $2 + interval '1 day')::date) / 7)
    WHEN 'hour' THEN (extract(epoch FROM date_trunc('hour', $3) - date_trunc('hour', $2)) / 3600)::int
    WHEN 'minute' THEN (extract(epoch FROM date_trunc('minute', $3) - date_trunc('minute', $2)) / 60)::int
    WHEN 'second' THEN extract(epoch FROM date_trunc('second', $3) - date_trunc('second', $2))::int
    ELSE $3::date - $2::date END $$;
CREATE FUNCTION tsql.isnumeric(text) RETURNS int LANGUAGE plpgsql IMMUTABLE AS $$ BEGIN PERFORM $1::numeric; RETURN 1; EXCEPTION WHEN others THEN RETURN 0; END $$;
CREATE FUNCTION tsql.isjson(text) RETURNS int LANGUAGE plpgsql IMMUTABLE AS $$
  BEGIN IF $1 IS NULL THEN RETURN NULL; END IF; PERFORM $1::jsonb; RETURN 1; EXCEPTION WHEN others THEN RETURN 0; END $$;
CREATE FUNCTION tsql.json_value(text, text) RETURNS citext LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE WHEN jsonb_typeof(v) IN ('object', 'array') THEN NULL ELSE v #>> '{}' END
  FROM (SELECT jsonb_path_query_first($1::jsonb, $2::jsonpath) v) x $$;
CREATE FUNCTION tsql.openjson(text) RETURNS TABLE ("key" citext, "value" citext, "type" int) LANGUAGE sql IMMUTABLE AS $$
  SELECT k::citext, CASE WHEN jsonb_typeof(e) IN ('object', 'array') THEN e::text ELSE e #>> '{}' END::citext,
         CASE jsonb_typeof(e) WHEN 'null' THEN 0 WHEN 'string' THEN 1 WHEN 'number' THEN 2 WHEN 'boolean' THEN 3 WHEN 'array' THEN 4 ELSE 5 END
  FROM (SELECT (o - 1)::text k, e FROM jsonb_array_elements(CASE WHEN jsonb_typeof($1::jsonb) = 'array' THEN $1::jsonb ELSE '[]' END) WITH ORDINALITY a(e, o)
        UNION ALL
        SELECT k, e FROM jsonb_each(CASE WHEN jsonb_typeof($1::jsonb) = 'object' THEN $1::jsonb ELSE '{}' END) b(k, e)) x $$;
-- A value as FOR JSON writes it (bit, here smallint, as true/false).
CREATE FUNCTION tsql.jv(anyelement) RETURNS json LANGUAGE plpgsql IMMUTABLE AS $$
  BEGIN IF pg_typeof($1) = 'smallint'::regtype THEN RETURN to_json($1::text::int <> 0); END IF; RETURN to_json($1); END $$;
CREATE FUNCTION tsql.try_cast(text, anyelement) RETURNS anyelement LANGUAGE plpgsql IMMUTABLE AS $$
  DECLARE r $2%TYPE;
  BEGIN EXECUTE format('SELECT %L::%s', $1, pg_typeof($2)) INTO r; RETURN r; EXCEPTION WHEN others THEN RETURN NULL; END $$;
-- FORMAT(number, '000' | '0.00'[, culture]): zero-padded integer digits and a fixed number of decimals.
CREATE FUNCTION tsql.format(numeric, text, text DEFAULT 'en-US') RETURNS citext LANGUAGE plpgsql IMMUTABLE AS $$
  DECLARE ip text; fp text; frac int; txt text;
  BEGIN
    IF $1 IS NULL OR $2 IS NULL THEN RETURN NULL; END IF;
    IF $2 !~ '^0+(\.0+)?$' THEN RAISE EXCEPTION 'FORMAT pattern % is not supported', $2; END IF;
    ip := split_part($2, '.', 1); fp := split_part($2, '.', 2); frac := length(fp);
    txt := trim(to_char(abs(round($1, frac)), 'FM' || repeat('9', 30) || '0' || CASE WHEN frac > 0 THEN '.' || repeat('0', frac) ELSE '' END));
    txt := lpad(split_part(txt, '.', 1), greatest(length(ip), length(split_part(txt, '.', 1))), '0') || CASE WHEN frac > 0 THEN
             CASE WHEN lower($3) LIKE 'ru%' THEN ',' ELSE '.' END || split_part(txt, '.', 2) ELSE '' END;
    RETURN (CASE WHEN round($1, frac) < 0 THEN '-' ELSE '' END || txt)::citext;
  END $$;
-- sys catalog views over PostgreSQL's catalog (schema dbo).
CREATE VIEW sys.schemas AS SELECT oid::int AS schema_id, nspname::citext AS name FROM pg_namespace;
CREATE VIEW sys.objects AS
  SELECT c.oid::int AS object_id, tsql.spell(c.relname) AS name, c.relnamespace::int AS schema_id, 0 AS parent_object_id,
         (CASE c.relkind WHEN 'r' THEN 'U' ELSE 'V' END)::citext AS type,
         (CASE c.relkind WHEN 'r' THEN 'USER_TABLE' ELSE 'VIEW' END)::citext AS type_desc
  FROM pg_class c WHERE c.relnamespace = 'dbo'::regnamespace AND c.relkind IN ('r', 'v')
  UNION ALL
  SELECT -p.id, tsql.spell(p.name), 'dbo'::regnamespace::int, 0, 'P'::citext, 'SQL_STORED_PROCEDURE'::citext FROM tsql.procedures p
  UNION ALL
  SELECT k.oid::int, tsql.spell(k.conname), k.connamespace::int, k.conrelid::int,
         (CASE k.contype WHEN 'p' THEN 'PK' WHEN 'u' THEN 'UQ' WHEN 'f' THEN 'F' ELSE 'C' END)::citext,
         (CASE k.contype WHEN 'p' THEN 'PRIMARY_KEY_CONSTRAINT' WHEN 'u' THEN 'UNIQUE_CONSTRAINT' WHEN 'f' THEN 'FOREIGN_KEY_CONSTRAINT' ELSE 'CHECK_CONSTRAINT' END)::citext
  FROM pg_constraint k WHERE k.connamespace = 'dbo'::regnamespace AND k.contype IN ('p', 'u', 'f', 'c');
CREATE VIEW sys.tables AS SELECT * FROM sys.objects WHERE type = 'U';
CREATE VIEW sys.views AS SELECT * FROM sys.objects WHERE type = 'V';
CREATE VIEW sys.procedures AS SELECT * FROM sys.objects WHERE type = 'P';
CREATE VIEW sys.foreign_keys AS SELECT * FROM sys.objects WHERE type = 'F';
CREATE VIEW sys.columns AS
  SELECT a.attrelid::int AS object_id, tsql.spell(a.attname) AS name, a.attnum::int AS column_id,
         (NOT a.attnotnull)::int::smallint AS is_nullable, (a.attidentity <> '')::int::smallint AS is_identity,
         (a.attgenerated <> '')::int::smallint AS is_computed
  FROM pg_attribute a JOIN pg_class c ON c.oid = a.attrelid
  WHERE c.relnamespace = 'dbo'::regnamespace AND a.attnum > 0 AND NOT a.attisdropped;
CREATE VIEW sys.indexes AS
  SELECT i.indrelid::int AS object_id, tsql.spell(ic.relname) AS name, i.indexrelid::int AS index_id,
         (CASE WHEN i.indisprimary THEN 1 ELSE 2 END) AS type, i.indisunique::int::smallint AS is_unique,
         i.indisprimary::int::smallint AS is_primary_key,
         EXISTS (SELECT FROM pg_constraint k WHERE k.conindid = i.indexrelid AND k.contype = 'u')::int::smallint AS is_unique_constraint
  FROM pg_index i JOIN pg_class ic ON ic.oid = i.indexrelid WHERE ic.relnamespace = 'dbo'::regnamespace;
CREATE VIEW sys.index_columns AS
  SELECT i.indrelid::int AS object_id, i.indexrelid::int AS index_id, k.n::int AS index_column_id, k.attnum::int AS column_id,
         k.n::int AS key_ordinal, (k.n > i.indnkeyatts)::int::smallint AS is_included_column
  FROM pg_index i JOIN pg_class ic ON ic.oid = i.indexrelid, unnest(i.indkey::int2[]) WITH ORDINALITY k(attnum, n)
  WHERE ic.relnamespace = 'dbo'::regnamespace;
CREATE VIEW sys.server_principals AS
  SELECT oid::int AS principal_id, rolname::citext AS name, (CASE WHEN rolcanlogin THEN 'S' ELSE 'R' END)::citext AS type,
         (NOT rolcanlogin)::int::smallint AS is_disabled FROM pg_roles;
CREATE VIEW sys.sql_logins AS SELECT * FROM sys.server_principals WHERE type = 'S';
CREATE VIEW sys.database_principals AS SELECT * FROM sys.server_principals;

CREATE FUNCTION tsql.object_id(text, text DEFAULT NULL) RETURNS int LANGUAGE sql STABLE AS $$
  SELECT object_id FROM sys.objects
  WHERE lower(name) = lower(replace(replace(split_part($1, '.', greatest(array_length(string_to_array($1, '.'), 1), 1)), '[', ''), ']', ''))
    AND ($2 IS NULL OR type = trim($2)) LIMIT 1 $$;

-- INFORMATION_SCHEMA as T-SQL names it.
CREATE VIEW tsql_is.tables AS
  SELECT current_database()::citext AS table_catalog, table_schema::citext AS table_schema, tsql.spell(table_name) AS table_name,
         (CASE table_type WHEN 'BASE TABLE' THEN 'BASE TABLE' ELSE 'VIEW' END)::citext AS table_type
  FROM information_schema.tables WHERE table_schema = 'dbo';
CREATE VIEW tsql_is.columns AS
  SELECT current_database()::citext AS table_catalog, table_schema::citext AS table_schema, tsql.spell(table_name) AS table_name,
         tsql.spell(column_name) AS column_name, ordinal_position::int AS ordinal_position, is_nullable::citext AS is_nullable,
         data_type::citext AS data_type, column_default::citext AS column_default
  FROM information_schema.columns WHERE table_schema = 'dbo';
CREATE VIEW tsql_is.schemata AS SELECT current_database()::citext AS catalog_name, schema_name::citext AS schema_name FROM information_schema.schemata;
CREATE VIEW tsql_is.routines AS
  SELECT current_database()::citext AS routine_catalog, 'dbo'::citext AS routine_schema, tsql.spell(name) AS routine_name,
         'PROCEDURE'::citext AS routine_type FROM tsql.procedures;
CREATE VIEW tsql_is.referential_constraints AS
  SELECT tsql.spell(constraint_name) AS constraint_name, tsql.spell(unique_constraint_name) AS unique_constraint_name,
         delete_rule::citext AS delete_rule FROM information_schema.referential_constraints WHERE constraint_schema = 'dbo';
CREATE VIEW tsql_is.key_column_usage AS
  SELECT tsql.spell(constraint_name) AS constraint_name, tsql.spell(table_name) AS table_name, tsql.spell(column_name) AS column_name,
         ordinal_position::int AS ordinal_position FROM information_schema.key_column_usage WHERE table_schema = 'dbo';

-- Fixed database roles, and what every login may use.
DO $$BEGIN
  IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'db_owner') THEN CREATE ROLE db_owner; END IF;
  IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'db_datareader') THEN CREATE ROLE db_datareader; END IF;
  IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'db_datawriter') THEN CREATE ROLE db_datawriter; END IF;
END$$;
GRANT USAGE ON SCHEMA dbo, tsql, sys, tsql_is TO PUBLIC;
GRANT SELECT ON ALL TABLES IN SCHEMA tsql, sys, tsql_is TO PUBLIC;
GRANT CREATE ON SCHEMA dbo TO db_owner;
GRANT ALL ON ALL TABLES IN SCHEMA tsql TO db_owner;
ALTER DEFAULT PRIVILEGES IN SCHEMA dbo GRANT SELECT ON TABLES TO db_datareader;
ALTER DEFAULT PRIVILEGES IN SCHEMA dbo GRANT INSERT, UPDATE, DELETE ON TABLES TO db_datawriter;
ALTER DEFAULT PRIVILEGES IN SCHEMA dbo GRANT ALL ON TABLES TO db_owner;
