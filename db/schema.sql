-- Tables of the test centre service and the rows it starts with.
-- Every synced table has modified_date and is_deleted: a delete is soft, so a changeset can tell it.

create table roles (
    id serial primary key,
    name varchar(20) not null,
    power varchar(1000),
    description varchar(200),
    creater integer,
    created_date timestamp,
    modifier integer,
    modified_date timestamp not null default localtimestamp,
    is_deleted boolean not null default false
);

create table users (
    id serial primary key,
    name varchar(20) not null,
    phone varchar(20),
    email varchar(20),
    role integer,
    signature varchar(200),
    password varchar(100) not null,
    creater integer,
    created_date timestamp,
    modifier integer,
    modified_date timestamp not null default localtimestamp,
    is_deleted boolean not null default false
);

create table organizations (
    id serial primary key,
    name varchar(20) not null,
    description varchar(200),
    creater integer,
    created_date timestamp,
    modifier integer,
    modified_date timestamp not null default localtimestamp,
    is_deleted boolean not null default false
);

create table vehicletypes (
    id serial primary key,
    name varchar(20) not null,
    description varchar(200),
    creater integer,
    created_date timestamp,
    modifier integer,
    modified_date timestamp not null default localtimestamp,
    is_deleted boolean not null default false
);

create table testtypes (
    id serial primary key,
    name varchar(20) not null,
    nickname varchar(50),
    organization integer not null,
    description varchar(200),
    creater integer,
    created_date timestamp,
    modifier integer,
    modified_date timestamp not null default localtimestamp,
    is_deleted boolean not null default false
);

-- 控制台
create table consoles (
    id serial primary key,
    name varchar(20) not null,
    organization integer not null,
    description varchar(200),
    help_text varchar(200),
    modifier integer,
    modified_date timestamp not null default localtimestamp,
    is_deleted boolean not null default false
);

create table workshops (
    id serial primary key,
    number varchar(20) not null,
    organization integer,
    description varchar(200),
    modifier integer,
    modified_date timestamp not null default localtimestamp,
    is_deleted boolean not null default false
);

create table flows (
    id serial primary key,
    name varchar(20) not null,
    description varchar(200),
    help_text varchar(200),
    modifier integer,
    modified_date timestamp not null default localtimestamp,
    is_deleted boolean not null default false
);

create table flowversions (
    id serial primary key,
    flow integer,
    name varchar(20),
    description varchar(200),
    modifier integer,
    modified_date timestamp not null default localtimestamp,
    is_deleted boolean not null default false
);

create table cars (
    id serial primary key,
    number varchar(20) not null,
    owner integer not null,
    testtype integer not null,
    vehicletype integer not null,
    status varchar(10),
    description varchar(200),
    creater integer,
    created_date timestamp,
    modifier integer,
    modified_date timestamp not null default localtimestamp,
    is_retired boolean not null default false,
    is_deleted boolean not null default false
);

-- 台架
create table bedstands (
    id serial primary key,
    name varchar(20) not null,
    nickname varchar(50),
    tag varchar(20),
    organization integer not null,
    description varchar(200),
    sort integer not null default 0,
    creater integer,
    created_date timestamp,
    modifier integer,
    modified_date timestamp not null default localtimestamp,
    is_retired boolean not null default false,
    is_deleted boolean not null default false
);

-- 工作单: a car's, or a bedstand's (is_bedstand); trace is the open step record, null once ended
create table instances (
    id serial primary key,
    flow integer not null,
    flowversion integer not null,
    is_bedstand boolean not null default false,
    car integer,
    bedstand integer,
    description varchar(200),
    step varchar(100),
    trace integer,
    recove_step varchar(100),
    outbox_users integer[],
    is_ended boolean not null default false,
    creater integer,
    created_date timestamp,
    modifier integer,
    modified_date timestamp not null default localtimestamp,
    is_deleted boolean not null default false
);

-- 流程履历: one step of a work order
create table traces (
    id serial primary key,
    instance integer not null,
    step varchar(100) not null,
    organization integer,
    handler integer,
    info text,
    start_date timestamp not null,
    end_date timestamp,
    due_days integer,
    yellow_due timestamp
);

-- 控制台履历: opened for each console of the organization that a trace goes to
create table chips (
    id serial primary key,
    trace integer not null,
    console integer not null,
    is_sent boolean not null default false,
    sender integer,
    sent_date timestamp,
    created_date timestamp not null
);

-- The admin logs in with email "admin" and password "hhhhhh" (stored DES-encrypted, as Function.Encrypt(text, EncryptType.DesPassword) gives it).
insert into roles(name, power, description) values('管理员', 'admin,car_owner', '系统管理员');
insert into users(name, phone, email, role, signature, password) values('管理员', '', 'admin', 1, '', '38sJDXDNTKo=');
insert into organizations(name, description) values('试验部', ''), ('检测部', '');
insert into consoles(name, organization, description, help_text) values('一号控制台', 1, '', ''), ('二号控制台', 1, '', ''), ('三号控制台', 2, '', '');
insert into workshops(number, organization, description) values('W01', 1, ''), ('W02', 2, '');
insert into flows(name, description, help_text) values('整车试验', '', ''), ('台架试验', '', '');
insert into flowversions(flow, name, description) values(1, 'V1', ''), (1, 'V2', ''), (2, 'V1', '');
