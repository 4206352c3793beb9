-- Test data: two services; t_ok may use TC0 and TC2, t_nomenu has no menu right,
-- t_empty has an empty list, t_token already holds a token for TC1.
INSERT INTO "LINE_clientdoc" VALUES ('TC1', '測試通報一'), ('TC2', '測試通報二') ON CONFLICT DO NOTHING;
INSERT INTO "SYS_userdat" ("USER_ID", "CANCEL", "Client_ID") VALUES
    ('t_ok', 'N', 'TC0,TC2'), ('t_nomenu', 'N', 'TC1'), ('t_empty', 'N', ''), ('t_token', 'N', 'TC1')
    ON CONFLICT DO NOTHING;
INSERT INTO "SYS_usermenu" VALUES ('t_ok', 'HQ_LineNotify1'), ('t_empty', 'HQ_LineNotify1'),
    ('t_token', 'HQ_LineNotify1') ON CONFLICT DO NOTHING;
INSERT INTO "LineNotify" ("Client_ID", "CREATE_ID", "access_token") VALUES ('TC1', 't_token', 'token')
    ON CONFLICT DO NOTHING;
