-- Stand-in for Microsoft SQL Server: the T-SQL built-ins and behaviours that PostgreSQL lacks,
-- created in the PostgreSQL database when start.sh makes it. Loaded with psql before the schema.
CREATE EXTENSION IF NOT EXISTS citext;

-- Written (mixed-case) names of tables and columns, so results carry the names the DDL wrote.
CREATE TABLE IF NOT EXISTS tds_names (lname text PRIMARY KEY, name text NOT NULL);

-- bit columns are boolean: 0/1 assign to them and compare with them.
UPDATE pg_cast SET castcontext = 'a' WHERE castsource = 'integer'::regtype AND casttarget = 'boolean'::regtype;
CREATE FUNCTION tds_booleq(boolean, integer) RETURNS boolean IMMUTABLE LANGUAGE sql AS 'SELECT $1 = ($2 <> 0)';
CREATE FUNCTION tds_boolne(boolean, integer) RETURNS boolean IMMUTABLE LANGUAGE sql AS 'SELECT $1 <> ($2 <> 0)';
CREATE FUNCTION tds_inteqb(integer, boolean) RETURNS boolean IMMUTABLE LANGUAGE sql AS 'SELECT ($1 <> 0) = $2';
CREATE FUNCTION tds_intneb(integer, boolean) RETURNS boolean IMMUTABLE LANGUAGE sql AS 'SELECT ($1 <> 0) <> $2';
CREATE OPERATOR = (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = tds_booleq, COMMUTATOR = =, NEGATOR = <>);
CREATE OPERATOR <> (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = tds_boolne, COMMUTATOR = <>, NEGATOR = =);
CREATE OPERATOR = (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = tds_inteqb, COMMUTATOR = =, NEGATOR = <>);
CREATE OPERATOR <> (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = tds_intneb, COMMUTATOR = <>, NEGATOR = =);

-- '+' joins strings.
CREATE FUNCTION tds_concat(text, text) RETURNS text IMMUTABLE STRICT LANGUAGE sql AS 'SELECT $1 || $2';
CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = tds_concat);
CREATE FUNCTION tds_cconcat(citext, citext) RETURNS citext IMMUTABLE STRICT LANGUAGE sql AS 'SELECT ($1::text || $2::text)::citext';
CREATE OPERATOR + (LEFTARG = citext, RIGHTARG = citext, FUNCTION = tds_cconcat);

-- A character column compared with a number compares as numbers (SQL Server converts the string).
CREATE FUNCTION tds_cieqi(citext, integer) RETURNS boolean IMMUTABLE STRICT LANGUAGE sql AS 'SELECT trim($1::text)::numeric = $2';
CREATE FUNCTION tds_cinei(citext, integer) RETURNS boolean IMMUTABLE STRICT LANGUAGE sql AS 'SELECT trim($1::text)::numeric <> $2';
CREATE FUNCTION tds_ieqci(integer, citext) RETURNS boolean IMMUTABLE STRICT LANGUAGE sql AS 'SELECT $1 = trim($2::text)::numeric';
CREATE FUNCTION tds_ineci(integer, citext) RETURNS boolean IMMUTABLE STRICT LANGUAGE sql AS 'SELECT $1 <> trim($2::text)::numeric';
CREATE OPERATOR = (LEFTARG = citext, RIGHTARG = integer, FUNCTION = tds_cieqi, COMMUTATOR = =, NEGATOR = <>);
CREATE OPERATOR <> (LEFTARG = citext, RIGHTARG = integer, FUNCTION = tds_cinei, COMMUTATOR = <>, NEGATOR = =);
CREATE OPERATOR = (LEFTARG = integer, RIGHTARG = citext, FUNCTION = tds_ieqci, COMMUTATOR = =, NEGATOR = <>);
CREATE OPERATOR <> (LEFTARG = integer, RIGHTARG = citext, FUNCTION = tds_ineci, COMMUTATOR = <>, NEGATOR = =);

