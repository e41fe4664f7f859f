create table servers (serverid integer, address text, password text)
--/----------------------------------------------------------------
create table callrecords (callrecordid integer primary key, serverid integer, address text, name text, number text, duration integer, disposition text, notes text, timestamp text, type text)
--/----------------------------------------------------------------
create table contact (contactid text, address text, source text, name text, value text)
--/----------------------------------------------------------------
create table settings (address text, name text, value text)
--/----------------------------------------------------------------
create table connections (connectionid integer primary key, name text, type text)
--/----------------------------------------------------------------
create table endpoints (endpointid integer, serverid integer, address text, channel text, owned integer, priority integer, name text)
--/----------------------------------------------------------------
create table mobiles (address text, deviceid text, name text, number text, connectedaction text, connectedtimeout integer, disconnectedaction text, disconnectedtimeout integer, status text)
--/----------------------------------------------------------------
create table log (address text, output text)
--/----------------------------------------------------------------
create table notes (address text, name text, value text)
