-- Part of the Dameng stand-in (see Dm.cs): Dameng's dictionary views that DmDAL reads,
-- made over PostgreSQL's information_schema for the schema they are created in, and Dameng's
-- TO_DATE, which keeps the time of day (PostgreSQL's to_date drops it).
-- tests/run applies this file with the search path set to the Dameng test schema.
CREATE OR REPLACE VIEW user_tables AS
SELECT t.table_name::varchar AS table_name,
       'MAIN'::varchar AS tablespace_name
FROM information_schema.tables t
WHERE t.table_schema = current_schema() AND t.table_type = 'BASE TABLE';

CREATE OR REPLACE VIEW user_tab_columns AS
SELECT c.table_name::varchar AS table_name,
       c.column_name::varchar AS column_name,
       (CASE c.udt_name
            WHEN 'int2' THEN 'SMALLINT'
            WHEN 'int4' THEN 'INTEGER'
            WHEN 'int8' THEN 'BIGINT'
            WHEN 'numeric' THEN 'DECIMAL'
            WHEN 'float4' THEN 'REAL'
            WHEN 'float8' THEN 'DOUBLE'
            WHEN 'varchar' THEN 'VARCHAR'
            WHEN 'bpchar' THEN 'CHAR'
            WHEN 'text' THEN 'TEXT'
            WHEN 'bool' THEN 'BIT'
            WHEN 'bytea' THEN 'BLOB'
            WHEN 'date' THEN 'DATE'
            WHEN 'time' THEN 'TIME'
            WHEN 'timestamp' THEN 'TIMESTAMP'
            WHEN 'timestamptz' THEN 'TIMESTAMP WITH TIME ZONE'
            ELSE upper(c.data_type)
        END)::varchar AS data_type,
       (CASE c.is_nullable WHEN 'YES' THEN 'Y' ELSE 'N' END)::varchar AS nullable,
       coalesce(c.character_maximum_length, c.numeric_precision) AS data_length,
       c.numeric_precision AS data_precision,
       c.numeric_scale AS data_scale
FROM information_schema.columns c
WHERE c.table_schema = current_schema();

CREATE OR REPLACE FUNCTION to_date(text, text) RETURNS timestamp
    AS 'SELECT to_timestamp($1, $2)::timestamp' LANGUAGE sql STABLE;
