-- The tables of TaskManager's database, with the reference rows that the jobs need.
-- Table names are spelled as the given SQL spells them: MariaDB on Linux tells their case apart.

CREATE TABLE PI_Translation (
    ClientId INT NOT NULL,
    VerticalId BIGINT NOT NULL,
    LanguageId INT NOT NULL,
    ResourceKey VARCHAR(200) NOT NULL,
    ResourceValue VARCHAR(4000) NOT NULL,
    PRIMARY KEY (ClientId, VerticalId, LanguageId, ResourceKey)
);
