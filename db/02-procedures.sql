-- Stored procedures the site calls by name. Columns are qualified inside them: MariaDB takes an
-- unqualified name that is also a parameter's for the parameter.
USE VellevanX;
DELIMITER //

CREATE PROCEDURE GetBrandEmailInfo(brandID INT)
BEGIN
    SELECT b.* FROM Brand b WHERE b.id = brandID;
END //

CREATE PROCEDURE GiftCardValidProducts(codePrefix VARCHAR(3))
BEGIN
    SELECT g.validProducts FROM GiftCardPrefix g WHERE g.prefix = codePrefix;
END //

DELIMITER ;
