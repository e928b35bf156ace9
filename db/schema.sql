-- The tables that the library reads and writes.

-- One row per change of an object; a long value takes several rows, all but the last ending in <->.
create table history (
    id int unsigned not null auto_increment primary key,
    obj_id int unsigned not null,
    obj_type int unsigned not null,
    userrecord int unsigned not null,
    ref_value int not null default 0,
    obj_value varchar(255) null,
    daterecord datetime(3) not null default current_timestamp(3)
);

-- The users that CMN.User names.
create table users (
    id int unsigned not null auto_increment primary key,
    name varchar(100) not null
);

-- A dictionary for the combos and checklists filled by "query:".
create table dictionary (
    id int unsigned not null auto_increment primary key,
    name varchar(100) not null
);

insert into users (name) values ('admin');
insert into dictionary (name) values ('red'), ('green'), ('blue');
