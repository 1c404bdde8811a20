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

-- Accounts: a taken e-mail address registers nothing and counts no row.
CREATE PROCEDURE AccountRegister(accountID CHAR(36), emailAddress VARCHAR(255), passwordSalt VARCHAR(64),
    passwordHash VARCHAR(64), siteID INT, statusID TINYINT UNSIGNED, emailSignup BOOLEAN, firstName VARCHAR(100),
    lastName VARCHAR(100), initialProduct TINYINT UNSIGNED)
BEGIN
    INSERT INTO Account (id, emailAddress, passwordSalt, passwordHash, siteID, statusID, emailSignup, firstName, lastName, initialProduct)
    SELECT accountID, emailAddress, passwordSalt, passwordHash, siteID, statusID, emailSignup, firstName, lastName, initialProduct
    FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM Account a WHERE a.emailAddress = emailAddress);
END //

CREATE PROCEDURE AccountGetLogin(emailAddress VARCHAR(255))
BEGIN
    SELECT a.id, a.passwordSalt, a.passwordHash FROM Account a WHERE a.emailAddress = emailAddress;
END //

CREATE PROCEDURE AccountGetByID(accountID CHAR(36))
BEGIN
    SELECT a.* FROM Account a WHERE a.id = accountID;
END //

CREATE PROCEDURE AccountChangePassword(accountID CHAR(36), passwordSalt VARCHAR(64), passwordHash VARCHAR(64))
BEGIN
    UPDATE Account a SET a.passwordSalt = passwordSalt, a.passwordHash = passwordHash WHERE a.id = accountID;
END //

-- The e-mail address and names, by ordinal.
CREATE PROCEDURE GetEmail(accountID CHAR(36))
BEGIN
    SELECT a.emailAddress, a.firstName, a.lastName FROM Account a WHERE a.id = accountID;
END //

-- An address that another account has changes nothing and counts no row.
CREATE PROCEDURE AcctMgmt_ChangeEmail(oldAccountID CHAR(36), newEmailAddress VARCHAR(255), firstName VARCHAR(100), lastName VARCHAR(100))
BEGIN
    IF NOT EXISTS (SELECT 1 FROM Account o WHERE o.emailAddress = newEmailAddress AND o.id <> oldAccountID) THEN
        UPDATE Account a SET a.emailAddress = newEmailAddress, a.firstName = firstName, a.lastName = lastName
        WHERE a.id = oldAccountID;
    END IF;
END //

-- With firstTimeOnly, a code already recorded for the address is not recorded again.
CREATE PROCEDURE CSI_AddUserCoupon(code VARCHAR(50), emailAddress VARCHAR(255), firstTimeOnly BOOLEAN)
BEGIN
    INSERT INTO UserCoupon (code, emailAddress)
    SELECT code, emailAddress FROM DUAL
    WHERE NOT (firstTimeOnly AND EXISTS (SELECT 1 FROM UserCoupon u WHERE u.emailAddress = emailAddress AND u.code = code));
END //

DELIMITER ;
