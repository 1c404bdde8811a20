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

-- Shipping addresses: a save answers the address's id, or no row for another account's address.
CREATE PROCEDURE AccountAddressGet(accountID CHAR(36), addressID INT)
BEGIN
    SELECT a.*, d.accountID IS NOT NULL AS isDefaultShipping
    FROM AccountAddress a LEFT JOIN AccountDefaultShippingAddress d ON d.accountAddressID = a.id
    WHERE a.accountID = accountID AND (addressID IS NULL OR a.id = addressID)
    ORDER BY isDefaultShipping DESC, a.creationTimestamp DESC, a.id DESC;
END //

CREATE PROCEDURE AccountAddressSave(addressID INT, accountID CHAR(36), title VARCHAR(20), firstName VARCHAR(100),
    lastName VARCHAR(100), address VARCHAR(255), address2 VARCHAR(255), city VARCHAR(100), state VARCHAR(100),
    zipCode VARCHAR(20), countryISOCode CHAR(2), phone VARCHAR(30), isShipping BOOLEAN, isBilling BOOLEAN, isDefault BOOLEAN)
BEGIN
    DECLARE savedID INT DEFAULT addressID;
    IF addressID = 0 THEN
        INSERT INTO AccountAddress (accountID, title, firstName, lastName, address, address2, city, state, zipCode, countryISOCode, phone, isShipping, isBilling)
        VALUES (accountID, title, firstName, lastName, address, address2, city, state, zipCode, countryISOCode, phone, isShipping, isBilling);
        SET savedID = LAST_INSERT_ID();
    ELSE
        UPDATE AccountAddress a SET a.title = title, a.firstName = firstName, a.lastName = lastName, a.address = address,
            a.address2 = address2, a.city = city, a.state = state, a.zipCode = zipCode, a.countryISOCode = countryISOCode,
            a.phone = phone, a.isShipping = isShipping, a.isBilling = isBilling
        WHERE a.id = addressID AND a.accountID = accountID;
    END IF;
    IF EXISTS (SELECT 1 FROM AccountAddress a WHERE a.id = savedID AND a.accountID = accountID) THEN
        IF isDefault THEN
            REPLACE INTO AccountDefaultShippingAddress (accountID, accountAddressID) VALUES (accountID, savedID);
        ELSE
            DELETE FROM AccountDefaultShippingAddress WHERE accountAddressID = savedID;
        END IF;
        SELECT savedID AS id;
    END IF;
END //

CREATE PROCEDURE AccountAddressRemove(accountID CHAR(36), addressID INT)
BEGIN
    DELETE d FROM AccountDefaultShippingAddress d WHERE d.accountID = accountID AND d.accountAddressID = addressID;
    DELETE a FROM AccountAddress a WHERE a.accountID = accountID AND a.id = addressID;
END //

-- Billing addresses, alike
CREATE PROCEDURE BillingAddressGet(accountID CHAR(36), addressID INT)
BEGIN
    SELECT b.*, d.accountID IS NOT NULL AS isDefaultBilling
    FROM BillingAddress b LEFT JOIN AccountDefaultBillingAddress d ON d.accountID = b.accountID AND d.accountAddressID = b.id
    WHERE b.accountID = accountID AND b.id = addressID;
END //

CREATE PROCEDURE BillingAddressSave(addressID INT, accountID CHAR(36), title VARCHAR(20), firstName VARCHAR(100),
    lastName VARCHAR(100), address VARCHAR(255), address2 VARCHAR(255), city VARCHAR(100), state VARCHAR(100),
    zipCode VARCHAR(20), countryISOCode CHAR(2), phone VARCHAR(30), creditCardNumber VARCHAR(255),
    creditCardLabel VARCHAR(30), expiresMonth SMALLINT, expiresYear SMALLINT, isDefault BOOLEAN)
