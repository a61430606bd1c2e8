-- Test-only procedures for the data access tests.
DELIMITER //
CREATE PROCEDURE test_CountTranslations(IN `@ResourceKey` VARCHAR(200), IN `@ClientId` INT, OUT `@recordCount` BIGINT)
BEGIN
    SELECT ResourceKey, ResourceValue FROM PI_Translation WHERE ResourceKey LIKE `@ResourceKey` AND (`@ClientId` IS NULL OR ClientId = `@ClientId`) ORDER BY ResourceKey;
    SELECT COUNT(*) INTO `@recordCount` FROM PI_Translation WHERE ResourceKey LIKE `@ResourceKey`;
END //
DELIMITER ;
