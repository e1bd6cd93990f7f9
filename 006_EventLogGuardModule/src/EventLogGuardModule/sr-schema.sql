-- Tables of the SR configuration database that SrConfigStore reads (ODBC DSN SR, user query): FCR processes,
-- their errors and fields, and which errors and fields belong to which process. Only processes whose
-- description starts with EV_ are offered by the EventLogGuard editor. Safe to run again.
CREATE SCHEMA IF NOT EXISTS config;

CREATE TABLE IF NOT EXISTS config.processdesc (
    processnr   integer      NOT NULL PRIMARY KEY,
    description varchar(254) NOT NULL
);

CREATE TABLE IF NOT EXISTS config.optionerrordesc (
    errornr     integer      NOT NULL PRIMARY KEY,
    description varchar(254) NOT NULL
);

CREATE TABLE IF NOT EXISTS config.optionfielddesc (
    fieldnr     integer      NOT NULL PRIMARY KEY,
    description varchar(254) NOT NULL
);

CREATE TABLE IF NOT EXISTS config.fcrdesc (
    processnr integer NOT NULL,
    errornr   integer NOT NULL,
    PRIMARY KEY (processnr, errornr)
);

CREATE TABLE IF NOT EXISTS config.fieldjoin (
    processnr integer NOT NULL,
    fieldnr   integer NOT NULL,
    PRIMARY KEY (processnr, fieldnr)
);

GRANT USAGE ON SCHEMA config TO query;
GRANT SELECT ON ALL TABLES IN SCHEMA config TO query;
