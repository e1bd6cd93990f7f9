-- StepControl tables for PostgreSQL (15 or later).
-- The scheme is the tableScheme given to cynotor.ng.dbsV2.stepcontrol.Start; replace STEPCONTROL
-- below with it. Columns are those read and written by the queries in DbsV2/StepControl; names are
-- left unquoted, so PostgreSQL folds them to lower case just as it folds the framework's SQL.

CREATE SCHEMA IF NOT EXISTS STEPCONTROL;

-- Steps waiting for (or in) execution. One row per (stepsetid, hash1, hash2).
CREATE TABLE IF NOT EXISTS STEPCONTROL.STEPCONTROL (
    utctimestamp  timestamp with time zone NOT NULL,
    priority      smallint NOT NULL DEFAULT 0,
    stepsetid     smallint NOT NULL,
    hash1         bigint   NOT NULL,
    hash2         bigint   NOT NULL,
    userinfo      bigint   NOT NULL DEFAULT 0,
    step          bigint   NOT NULL,
    inuse         smallint NOT NULL DEFAULT 0,
    state         bytea,
    fromsub       smallint NOT NULL DEFAULT 0,
    substepsetid  smallint NOT NULL DEFAULT 0,
    sequence      integer  NOT NULL DEFAULT 0
);
CREATE INDEX IF NOT EXISTS STEPCONTROL_KEY ON STEPCONTROL.STEPCONTROL (stepsetid, hash1, hash2);
CREATE INDEX IF NOT EXISTS STEPCONTROL_WORK ON STEPCONTROL.STEPCONTROL (stepsetid, step, inuse);

-- Finished steps, moved here from STEPCONTROL with their last state.
CREATE TABLE IF NOT EXISTS STEPCONTROL.STEPCONTROL_PASSIVE (
    utctimestamp  timestamp with time zone NOT NULL,
    priority      smallint NOT NULL DEFAULT 0,
    stepsetid     smallint NOT NULL,
    hash1         bigint   NOT NULL,
    hash2         bigint   NOT NULL,
    userinfo      bigint   NOT NULL DEFAULT 0,
    step          bigint   NOT NULL,
    inuse         smallint NOT NULL DEFAULT 0,
    state         bytea,
    fromsub       smallint NOT NULL DEFAULT 0,
    substepsetid  smallint NOT NULL DEFAULT 0,
    sequence      integer  NOT NULL DEFAULT 0
);

-- Keys of the active steps; a second create of the same key is refused here.
-- Column order (hash1, hash2, stepsetid) is the one the DB2 insert uses without a column list.
CREATE TABLE IF NOT EXISTS STEPCONTROL.STEPCONTROL_UNIQUE (
    hash1         bigint   NOT NULL,
    hash2         bigint   NOT NULL,
    stepsetid     smallint NOT NULL,
    PRIMARY KEY (stepsetid, hash1, hash2)
);

-- One row per executed step.
CREATE TABLE IF NOT EXISTS STEPCONTROL.STEPCONTROL_HISTORY (
    utcexecutetime timestamp with time zone NOT NULL,
    hash1          bigint   NOT NULL,
    hash2          bigint   NOT NULL,
    userinfo       bigint   NOT NULL DEFAULT 0,
    stepsetid      smallint NOT NULL,
    step           bigint   NOT NULL,
    nextstepsetid  smallint NOT NULL,
    nextstep       bigint   NOT NULL,
    machineid      varchar(30),
    comment        varchar(80),
    sequence       integer  NOT NULL DEFAULT 0
);
CREATE INDEX IF NOT EXISTS STEPCONTROL_HISTORY_KEY ON STEPCONTROL.STEPCONTROL_HISTORY (hash1, hash2);

-- Step name of each step hash.
CREATE TABLE IF NOT EXISTS STEPCONTROL.STEPCONTROL_HASHTOSTEP (
    hash          bigint   NOT NULL PRIMARY KEY,
    stepname      varchar(80)
);

-- Steps that were executing on a machine instance (generationpoint) when it stopped.
CREATE TABLE IF NOT EXISTS STEPCONTROL.STEPCONTROL_CRASHED (
    stepsetid       smallint NOT NULL,
    hash1           bigint   NOT NULL,
    hash2           bigint   NOT NULL,
    step            bigint   NOT NULL,
    generationpoint varchar(40) NOT NULL,
    utc             timestamp with time zone NOT NULL,
    PRIMARY KEY (stepsetid, hash1, hash2, step)
);

-- Name of each step set id.
CREATE TABLE IF NOT EXISTS STEPCONTROL.STEPCONTROL_STEPSETIDTONAME (
    stepsetid     smallint NOT NULL PRIMARY KEY,
    description   varchar(40)
);

-- Step and state to return to when a sub step set ends.
CREATE TABLE IF NOT EXISTS STEPCONTROL.STEPCONTROL_SUBSTEPS (
    hash1         bigint   NOT NULL,
    hash2         bigint   NOT NULL,
    orgstepsetid  smallint NOT NULL,
    orgstep       bigint   NOT NULL,
    orgstate      bytea,
    utctimestamp  timestamp with time zone NOT NULL
);
CREATE INDEX IF NOT EXISTS STEPCONTROL_SUBSTEPS_KEY ON STEPCONTROL.STEPCONTROL_SUBSTEPS (hash1, hash2, orgstepsetid);

-- Step hashes used by each step set id.
CREATE TABLE IF NOT EXISTS STEPCONTROL.STEPCONTROL_STEPSETIDHASH (
    stepsetid     smallint NOT NULL,
    stephash      bigint   NOT NULL,
    PRIMARY KEY (stepsetid, stephash)
);
