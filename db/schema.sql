-- Tables of the project page. Enum values are stored as their text (正常, 审核通过, 未读, …).
create table if not exists users (userid serial primary key, nickname text, homepageaddress text, address text, personalintroduce text, photo text, email text);
create table if not exists category (categoryid serial primary key, categoryname text);
create table if not exists location (citycode text primary key, cityname text, provincename text);
create table if not exists project (projectid serial primary key, userid int, categoryid int, status text, adphoto text, adcontent text, editor text, videocode text, citycode text, detaildesc text, goal numeric(18, 2), duedate timestamp);
create table if not exists projectreward (rewardid serial primary key, projectid int, amount numeric(18, 2), description text);
create table if not exists projectback (backid serial primary key, projectid int, userid int, rewardid int, amount numeric(18, 2), status text);
create table if not exists projectupdate (updateid serial primary key, projectid int, title text, content text, createdtime timestamp);
create table if not exists projectfaq (faqid serial primary key, projectid int, question text, answer text);
create table if not exists projectcomments (commentid serial primary key, projectid int, userid int, nickname text, content text, isprojectowner boolean, createdtime timestamp);
create table if not exists company (companyid serial primary key, companyname text);
create table if not exists companyproject (companyid int, projectid int);
create table if not exists popularizesource (projectid int, source text, accesscount int not null default 0, primary key (projectid, source));
create table if not exists active (activeid serial primary key, activetypeid int, occurdate timestamp, projectid int, commentid int, userid int);
create table if not exists message (messageid serial primary key, title text, content text, createdby text, createdtime timestamp, "from" int, "to" int, msgcategory text, status text, projectid int);
create table if not exists administrators (id serial primary key, loginname text);
create table if not exists subscribe (subscribeid serial primary key, email text, projectid int, createdtime timestamp);
