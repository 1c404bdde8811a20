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
    SELECT a.*, LEFT(SHA2(a.id, 256), 32) AS idHash FROM Account a WHERE a.id = accountID;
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

CREATE PROCEDURE AccountChangeName(accountID CHAR(36), firstName VARCHAR(100), lastName VARCHAR(100))
BEGIN
    UPDATE Account a SET a.firstName = firstName, a.lastName = lastName WHERE a.id = accountID;
END //

-- Password reset: a request for an unknown address stores nothing and answers no row.
CREATE PROCEDURE AccountResetPasswordRequest(requestID CHAR(36), emailAddress VARCHAR(255), ip VARCHAR(45), syb BOOLEAN, validHours INT)
BEGIN
    INSERT INTO ResetPasswordRequest (id, accountID, emailAddress, ip, syb, brandID, creationTimestamp, expirationTimestamp)
    SELECT requestID, a.id, a.emailAddress, ip, syb, a.brandID, NOW(), NOW() + INTERVAL validHours HOUR
    FROM Account a WHERE a.emailAddress = emailAddress;
    SELECT r.brandID FROM ResetPasswordRequest r WHERE r.id = requestID;
END //

CREATE PROCEDURE GetAccountResetPasswordRequest(requestID CHAR(36))
BEGIN
    SELECT r.emailAddress, r.syb, r.brandID FROM ResetPasswordRequest r
    WHERE r.id = requestID AND r.used = 0 AND r.expirationTimestamp > NOW();
END //

-- Closes the address's open requests and answers its account.
CREATE PROCEDURE AccountResetPassword(emailAddress VARCHAR(255))
BEGIN
    UPDATE ResetPasswordRequest r SET r.used = 1 WHERE r.emailAddress = emailAddress;
    SELECT a.id FROM Account a WHERE a.emailAddress = emailAddress;
END //

CREATE PROCEDURE QueueEmail(accountID CHAR(36), senderAddress VARCHAR(255), fromAddress VARCHAR(255), toAddresses TEXT,
    bccAddresses TEXT, subject VARCHAR(500), bodyText LONGTEXT, htmlBody BOOLEAN, emailType VARCHAR(50), creationTimestamp DATETIME)
BEGIN
    INSERT INTO EmailQueue (accountID, senderAddress, fromAddress, toAddresses, bccAddresses, subject, bodyText, htmlBody, emailType, creationTimestamp)
    VALUES (accountID, senderAddress, fromAddress, toAddresses, bccAddresses, subject, bodyText, htmlBody, emailType, creationTimestamp);
END //

-- Invitations
CREATE PROCEDURE AccountInviteFriend(accountID CHAR(36), emailAddress VARCHAR(255))
BEGIN
    INSERT INTO Invitation (accountID, emailAddress, invited, status)
    VALUES (accountID, emailAddress, 1, IF(EXISTS (SELECT 1 FROM Account a WHERE a.emailAddress = emailAddress), 'X', 'I'));
END //

CREATE PROCEDURE GetAccountInvitationStatus(accountID CHAR(36))
BEGIN
    SELECT i.invited, i.emailAddress, i.creationTimestamp, i.status FROM Invitation i
    WHERE i.accountID = accountID ORDER BY i.creationTimestamp DESC, i.id DESC;
END //

CREATE PROCEDURE GetAccountPriberoDetail(accountID CHAR(36))
BEGIN
    SELECT COALESCE(SUM(p.total), 0E0) AS total, COALESCE(SUM(p.used), 0E0) AS used FROM PriberoCredit p WHERE p.accountID = accountID;
END //

-- Opt-outs: an unknown account hash records nothing.
CREATE PROCEDURE UnsubscribeFromInvitationEmail(idHash VARCHAR(64), emailAddress VARCHAR(255))
BEGIN
    INSERT INTO EmailOptOut (emailAddress, emailType, accountID)
    SELECT emailAddress, 'invite', a.id FROM Account a WHERE LEFT(SHA2(a.id, 256), 32) = idHash;
END //

CREATE PROCEDURE EmailUnsubscribe(emailAddress VARCHAR(255), emailType VARCHAR(50))
BEGIN
    INSERT INTO EmailOptOut (emailAddress, emailType) VALUES (emailAddress, emailType);
END //

CREATE PROCEDURE ResetAutoGenerateFlag(accountID CHAR(36), clientID VARCHAR(64))
BEGIN
    UPDATE UserProject up SET up.autoGenerate = 0 WHERE up.accountID = accountID AND up.clientID = clientID;
END //

-- With firstTimeOnly, a code already recorded for the address is not recorded again.
CREATE PROCEDURE CSI_AddUserCoupon(code VARCHAR(50), emailAddress VARCHAR(255), firstTimeOnly BOOLEAN)
BEGIN
    INSERT INTO UserCoupon (code, emailAddress)
    SELECT code, emailAddress FROM DUAL
    WHERE NOT (firstTimeOnly AND EXISTS (SELECT 1 FROM UserCoupon u WHERE u.emailAddress = emailAddress AND u.code = code));
END //

DELIMITER ;