-- datetime arithmetic: datetime + days, datetime + datetime (days since 1900-01-01), float <-> datetime.
CREATE FUNCTION tds_dt2float(timestamp) RETURNS double precision IMMUTABLE STRICT LANGUAGE sql
  AS $$SELECT extract(epoch FROM ($1 - timestamp '1900-01-01')) / 86400.0$$;
CREATE FUNCTION tds_float2dt(double precision) RETURNS timestamp IMMUTABLE STRICT LANGUAGE sql
  AS $$SELECT timestamp '1900-01-01' + make_interval(secs => $1 * 86400.0)$$;
CREATE FUNCTION tds_int2dt(integer) RETURNS timestamp IMMUTABLE STRICT LANGUAGE sql
  AS $$SELECT timestamp '1900-01-01' + make_interval(days => $1)$$;
CREATE CAST (timestamp AS double precision) WITH FUNCTION tds_dt2float(timestamp);
CREATE CAST (double precision AS timestamp) WITH FUNCTION tds_float2dt(double precision);
CREATE CAST (integer AS timestamp) WITH FUNCTION tds_int2dt(integer) AS IMPLICIT;
CREATE FUNCTION tds_dtplus(timestamp, double precision) RETURNS timestamp IMMUTABLE STRICT LANGUAGE sql AS 'SELECT tds_float2dt(tds_dt2float($1) + $2)';
CREATE FUNCTION tds_dtminus(timestamp, double precision) RETURNS timestamp IMMUTABLE STRICT LANGUAGE sql AS 'SELECT tds_float2dt(tds_dt2float($1) - $2)';
CREATE FUNCTION tds_dtplusdt(timestamp, timestamp) RETURNS timestamp IMMUTABLE STRICT LANGUAGE sql AS 'SELECT tds_float2dt(tds_dt2float($1) + tds_dt2float($2))';
CREATE OPERATOR + (LEFTARG = timestamp, RIGHTARG = double precision, FUNCTION = tds_dtplus);
CREATE OPERATOR - (LEFTARG = timestamp, RIGHTARG = double precision, FUNCTION = tds_dtminus);
CREATE OPERATOR + (LEFTARG = timestamp, RIGHTARG = timestamp, FUNCTION = tds_dtplusdt);
CREATE FUNCTION floor(timestamp) RETURNS double precision IMMUTABLE STRICT LANGUAGE sql AS 'SELECT floor(tds_dt2float($1))';

-- SUM and AVG keep SQL Server's result types: SUM(int) is int, AVG(int) is an int (truncated).
CREATE FUNCTION tds_sum_i2(integer, smallint) RETURNS integer IMMUTABLE LANGUAGE sql AS 'SELECT CASE WHEN $1 IS NULL THEN $2::int WHEN $2 IS NULL THEN $1 ELSE $1 + $2 END';
CREATE FUNCTION tds_sum_f4(double precision, real) RETURNS double precision IMMUTABLE LANGUAGE sql AS 'SELECT CASE WHEN $1 IS NULL THEN $2::float8 WHEN $2 IS NULL THEN $1 ELSE $1 + $2 END';
CREATE AGGREGATE tds_sum(smallint) (SFUNC = tds_sum_i2, STYPE = integer);
CREATE AGGREGATE tds_sum(integer) (SFUNC = int4pl, STYPE = integer);
CREATE AGGREGATE tds_sum(bigint) (SFUNC = int8pl, STYPE = bigint);
CREATE AGGREGATE tds_sum(numeric) (SFUNC = numeric_add, STYPE = numeric);
CREATE AGGREGATE tds_sum(real) (SFUNC = tds_sum_f4, STYPE = double precision);
CREATE AGGREGATE tds_sum(double precision) (SFUNC = float8pl, STYPE = double precision);
CREATE FUNCTION tds_avg_acc(numeric[], anyelement) RETURNS numeric[] IMMUTABLE LANGUAGE sql
  AS 'SELECT CASE WHEN $2 IS NULL THEN $1 ELSE ARRAY[$1[1] + $2::numeric, $1[2] + 1] END';
