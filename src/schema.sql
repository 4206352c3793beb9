-- NEWPMS tables that dblib.NEWPMSEntities maps, for PostgreSQL (names quoted, as EF Core writes them)
CREATE TABLE IF NOT EXISTS "SYS_userdat" (
    "USER_ID" text PRIMARY KEY, "MsgId" text, "USER_PASSWD" text, "USER_NAME" text, "USER_DEPT" text,
    "USER_MEMO" text, "USER_PREM" smallint NOT NULL DEFAULT 1, "CREATE_ID" text,
    "CREATE_DT" timestamp NOT NULL DEFAULT now(), "NO_STORE" text, "CANCEL" text, "TEL1" text, "TEL2" text,
    "EMAIL" text, "IMG" text, "Client_ID" text);
CREATE TABLE IF NOT EXISTS "LineNotify" (
    "Client_ID" text, "CREATE_ID" text, "access_token" text, "authorize_code" text,
    "CREATE_DT" timestamp NOT NULL DEFAULT now(), PRIMARY KEY ("Client_ID", "CREATE_ID"));
CREATE TABLE IF NOT EXISTS "LINE_clientdoc" ("Client_ID" text PRIMARY KEY, "Client_Name" text);
CREATE TABLE IF NOT EXISTS "SYS_usermenu" ("USER_ID" text, "MENU_ID" text, PRIMARY KEY ("USER_ID", "MENU_ID"));