BEGIN
    DECLARE savedID INT DEFAULT addressID;
    IF addressID = 0 THEN
        INSERT INTO BillingAddress (accountID, title, firstName, lastName, address, address2, city, state, zipCode, countryISOCode,
            phone, creditCardNumber, creditCardLabel, expiresMonth, expiresYear)
        VALUES (accountID, title, firstName, lastName, address, address2, city, state, zipCode, countryISOCode,
            phone, creditCardNumber, creditCardLabel, expiresMonth, expiresYear);
        SET savedID = LAST_INSERT_ID();
    ELSE
        -- An empty card number keeps the stored one; no label (an address saved without its card) keeps the stored
        -- label and expiry.
        UPDATE BillingAddress b SET b.title = title, b.firstName = firstName, b.lastName = lastName, b.address = address,
            b.address2 = address2, b.city = city, b.state = state, b.zipCode = zipCode, b.countryISOCode = countryISOCode,
            b.phone = phone, b.creditCardNumber = COALESCE(NULLIF(creditCardNumber, ''), b.creditCardNumber),
            b.expiresMonth = IF(creditCardLabel IS NULL, b.expiresMonth, expiresMonth),
            b.expiresYear = IF(creditCardLabel IS NULL, b.expiresYear, expiresYear),
            b.creditCardLabel = COALESCE(creditCardLabel, b.creditCardLabel)
        WHERE b.id = addressID AND b.accountID = accountID;
    END IF;
    IF EXISTS (SELECT 1 FROM BillingAddress b WHERE b.id = savedID AND b.accountID = accountID) THEN
        IF isDefault THEN
            REPLACE INTO AccountDefaultBillingAddress (accountID, accountAddressID) VALUES (accountID, savedID);
        ELSE
            DELETE FROM AccountDefaultBillingAddress WHERE accountAddressID = savedID;
        END IF;
        SELECT savedID AS id;
    END IF;
END //

CREATE PROCEDURE BillingAddressRemove(accountID CHAR(36), addressID INT)
BEGIN
    DELETE d FROM AccountDefaultBillingAddress d WHERE d.accountID = accountID AND d.accountAddressID = addressID;
    DELETE b FROM BillingAddress b WHERE b.accountID = accountID AND b.id = addressID;
END //

-- Saved cards
CREATE PROCEDURE AccountPaymentSave(paymentID INT, accountID CHAR(36), creditCardNumber VARCHAR(255), creditCardLabel VARCHAR(30),
    expiresMonth SMALLINT, expiresYear SMALLINT, isDefault BOOLEAN)
BEGIN
    DECLARE savedID INT DEFAULT paymentID;
    IF isDefault THEN
        UPDATE AccountPayment p SET p.isDefault = 0 WHERE p.accountID = accountID;
    END IF;
    IF paymentID = 0 THEN
        INSERT INTO AccountPayment (accountID, creditCardNumber, creditCardLabel, expiresMonth, expiresYear, isDefault)
        VALUES (accountID, creditCardNumber, creditCardLabel, expiresMonth, expiresYear, isDefault);
        SET savedID = LAST_INSERT_ID();
    ELSE
        -- No card number keeps the stored card.
        UPDATE AccountPayment p SET p.creditCardNumber = COALESCE(creditCardNumber, p.creditCardNumber),
            p.creditCardLabel = COALESCE(creditCardLabel, p.creditCardLabel),
            p.expiresMonth = expiresMonth, p.expiresYear = expiresYear, p.isDefault = isDefault
        WHERE p.id = paymentID AND p.accountID = accountID;
    END IF;
    SELECT p.id, p.creditCardLabel FROM AccountPayment p WHERE p.id = savedID AND p.accountID = accountID;
END //

CREATE PROCEDURE AccountPaymentList(accountID CHAR(36))
BEGIN
    SELECT p.id, p.creditCardLabel, p.expiresMonth, p.expiresYear, p.isDefault FROM AccountPayment p
    WHERE p.accountID = accountID ORDER BY p.isDefault DESC, p.id DESC;
END //

CREATE PROCEDURE AccountPaymentRemove(accountID CHAR(36), paymentID INT)
BEGIN
    DELETE p FROM AccountPayment p WHERE p.accountID = accountID AND p.id = paymentID;
END //

-- Countries in their order, and a country's states (none for a country whose state is typed)
CREATE PROCEDURE CountryList()
BEGIN
    SELECT c.isoCode, c.name, c.freeTextState FROM Country c ORDER BY c.sortOrder;
END //

CREATE PROCEDURE StateList(countryISOCode CHAR(2))
BEGIN
    SELECT c.freeTextState, s.code, s.name FROM Country c LEFT JOIN State s ON s.countryISOCode = c.isoCode
    WHERE c.isoCode = countryISOCode ORDER BY s.name;