CREATE FUNCTION tds_avg_int(numeric[]) RETURNS integer IMMUTABLE LANGUAGE sql AS 'SELECT CASE WHEN $1[2] = 0 THEN NULL ELSE trunc($1[1] / $1[2])::int END';
CREATE FUNCTION tds_avg_big(numeric[]) RETURNS bigint IMMUTABLE LANGUAGE sql AS 'SELECT CASE WHEN $1[2] = 0 THEN NULL ELSE trunc($1[1] / $1[2])::bigint END';
CREATE FUNCTION tds_avg_num(numeric[]) RETURNS numeric IMMUTABLE LANGUAGE sql AS 'SELECT CASE WHEN $1[2] = 0 THEN NULL ELSE round($1[1] / $1[2], 6) END';
CREATE AGGREGATE tds_avg(smallint) (SFUNC = tds_avg_acc, STYPE = numeric[], FINALFUNC = tds_avg_int, INITCOND = '{0,0}');
CREATE AGGREGATE tds_avg(integer) (SFUNC = tds_avg_acc, STYPE = numeric[], FINALFUNC = tds_avg_int, INITCOND = '{0,0}');
CREATE AGGREGATE tds_avg(bigint) (SFUNC = tds_avg_acc, STYPE = numeric[], FINALFUNC = tds_avg_big, INITCOND = '{0,0}');
CREATE AGGREGATE tds_avg(numeric) (SFUNC = tds_avg_acc, STYPE = numeric[], FINALFUNC = tds_avg_num, INITCOND = '{0,0}');
CREATE AGGREGATE tds_avg(double precision) (SFUNC = float8_accum, STYPE = double precision[], FINALFUNC = float8_avg, INITCOND = '{0,0,0}');
CREATE AGGREGATE tds_avg(real) (SFUNC = float4_accum, STYPE = double precision[], FINALFUNC = float8_avg, INITCOND = '{0,0,0}');

-- Built-in functions.
CREATE FUNCTION getdate() RETURNS timestamp VOLATILE LANGUAGE sql AS 'SELECT clock_timestamp()::timestamp(3)';
CREATE FUNCTION len(text) RETURNS integer IMMUTABLE STRICT LANGUAGE sql AS $$SELECT length(rtrim($1, ' '))$$;
CREATE FUNCTION isnumeric(text) RETURNS integer IMMUTABLE LANGUAGE sql
  AS $$SELECT CASE WHEN $1 ~ '^\s*[-+$]?\s*([0-9][0-9,]*(\.[0-9]*)?|\.[0-9]+)([eEdD][-+]?[0-9]+)?\s*$' THEN 1 ELSE 0 END$$;
CREATE FUNCTION isnumeric(double precision) RETURNS integer IMMUTABLE LANGUAGE sql AS 'SELECT CASE WHEN $1 IS NULL THEN 0 ELSE 1 END';
CREATE FUNCTION round(double precision, integer) RETURNS double precision IMMUTABLE STRICT LANGUAGE sql AS 'SELECT round($1::numeric, $2)::double precision';
CREATE FUNCTION round(numeric, integer, integer) RETURNS numeric IMMUTABLE STRICT LANGUAGE sql AS 'SELECT CASE WHEN $3 = 0 THEN round($1, $2) ELSE trunc($1, $2) END';
CREATE FUNCTION year(timestamp) RETURNS integer IMMUTABLE STRICT LANGUAGE sql AS 'SELECT extract(year FROM $1)::int';
CREATE FUNCTION month(timestamp) RETURNS integer IMMUTABLE STRICT LANGUAGE sql AS 'SELECT extract(month FROM $1)::int';
CREATE FUNCTION day(timestamp) RETURNS integer IMMUTABLE STRICT LANGUAGE sql AS 'SELECT extract(day FROM $1)::int';

