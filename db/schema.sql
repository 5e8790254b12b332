-- Schema of the Core area (PostgreSQL). Ids are text, as the site passes them; new ids come
-- from gen_random_uuid().

CREATE TABLE aspnetusers (
    Id varchar(128) PRIMARY KEY DEFAULT gen_random_uuid()::text,
    UserName varchar(256) NOT NULL UNIQUE,
    Email varchar(256),
    PasswordHash text
);

CREATE TABLE aspnetroles (
    Id varchar(128) PRIMARY KEY DEFAULT gen_random_uuid()::text,
    Name varchar(256) NOT NULL UNIQUE
);

CREATE TABLE coregroup (
    Id varchar(128) PRIMARY KEY DEFAULT gen_random_uuid()::text,
    Name varchar(256) NOT NULL
);

CREATE TABLE coregrouproles (
    GroupId varchar(128) NOT NULL REFERENCES coregroup (Id) ON DELETE CASCADE,
    RoleId varchar(128) NOT NULL REFERENCES aspnetroles (Id) ON DELETE CASCADE,
    PRIMARY KEY (GroupId, RoleId)
);

CREATE TABLE corecountry (
    IdCountry varchar(40) PRIMARY KEY DEFAULT gen_random_uuid()::text,
    Code varchar(5) NOT NULL,
    Description varchar(50) NOT NULL,
    IsEnabled boolean NOT NULL DEFAULT true
);

CREATE TABLE coreregion (
    IdRegion varchar(40) PRIMARY KEY DEFAULT gen_random_uuid()::text,
    IdCountry varchar(40) NOT NULL REFERENCES corecountry (IdCountry),
    Code varchar(5) NOT NULL,
    Description varchar(50) NOT NULL
);

CREATE TABLE coreprovince (
    IdProvince varchar(40) PRIMARY KEY DEFAULT gen_random_uuid()::text,
    IdRegion varchar(40) NOT NULL REFERENCES coreregion (IdRegion),
    IdCountry varchar(40) REFERENCES corecountry (IdCountry),
    Code varchar(5) NOT NULL,
    Description varchar(50) NOT NULL
);

CREATE TABLE coredistrict (
    IdDistrict varchar(40) PRIMARY KEY DEFAULT gen_random_uuid()::text,
    IdProvince varchar(40) NOT NULL REFERENCES coreprovince (IdProvince),
    IdRegion varchar(40) REFERENCES coreregion (IdRegion),
    IdCountry varchar(40) REFERENCES corecountry (IdCountry),
    Code varchar(5) NOT NULL,
    Description varchar(50) NOT NULL
);

CREATE TABLE corecompany (
    IdCompany varchar(40) PRIMARY KEY DEFAULT gen_random_uuid()::text,
    Rut varchar(12) NOT NULL,
    Name varchar(100) NOT NULL,
    Sucursal varchar(100),
    Address varchar(255),
    IdCountry varchar(40),
    IdRegion varchar(40),
    IdProvince varchar(40),
    IdDistrict varchar(40),
    Phone varchar(50),
    NameContact varchar(100),
    PhoneContact varchar(50),
    CelContact varchar(50),
    Acteco varchar(5),
    CreatedAt timestamp NOT NULL DEFAULT now(),
    CreatedAtUtc timestamp NOT NULL DEFAULT (now() AT TIME ZONE 'utc')
);

CREATE TABLE corecompanyusers (
    IdCompany varchar(40) NOT NULL REFERENCES corecompany (IdCompany) ON DELETE CASCADE,
    IdUser varchar(128) NOT NULL REFERENCES aspnetusers (Id) ON DELETE CASCADE,
    PRIMARY KEY (IdCompany, IdUser)
);

-- A user's permissions for a company: each row grants a group, a role, or both.
CREATE TABLE coreuserpermission (
    Id varchar(40) PRIMARY KEY DEFAULT gen_random_uuid()::text,
    UserId varchar(128) NOT NULL REFERENCES aspnetusers (Id) ON DELETE CASCADE,
    IdCompany varchar(40) NOT NULL REFERENCES corecompany (IdCompany) ON DELETE CASCADE,
    GroupId varchar(128) REFERENCES coregroup (Id) ON DELETE CASCADE,
    RoleId varchar(128) REFERENCES aspnetroles (Id) ON DELETE CASCADE
);

CREATE TABLE coreprefix (
    IdPrefix varchar(40) PRIMARY KEY DEFAULT gen_random_uuid()::text,
    Name varchar(50) NOT NULL
);

