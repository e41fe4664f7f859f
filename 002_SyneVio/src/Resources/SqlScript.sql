create table settings (settingid integer primary key, connectionid integer, name text, value text)
--/----------------------------------------------------------------
create table connections (connectionid integer primary key, name text, type text)
--/----------------------------------------------------------------
create table connectionsettings (connectionid integer, name text, value text)