END //

-- Order history: the orders grid (a row per order line, newest order first), the pre-orders grid and the IDD grid
CREATE PROCEDURE AcctMgmt_GetOrderHistory(accountID CHAR(36))
BEGIN
    SELECT o.orderNumber, i.orderLine, o.status, COALESCE(o.shipTimestamp, TIMESTAMP '9999-12-31 00:00:00') AS shipTimestamp,
        o.partnerOrderNumber, i.orderItemResultXML, i.vellevanSku, o.creationTimestamp, i.projectTitle, i.clientID,
        i.productDescription, i.orderQuantity
    FROM VellevanOrder o JOIN VellevanOrderItem i ON i.orderNumber = o.orderNumber
    WHERE o.accountID = accountID ORDER BY o.creationTimestamp DESC, o.orderNumber, i.orderLine;
END //

CREATE PROCEDURE AcctMgmt_GetPreOrderHistory(accountID CHAR(36))
BEGIN
    SELECT p.preOrderNumber AS orderNumber, i.itemLine AS orderLine, p.creationTimestamp, p.projectTitle,
        i.productDescription, i.itemQuantity
    FROM PreOrder p JOIN PreOrderItem i ON i.preOrderNumber = p.preOrderNumber
    WHERE p.accountID = accountID ORDER BY p.creationTimestamp DESC, p.preOrderNumber, i.itemLine;
END //

CREATE PROCEDURE AcctMgmt_GetIDDOrders(accountID CHAR(36))
BEGIN
    SELECT d.orderNumber, d.orderLine, d.productDescription, d.orderStatus, d.expirationDate, d.creationTimestamp, d.modificationTimestamp
    FROM IDDOrder d WHERE d.accountID = accountID ORDER BY d.creationTimestamp DESC, d.orderNumber, d.orderLine;
END //

CREATE PROCEDURE AcctMgmt_GetIDDOrder(orderNumber VARCHAR(20), orderLine INT)
BEGIN
    SELECT UPPER(c.code) AS codeUpperCase FROM IDDCode c WHERE c.orderNumber = orderNumber AND c.orderLine = orderLine ORDER BY c.code;
END //

-- One row; line0 is empty when the order is not that account's.
CREATE PROCEDURE AcctMgmt_GetShippingInfo(accountID CHAR(36), orderNumber VARCHAR(20))
BEGIN
    SELECT COALESCE(x.line0, '') AS line0, x.line1, x.line2, x.line3, x.line4, x.creationTimestamp
    FROM (SELECT 1 AS one) d LEFT JOIN (
        SELECT CONCAT_WS(' ', o.shipToFirstName, o.shipToLastName) AS line0, o.shipToAddress AS line1,
            COALESCE(o.shipToAddress2, '') AS line2, CONCAT(o.shipToCity, ', ', o.shipToState, ' ', o.shipToZipCode) AS line3,
            c.name AS line4, o.creationTimestamp
        FROM VellevanOrder o LEFT JOIN Country c ON c.isoCode = o.shipToCountry
        WHERE o.orderNumber = orderNumber AND o.accountID = accountID) x ON 1 = 1;
END //

CREATE PROCEDURE AcctMgmt_GetShippingVia(orderNumber VARCHAR(20))
BEGIN
    SELECT o.shippingVia, CONCAT_WS(' ', o.shipToFirstName, o.shipToLastName) AS sentToName
    FROM VellevanOrder o WHERE o.orderNumber = orderNumber;
END //

-- Orders and pre-orders as the library loads them
CREATE PROCEDURE VellevanOrderGet(orderNumber VARCHAR(20))
BEGIN
    SELECT o.*, b.companyName AS brandDisplayName FROM VellevanOrder o LEFT JOIN Brand b ON b.id = o.brandID
    WHERE o.orderNumber = orderNumber;
END //

CREATE PROCEDURE VellevanOrderItemsGet(orderNumber VARCHAR(20))
BEGIN
    SELECT i.*, o.shipToFirstName, o.shipToLastName, o.shipToCountry
    FROM VellevanOrderItem i JOIN VellevanOrder o ON o.orderNumber = i.orderNumber
    WHERE i.orderNumber = orderNumber ORDER BY i.orderLine;