-- @@IDENTITY: the last identity value made in this session, NULL before any.
CREATE FUNCTION tds_identity() RETURNS numeric(38,0) VOLATILE LANGUAGE plpgsql AS $$
BEGIN RETURN lastval(); EXCEPTION WHEN others THEN RETURN NULL; END $$;

-- DATEPART / DATEADD / DATEDIFF with SQL Server's unit names (the rewriter quotes the unit).
CREATE FUNCTION tds_unit(text) RETURNS text IMMUTABLE STRICT LANGUAGE sql AS $$
SELECT CASE lower($1)
  WHEN 'year' THEN 'year' WHEN 'yy' THEN 'year' WHEN 'yyyy' THEN 'year'
  WHEN 'quarter' THEN 'quarter' WHEN 'qq' THEN 'quarter' WHEN 'q' THEN 'quarter'
  WHEN 'month' THEN 'month' WHEN 'mm' THEN 'month' WHEN 'm' THEN 'month'
  WHEN 'dayofyear' THEN 'doy' WHEN 'dy' THEN 'doy' WHEN 'y' THEN 'doy'
  WHEN 'day' THEN 'day' WHEN 'dd' THEN 'day' WHEN 'd' THEN 'day'
  WHEN 'week' THEN 'week' WHEN 'wk' THEN 'week' WHEN 'ww' THEN 'week'
  WHEN 'weekday' THEN 'dow' WHEN 'dw' THEN 'dow'
  WHEN 'hour' THEN 'hour' WHEN 'hh' THEN 'hour'
  WHEN 'minute' THEN 'minute' WHEN 'mi' THEN 'minute' WHEN 'n' THEN 'minute'
  WHEN 'second' THEN 'second' WHEN 'ss' THEN 'second' WHEN 's' THEN 'second'
  WHEN 'millisecond' THEN 'millisecond' WHEN 'ms' THEN 'millisecond'
  ELSE lower($1) END $$;
CREATE FUNCTION datepart(text, timestamp) RETURNS integer IMMUTABLE STRICT LANGUAGE sql AS $$
SELECT CASE tds_unit($1)
  WHEN 'dow' THEN extract(dow FROM $2)::int + 1
  WHEN 'week' THEN ((extract(doy FROM $2)::int + extract(dow FROM date_trunc('year', $2))::int - 1) / 7) + 1
  WHEN 'second' THEN floor(extract(second FROM $2))::int
  WHEN 'millisecond' THEN (floor(extract(milliseconds FROM $2))::int % 1000)
  ELSE date_part(tds_unit($1), $2)::int END $$;
CREATE FUNCTION dateadd(text, double precision, timestamp) RETURNS timestamp IMMUTABLE STRICT LANGUAGE sql AS $$
SELECT CASE tds_unit($1)
  WHEN 'year' THEN $3 + make_interval(years => trunc($2)::int)
  WHEN 'quarter' THEN $3 + make_interval(months => 3 * trunc($2)::int)
  WHEN 'month' THEN $3 + make_interval(months => trunc($2)::int)
  WHEN 'week' THEN $3 + make_interval(weeks => trunc($2)::int)
  WHEN 'hour' THEN $3 + make_interval(hours => trunc($2)::int)
  WHEN 'minute' THEN $3 + make_interval(mins => trunc($2)::int)
  WHEN 'second' THEN $3 + make_interval(secs => trunc($2))
  WHEN 'millisecond' THEN $3 + make_interval(secs => trunc($2) / 1000.0)
  ELSE $3 + make_interval(days => trunc($2)::int) END $$;
