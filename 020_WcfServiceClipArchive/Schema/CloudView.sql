-- The cloud view database (SQL Server "WebClips" in the original), for PostgreSQL: the tables the
-- cloud view services (020 WcfServiceCloudView, and ClipArchive's folder tree) read and write.
-- Share and clip ids are text: the code writes them as Guid or as string and reads them back as string.
-- Idempotent: it can be loaded again over an existing database.

CREATE TABLE IF NOT EXISTS SiteUsers (
    Id              integer PRIMARY KEY,
    UsernameLower   text NOT NULL UNIQUE,
    Password        text NOT NULL,
    Active          boolean NOT NULL DEFAULT true,
    ClipArchiveId   uuid
);

CREATE TABLE IF NOT EXISTS User_FolderString (
    UserId          integer PRIMARY KEY,
    FolderXmlString text
);

CREATE TABLE IF NOT EXISTS CloudShares (
    ShareId         text PRIMARY KEY,
    OwnerId         integer NOT NULL,
    Permissions     integer NOT NULL,
    Timestamp       timestamp NOT NULL,
    Name            text NOT NULL,
    EmailOnCreate   boolean NOT NULL
);

CREATE TABLE IF NOT EXISTS CloudShareUsers (
    ShareId         text NOT NULL,
    UserName        text NOT NULL,
    Permission      integer NOT NULL,
    Owner           boolean NOT NULL
);

CREATE TABLE IF NOT EXISTS CloudUserClips (
    ShareId         text NOT NULL,
    ClipId          text NOT NULL,
    UserName        text NOT NULL,
    New             boolean NOT NULL
);

CREATE TABLE IF NOT EXISTS ClipViewerUsers (
    Email           text NOT NULL
);