END //

CREATE PROCEDURE PreOrderGet(preOrderNumber VARCHAR(20))
BEGIN
    SELECT p.* FROM PreOrder p WHERE p.preOrderNumber = preOrderNumber;
END //

CREATE PROCEDURE PreOrderItemsGet(preOrderNumber VARCHAR(20))
BEGIN
    SELECT i.* FROM PreOrderItem i WHERE i.preOrderNumber = preOrderNumber ORDER BY i.itemLine;
END //

CREATE PROCEDURE GetUserProjectStore(projectPK INT)
BEGIN
    SELECT s.preorderDeadline FROM UserProjectStore s WHERE s.projectPK = projectPK;
END //

-- The account's orders and pre-orders, a row per item
CREATE PROCEDURE AcctMgmt_GetAllOrders(accountID CHAR(36))
BEGIN
    SELECT o.orderNumber, FALSE AS isPreOrder, o.creationTimestamp, i.vellevanSku AS sku
    FROM VellevanOrder o JOIN VellevanOrderItem i ON i.orderNumber = o.orderNumber WHERE o.accountID = accountID
    UNION ALL
    SELECT p.preOrderNumber, TRUE, p.creationTimestamp, i.sku
    FROM PreOrder p JOIN PreOrderItem i ON i.preOrderNumber = p.preOrderNumber WHERE p.accountID = accountID;
END //

CREATE PROCEDURE AcctMgmt_GetCancellationReasons()
BEGIN
    SELECT r.id, r.description FROM CancellationReason r ORDER BY r.id;
END //

-- Cancelling an order
CREATE PROCEDURE AcctMgmt_CancelOrderInfo(orderNumber VARCHAR(20))
BEGIN
    SELECT i.productDescription, i.orderQuantity FROM VellevanOrderItem i WHERE i.orderNumber = orderNumber ORDER BY i.orderLine;
END //

-- -1: no order lines to cancel; -255: already cancelled; 0: too late (out of production or over 30 minutes old); 1: it can be cancelled
CREATE PROCEDURE AcctMgmt_OrderCancelCheck(orderNumber VARCHAR(20))
BEGIN
    SELECT CASE
        WHEN NOT EXISTS (SELECT 1 FROM VellevanOrderItem i WHERE i.orderNumber = orderNumber) THEN -1
        WHEN o.status IN (4, 210, 500) THEN -255
        WHEN o.status NOT IN (0, 2, 5, 6, 7, 80, 100, 101, 102, 110, 111, 112) OR o.creationTimestamp < NOW() - INTERVAL 30 MINUTE THEN 0
        ELSE 1 END AS result
    FROM VellevanOrder o WHERE o.orderNumber = orderNumber;
END //

CREATE PROCEDURE AcctMgmt_OrderCancelFinalInfo(orderNumber VARCHAR(20))
BEGIN
    SELECT o.paymentResult, o.billToFirstName, COALESCE(i.projectTitle, '') AS projectTitle, o.orderTotal, o.emailAddress,
        o.paymentGateway, o.ccNumber
    FROM VellevanOrder o LEFT JOIN VellevanOrderItem i ON i.orderNumber = o.orderNumber AND i.orderLine = 0
    WHERE o.orderNumber = orderNumber;
END //

-- Returns 0 when the order (and its pre-paid codes) are cancelled, 1 when there is no such order still open.
CREATE PROCEDURE CSI_SetCancel(pOrderNumber VARCHAR(20), pComment VARCHAR(255), pChargeable BOOLEAN, pBeforePrinting INT,
    pOverride BOOLEAN, pDoRefund BOOLEAN, pReasonID VARCHAR(10), pOtherReason VARCHAR(500))
BEGIN
    UPDATE VellevanOrder o SET o.status = 4, o.modificationTimestamp = NOW(), o.cancellationReasonID = pReasonID,
        o.cancellationReason = pOtherReason
    WHERE o.orderNumber = pOrderNumber AND o.status NOT IN (4, 210, 500);
    SET @cancelled = ROW_COUNT();
    UPDATE IDDOrder d SET d.orderStatus = 210, d.modificationTimestamp = NOW() WHERE d.orderNumber = pOrderNumber;
    SELECT IF(@cancelled > 0, 0, 1) AS RETURN_VALUE;