CREATE FUNCTION datediff(text, timestamp, timestamp) RETURNS integer IMMUTABLE STRICT LANGUAGE sql AS $$
SELECT CASE tds_unit($1)
  WHEN 'year' THEN extract(year FROM $3)::int - extract(year FROM $2)::int
  WHEN 'quarter' THEN (extract(year FROM $3)::int * 4 + extract(quarter FROM $3)::int) - (extract(year FROM $2)::int * 4 + extract(quarter FROM $2)::int)
  WHEN 'month' THEN (extract(year FROM $3)::int * 12 + extract(month FROM $3)::int) - (extract(year FROM $2)::int * 12 + extract(month FROM $2)::int)
  WHEN 'week' THEN ((($3::date - extract(dow FROM $3)::int) - ($2::date - extract(dow FROM $2)::int)) / 7)
  WHEN 'hour' THEN (extract(epoch FROM date_trunc('hour', $3) - date_trunc('hour', $2)) / 3600)::int
  WHEN 'minute' THEN (extract(epoch FROM date_trunc('minute', $3) - date_trunc('minute', $2)) / 60)::int
  WHEN 'second' THEN extract(epoch FROM date_trunc('second', $3) - date_trunc('second', $2))::int
  WHEN 'millisecond' THEN (extract(epoch FROM $3 - $2) * 1000)::int
  ELSE $3::date - $2::date END $$;