CREATE TABLE coreusersdata (
    IdUser varchar(128) PRIMARY KEY REFERENCES aspnetusers (Id) ON DELETE CASCADE,
    IdPrefix varchar(40) REFERENCES coreprefix (IdPrefix),
    Name varchar(50) NOT NULL,
    MidleName varchar(50),
    LastName varchar(50),
    Address varchar(100),
    IdCountry varchar(40),
    IdRegion varchar(40),
    IdProvince varchar(40),
    IdDistrict varchar(40),
    MobileNumber varchar(12),
    MailAddress varchar(100) NOT NULL,
    PhoneNumber varchar(12),
    Rut varchar(12),
    ImageProfile bytea,
    IsEnabled boolean NOT NULL DEFAULT true,
    IdUserCreator varchar(128),
    CreatedAt timestamp NOT NULL DEFAULT now(),
    UpdatedAt timestamp
);

CREATE TABLE coreentitytype (
    IdEntityType varchar(40) PRIMARY KEY DEFAULT gen_random_uuid()::text,
    Name varchar(100) NOT NULL
);

CREATE TABLE coreentity (
    IdEntity varchar(40) PRIMARY KEY DEFAULT gen_random_uuid()::text,
    IdBranchOffice varchar(40),
    BranchOfficeName varchar(250),
    RutBranchOffice varchar(12),
    FictionalRut boolean NOT NULL DEFAULT false,
    EffectiveDateStart timestamp,
    EffectiveDateEnd timestamp,
    IdEntityType varchar(40) REFERENCES coreentitytype (IdEntityType),
    BusinessName varchar(100),
    Alias varchar(50),
    PhoneNumber varchar(50),
    CommercialBusiness varchar(150),
    Address varchar(255),
    SecondAddress varchar(255),
    PostalCode integer,
    IdCoreCountry varchar(40),
    IdCoreRegion varchar(40),
    IdCoreProvince varchar(40),
    IdCoreDistrict varchar(40),
    FaxNumber varchar(50),
    Personality varchar(20),
    Nacionality varchar(20),
    IdUserCreator varchar(128),
    IdUserEditor varchar(128),
    CreatedAt timestamp NOT NULL DEFAULT now(),
    UpdatedAt timestamp
);

CREATE TABLE corecontributor (
    IdContributor serial PRIMARY KEY,
    ContributorCode varchar(20) NOT NULL,
    Name varchar(150) NOT NULL
);

CREATE TABLE corewebicon (
    Id serial PRIMARY KEY,
    WebIcon varchar(100) NOT NULL
);

CREATE TABLE corewebclass (
    Id serial PRIMARY KEY,
    WebClass varchar(100) NOT NULL
);

CREATE TABLE coresitemapnode (
    NodeKey varchar(40) PRIMARY KEY DEFAULT gen_random_uuid()::text,
    KeyParent varchar(40) REFERENCES coresitemapnode (NodeKey),
    Title varchar(100),
    Description varchar(250),
    ImageUrl varchar(100),
    Roles varchar(250),
    Area varchar(50),
    Controller varchar(50),
    Action varchar(50),
    NodeOrder integer NOT NULL DEFAULT 0,
    ChangeFrequencyId integer,
    UpdatePriorityId integer,
    CreatedAt timestamp DEFAULT now(),
    UpdatedAt timestamp
);

CREATE TABLE coreusertype (
    IdUserType varchar(40) PRIMARY KEY DEFAULT gen_random_uuid()::text,
    Name varchar(100) NOT NULL,
    IsEnabled boolean NOT NULL DEFAULT true,
    CreatedAt timestamp NOT NULL DEFAULT now(),
    CreatedAtUtc timestamp NOT NULL DEFAULT (now() AT TIME ZONE 'utc'),
    UpdatedAt timestamp,
    UpdatedAtUtc timestamp
);

-- The access log: one row for each action that a signed-in user opens.
CREATE TABLE coreuserlogtype (
    Id integer PRIMARY KEY,
    Name varchar(50) NOT NULL
);

CREATE TABLE coreuserlog (
    Id serial PRIMARY KEY,
    IdUserLogType integer NOT NULL REFERENCES coreuserlogtype (Id),
    UserId varchar(128) NOT NULL REFERENCES aspnetusers (Id) ON DELETE CASCADE,
    AreaName varchar(50),
    ControllerName varchar(50),
    ActionName varchar(50),
    AccessDate timestamp NOT NULL DEFAULT now()
);

-- The event log that Business.Log writes through spcore_eventlog_insert when EventLogArea is on.
CREATE TABLE coreeventlog (
    Id serial PRIMARY KEY,
    IdProcess varchar(20),
    ProcessName varchar(100),
    EventLogName varchar(100),
    EventType varchar(20),
    Source varchar(250),
    Message text,
    CreatedAt timestamp NOT NULL DEFAULT now()
);

CREATE PROCEDURE spcore_eventlog_insert(pidprocess varchar, pprocessname varchar, peventlogname varchar,
    peventtype varchar, psource varchar, pmessage text)
LANGUAGE sql
AS $$
    INSERT INTO coreeventlog (IdProcess, ProcessName, EventLogName, EventType, Source, Message)
    VALUES (pidprocess, pprocessname, peventlogname, peventtype, psource, pmessage);
$$;