END //

CREATE PROCEDURE CSI_SetTotalRefund(pOrderNumber VARCHAR(20), pComment VARCHAR(255), pChargeable BOOLEAN, pRefundResult VARCHAR(500),
    pStatus CHAR(1), pCancellationReasonID VARCHAR(10))
BEGIN
    INSERT INTO Refund (orderNumber, comment, chargeable, refundResult, status, cancellationReasonID)
    VALUES (pOrderNumber, pComment, pChargeable, pRefundResult, pStatus, pCancellationReasonID);
END //

CREATE PROCEDURE AcctMgmt_GetIDDOrderForCancel(orderNumber VARCHAR(20))
BEGIN
    SELECT d.creationTimestamp, d.orderStatus, d.amount, d.balance, d.expirationDate FROM IDDOrder d WHERE d.orderNumber = orderNumber;
END //

-- Cancelling a pre-order
CREATE PROCEDURE AcctMgmt_CancelPreOrderInfo(preOrderNumber VARCHAR(20))
BEGIN
    SELECT IF(i.isPersonalizedSection, '1', '0') AS isPersonalizedSection, i.productDescription, i.itemQuantity
    FROM PreOrderItem i WHERE i.preOrderNumber = preOrderNumber ORDER BY i.itemLine;
END //

-- The pre-order's status, with a row per open child pre-order ('' when it has none)
CREATE PROCEDURE AcctMgmt_PreOrderCancelCheck(preOrderNumber VARCHAR(20))
BEGIN
    SELECT p.status, COALESCE(c.preOrderNumber, '') AS childPreOrder
    FROM PreOrder p LEFT JOIN PreOrder c ON c.basePreOrderNumber = p.preOrderNumber AND c.status = 1
    WHERE p.preOrderNumber = preOrderNumber;
END //

CREATE PROCEDURE AcctMgmt_PreOrderCancelFinalInfo(preOrderNumber VARCHAR(20))
BEGIN
    SELECT p.paymentResult, p.billToFirstName, COALESCE(p.projectTitle, '') AS projectTitle, p.preOrderTotal, p.emailAddress,
        p.paymentGateway, p.giftCardAmount, p.promotionDiscount, p.ccNumber, p.basePreOrderNumber
    FROM PreOrder p WHERE p.preOrderNumber = preOrderNumber;
END //

-- Returns 0 when the pre-order is cancelled, 1 when there is no such open pre-order.
CREATE PROCEDURE CSI_SetPreOrderCancel(pOrderNumber VARCHAR(20), pComment VARCHAR(255), pOverride BOOLEAN, pDoRefund BOOLEAN,
    pReasonID VARCHAR(10), pOtherReason VARCHAR(500))
BEGIN
    UPDATE PreOrder p SET p.status = 2, p.cancellationReasonID = pReasonID, p.cancellationReason = pOtherReason
    WHERE p.preOrderNumber = pOrderNumber AND p.status = 1;
    SELECT IF(ROW_COUNT() > 0, 0, 1) AS RETURN_VALUE;
END //

CREATE PROCEDURE CSI_SetPreOrderTotalRefund(pOrderNumber VARCHAR(20), pComment VARCHAR(255), pChargeable BOOLEAN, pRefundResult VARCHAR(500),
    pStatus CHAR(1), pCancellationReasonID VARCHAR(10))
BEGIN
    INSERT INTO Refund (orderNumber, comment, chargeable, refundResult, status, cancellationReasonID)
    VALUES (pOrderNumber, pComment, pChargeable, pRefundResult, pStatus, pCancellationReasonID);
END //

-- With firstTimeOnly, a code already recorded for the address is not recorded again.
CREATE PROCEDURE CSI_AddUserCoupon(code VARCHAR(50), emailAddress VARCHAR(255), firstTimeOnly BOOLEAN)
BEGIN
    INSERT INTO UserCoupon (code, emailAddress)
    SELECT code, emailAddress FROM DUAL
    WHERE NOT (firstTimeOnly AND EXISTS (SELECT 1 FROM UserCoupon u WHERE u.emailAddress = emailAddress AND u.code = code));
END //

DELIMITER ;