-- CONVERT / CAST to strings (with SQL Server's date styles) and to datetime from styled strings.
CREATE FUNCTION tds_str(timestamp, integer) RETURNS text IMMUTABLE LANGUAGE sql AS $$
SELECT CASE $2
  WHEN 1 THEN to_char($1, 'MM/DD/YY') WHEN 101 THEN to_char($1, 'MM/DD/YYYY')
  WHEN 2 THEN to_char($1, 'YY.MM.DD') WHEN 102 THEN to_char($1, 'YYYY.MM.DD')
  WHEN 3 THEN to_char($1, 'DD/MM/YY') WHEN 103 THEN to_char($1, 'DD/MM/YYYY')
  WHEN 4 THEN to_char($1, 'DD.MM.YY') WHEN 104 THEN to_char($1, 'DD.MM.YYYY')
  WHEN 5 THEN to_char($1, 'DD-MM-YY') WHEN 105 THEN to_char($1, 'DD-MM-YYYY')
  WHEN 6 THEN to_char($1, 'DD Mon YY') WHEN 106 THEN to_char($1, 'DD Mon YYYY')
  WHEN 7 THEN to_char($1, 'Mon DD, YY') WHEN 107 THEN to_char($1, 'Mon DD, YYYY')
  WHEN 8 THEN to_char($1, 'HH24:MI:SS') WHEN 108 THEN to_char($1, 'HH24:MI:SS')
  WHEN 10 THEN to_char($1, 'MM-DD-YY') WHEN 110 THEN to_char($1, 'MM-DD-YYYY')
  WHEN 11 THEN to_char($1, 'YY/MM/DD') WHEN 111 THEN to_char($1, 'YYYY/MM/DD')
  WHEN 12 THEN to_char($1, 'YYMMDD') WHEN 112 THEN to_char($1, 'YYYYMMDD')
  WHEN 20 THEN to_char($1, 'YYYY-MM-DD HH24:MI:SS') WHEN 120 THEN to_char($1, 'YYYY-MM-DD HH24:MI:SS')
  WHEN 21 THEN to_char($1, 'YYYY-MM-DD HH24:MI:SS.MS') WHEN 121 THEN to_char($1, 'YYYY-MM-DD HH24:MI:SS.MS')
  WHEN 23 THEN to_char($1, 'YYYY-MM-DD') WHEN 126 THEN to_char($1, 'YYYY-MM-DD"T"HH24:MI:SS.MS')
  WHEN 9 THEN to_char($1, 'Mon FMDD YYYY FMHH12:MI:SS.MSAM') WHEN 109 THEN to_char($1, 'Mon FMDD YYYY FMHH12:MI:SS.MSAM')
  ELSE to_char($1, 'Mon FMDD YYYY FMHH12:MIAM') END $$;
CREATE FUNCTION tds_str(date, integer) RETURNS text IMMUTABLE LANGUAGE sql AS 'SELECT tds_str($1::timestamp, CASE WHEN $2 = 0 THEN 23 ELSE $2 END)';
CREATE FUNCTION tds_str(text, integer) RETURNS text IMMUTABLE LANGUAGE sql AS 'SELECT $1';
CREATE FUNCTION tds_str(integer, integer) RETURNS text IMMUTABLE LANGUAGE sql AS 'SELECT $1::text';
CREATE FUNCTION tds_str(bigint, integer) RETURNS text IMMUTABLE LANGUAGE sql AS 'SELECT $1::text';
CREATE FUNCTION tds_str(numeric, integer) RETURNS text IMMUTABLE LANGUAGE sql AS 'SELECT $1::text';
CREATE FUNCTION tds_str(double precision, integer) RETURNS text IMMUTABLE LANGUAGE sql AS 'SELECT $1::text';
CREATE FUNCTION tds_str(boolean, integer) RETURNS text IMMUTABLE LANGUAGE sql AS $$SELECT CASE WHEN $1 THEN '1' ELSE '0' END$$;
CREATE FUNCTION tds_str(uuid, integer) RETURNS text IMMUTABLE LANGUAGE sql AS 'SELECT upper($1::text)';
CREATE FUNCTION tds_todt(timestamp, integer) RETURNS timestamp IMMUTABLE LANGUAGE sql AS 'SELECT $1';
CREATE FUNCTION tds_todt(text, integer) RETURNS timestamp IMMUTABLE LANGUAGE sql AS $$
SELECT CASE WHEN $2 IN (3, 103, 4, 104, 5, 105) THEN to_timestamp(translate(trim($1), '.-', '//'), 'DD/MM/YYYY HH24:MI:SS')::timestamp
  WHEN $2 IN (112, 12) THEN to_timestamp(trim($1), 'YYYYMMDD')::timestamp
  ELSE trim($1)::timestamp END $$;
CREATE FUNCTION tds_intsrc(numeric) RETURNS numeric IMMUTABLE LANGUAGE sql AS 'SELECT trunc($1)';
CREATE FUNCTION tds_intsrc(double precision) RETURNS double precision IMMUTABLE LANGUAGE sql AS 'SELECT trunc($1)';
CREATE FUNCTION tds_intsrc(text) RETURNS text IMMUTABLE LANGUAGE sql AS 'SELECT trim($1)';
CREATE FUNCTION tds_intsrc(boolean) RETURNS integer IMMUTABLE LANGUAGE sql AS 'SELECT $1::int';
CREATE FUNCTION tds_intsrc(timestamp) RETURNS double precision IMMUTABLE LANGUAGE sql AS 'SELECT floor(tds_dt2float($1))';

-- Catalog views that T-SQL code reads.
CREATE SCHEMA sys;
-- A database's name as SQL Server knows it (RelateCRM) is the comment start.sh gives it (PostgreSQL's is relatecrm).
CREATE VIEW sys.databases AS
  SELECT coalesce(shobj_description(d.oid, 'pg_database'), d.datname)::citext AS name, d.oid::int AS database_id,
         (pg_stat_file('base/' || d.oid || '/PG_VERSION')).modification::timestamp(3) AS create_date
  FROM pg_database d WHERE NOT d.datistemplate AND d.datname <> 'postgres';
CREATE VIEW sysdatabases AS SELECT name, database_id::smallint AS dbid, create_date AS crdate FROM sys.databases;
CREATE VIEW sys.tables AS
  SELECT c.relname::citext AS name, c.oid::int AS object_id FROM pg_class c
  JOIN pg_namespace n ON n.oid = c.relnamespace WHERE n.nspname = 'public' AND c.relkind = 'r';

