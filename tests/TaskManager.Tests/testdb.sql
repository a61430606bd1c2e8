-- Test-only procedures for the data access tests.
DELIMITER //
CREATE PROCEDURE test_CountTranslations(IN `@ResourceKey` VARCHAR(200), IN `@ClientId` INT, OUT `@recordCount` BIGINT)
BEGIN
    SELECT ResourceKey, ResourceValue FROM PI_Translation WHERE ResourceKey LIKE `@ResourceKey` AND (`@ClientId` IS NULL OR ClientId = `@ClientId`) ORDER BY ResourceKey;
    SELECT COUNT(*) INTO `@recordCount` FROM PI_Translation WHERE ResourceKey LIKE `@ResourceKey`;
END //
DELIMITER ;

-- External users are told from employees by their id: keep the two apart.
ALTER TABLE PI_ExternalUsers AUTO_INCREMENT = 1000000;