-- BINARY_CHECKSUM(expr, ...): SQL Server's rotate-and-xor checksum over the characters (case-sensitive).
CREATE FUNCTION binary_checksum(VARIADIC text[]) RETURNS integer IMMUTABLE LANGUAGE plpgsql AS $$
DECLARE h bigint := 0; s text; i int;
BEGIN
  FOREACH s IN ARRAY $1 LOOP
    IF s IS NOT NULL THEN
      s := rtrim(s, ' ');
      FOR i IN 1 .. length(s) LOOP h := ((((h << 4) & 4294967295) | (h >> 28)) # ascii(substr(s, i, 1))) & 4294967295; END LOOP;
    END IF;
  END LOOP;
  RETURN (CASE WHEN h >= 2147483648 THEN h - 4294967296 ELSE h END)::int;
END $$;

-- LIKE on a number or a date: SQL Server converts the value to varchar first.
CREATE FUNCTION tds_like(double precision, text) RETURNS boolean IMMUTABLE STRICT LANGUAGE sql AS 'SELECT tds_str($1, 0) ~~* $2';
CREATE FUNCTION tds_like(numeric, text) RETURNS boolean IMMUTABLE STRICT LANGUAGE sql AS 'SELECT tds_str($1, 0) ~~* $2';
CREATE FUNCTION tds_like(bigint, text) RETURNS boolean IMMUTABLE STRICT LANGUAGE sql AS 'SELECT tds_str($1, 0) ~~* $2';
CREATE FUNCTION tds_like(integer, text) RETURNS boolean IMMUTABLE STRICT LANGUAGE sql AS 'SELECT tds_str($1, 0) ~~* $2';
CREATE FUNCTION tds_like(timestamp, text) RETURNS boolean IMMUTABLE STRICT LANGUAGE sql AS 'SELECT tds_str($1, 0) ~~* $2';
CREATE FUNCTION tds_notlike(double precision, text) RETURNS boolean IMMUTABLE STRICT LANGUAGE sql AS 'SELECT NOT tds_like($1, $2)';
CREATE FUNCTION tds_notlike(numeric, text) RETURNS boolean IMMUTABLE STRICT LANGUAGE sql AS 'SELECT NOT tds_like($1, $2)';
CREATE FUNCTION tds_notlike(bigint, text) RETURNS boolean IMMUTABLE STRICT LANGUAGE sql AS 'SELECT NOT tds_like($1, $2)';
CREATE FUNCTION tds_notlike(integer, text) RETURNS boolean IMMUTABLE STRICT LANGUAGE sql AS 'SELECT NOT tds_like($1, $2)';
CREATE FUNCTION tds_notlike(timestamp, text) RETURNS boolean IMMUTABLE STRICT LANGUAGE sql AS 'SELECT NOT tds_like($1, $2)';
CREATE OPERATOR ~~ (LEFTARG = double precision, RIGHTARG = text, FUNCTION = tds_like, NEGATOR = !~~);
CREATE OPERATOR ~~ (LEFTARG = numeric, RIGHTARG = text, FUNCTION = tds_like, NEGATOR = !~~);
CREATE OPERATOR ~~ (LEFTARG = bigint, RIGHTARG = text, FUNCTION = tds_like, NEGATOR = !~~);
CREATE OPERATOR ~~ (LEFTARG = integer, RIGHTARG = text, FUNCTION = tds_like, NEGATOR = !~~);
CREATE OPERATOR ~~ (LEFTARG = timestamp, RIGHTARG = text, FUNCTION = tds_like, NEGATOR = !~~);
CREATE OPERATOR !~~ (LEFTARG = double precision, RIGHTARG = text, FUNCTION = tds_notlike, NEGATOR = ~~);
CREATE OPERATOR !~~ (LEFTARG = numeric, RIGHTARG = text, FUNCTION = tds_notlike, NEGATOR = ~~);
CREATE OPERATOR !~~ (LEFTARG = bigint, RIGHTARG = text, FUNCTION = tds_notlike, NEGATOR = ~~);
CREATE OPERATOR !~~ (LEFTARG = integer, RIGHTARG = text, FUNCTION = tds_notlike, NEGATOR = ~~);
CREATE OPERATOR !~~ (LEFTARG = timestamp, RIGHTARG = text, FUNCTION = tds_notlike, NEGATOR = ~~);
