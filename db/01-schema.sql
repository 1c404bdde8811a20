-- The site's database (MariaDB; the SQL Server stand-in in stubs/ serves it to SqlClient as "VellevanX").
CREATE DATABASE VellevanX CHARACTER SET utf8mb4;
USE VellevanX;

-- LINQ to SQL model (VellevanX.Core.DBContext)
CREATE TABLE Account (
    id CHAR(36) NOT NULL PRIMARY KEY,
    emailAddress VARCHAR(255) NOT NULL UNIQUE,
    passwordSalt VARCHAR(64) NOT NULL,
    passwordHash VARCHAR(64) NOT NULL,
    siteID INT NOT NULL DEFAULT 0,
    statusID TINYINT UNSIGNED NOT NULL,
    initialProduct TINYINT UNSIGNED NULL,
    brandID INT NOT NULL DEFAULT 1,
    firstName VARCHAR(100) NULL,
    lastName VARCHAR(100) NULL,
    emailSignup BOOLEAN NOT NULL DEFAULT 0,
    genderID TINYINT UNSIGNED NULL,
    birthday DATETIME NULL,
    doesLikeBook BOOLEAN NULL,
    doesLikeCard BOOLEAN NULL,
    doesLikeCalendar BOOLEAN NULL,
    doesLikePanel BOOLEAN NULL,
    doesLikePrint BOOLEAN NULL,
    doesLikePoster BOOLEAN NULL,
    doesLikeCanvas BOOLEAN NULL,
    creationTimestamp DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE Child (
    parentAccountID CHAR(36) NOT NULL,
    childIndex TINYINT UNSIGNED NOT NULL,
    birthday DATETIME NOT NULL,
    PRIMARY KEY (parentAccountID, childIndex)
);

CREATE TABLE UserProjectCollaborationRequest (
    id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    teamUserID CHAR(36) NOT NULL,
    firstName VARCHAR(100) NULL,
    lastName VARCHAR(100) NULL
);

CREATE TABLE AccountAddress (
    id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    accountID CHAR(36) NOT NULL,
    title VARCHAR(20) NULL,
    firstName VARCHAR(100) NULL,
    lastName VARCHAR(100) NULL,
    address VARCHAR(255) NULL,
    address2 VARCHAR(255) NULL,
    city VARCHAR(100) NULL,
    state VARCHAR(100) NULL,
    zipCode VARCHAR(20) NULL,
    countryISOCode CHAR(2) NULL,
    phone VARCHAR(30) NULL,
    isShipping BOOLEAN NOT NULL DEFAULT 1,
    isBilling BOOLEAN NOT NULL DEFAULT 0,
    creationTimestamp DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE AccountDefaultShippingAddress (
    accountID CHAR(36) NOT NULL PRIMARY KEY,
    accountAddressID INT NOT NULL UNIQUE
);

CREATE TABLE BillingAddress (
    id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    accountID CHAR(36) NOT NULL,
    title VARCHAR(20) NULL,
    firstName VARCHAR(100) NULL,
    lastName VARCHAR(100) NULL,
    address VARCHAR(255) NULL,
    address2 VARCHAR(255) NULL,
    city VARCHAR(100) NULL,
    state VARCHAR(100) NULL,
    zipCode VARCHAR(20) NULL,
    countryISOCode CHAR(2) NULL,
    phone VARCHAR(30) NULL,
    creditCardNumber VARCHAR(255) NULL,
    creditCardLabel VARCHAR(30) NULL,
    expiresMonth SMALLINT NULL,
    expiresYear SMALLINT NULL,
    creationTimestamp DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE AccountDefaultBillingAddress (
    accountID CHAR(36) NOT NULL PRIMARY KEY,
    accountAddressID INT NOT NULL
);

-- Orders (status: 0, 2, 5-7, 80, 100-112 in production; 3 and 8 shipped once shipTimestamp is past; 4, 210, 500 cancelled)
CREATE TABLE VellevanOrder (
    orderNumber VARCHAR(20) NOT NULL PRIMARY KEY,
    accountID CHAR(36) NOT NULL,
    status SMALLINT NOT NULL,
    creationTimestamp DATETIME NOT NULL,
    modificationTimestamp DATETIME NOT NULL,
    shipTimestamp DATETIME NULL,
    partnerOrderNumber VARCHAR(40) NOT NULL DEFAULT '',
    shippingVia VARCHAR(50) NULL,
    shipToFirstName VARCHAR(100) NULL,
    shipToLastName VARCHAR(100) NULL,
    shipToAddress VARCHAR(255) NULL,
    shipToAddress2 VARCHAR(255) NULL,
    shipToCity VARCHAR(100) NULL,
    shipToState VARCHAR(100) NULL,
    shipToZipCode VARCHAR(20) NULL,
    shipToCountry CHAR(2) NULL,
    billToFirstName VARCHAR(100) NOT NULL DEFAULT '',
    emailAddress VARCHAR(255) NOT NULL DEFAULT '',
    brandID INT NULL,
    -- paymentResult: the gateway's answer to the charge, e.g. 'Approved: <id>', 'Braintree: <id>', 'PayPal: <id>';
    -- 'Vellevan…' when nothing was charged (credits)
    paymentGateway VARCHAR(30) NOT NULL DEFAULT '',
    paymentResult VARCHAR(500) NOT NULL DEFAULT '',
    ccNumber VARCHAR(255) NOT NULL DEFAULT '',
    isYearbookPaymentProcessor BOOLEAN NOT NULL DEFAULT 0,
    shippingTotal FLOAT NOT NULL DEFAULT 0,
    taxesTotal FLOAT NOT NULL DEFAULT 0,
    internationalSurchargeTotal FLOAT NOT NULL DEFAULT 0,
    couponDiscount FLOAT NOT NULL DEFAULT 0,
    picabucksAmount FLOAT NOT NULL DEFAULT 0,
    promotionDiscount FLOAT NOT NULL DEFAULT 0,
    giftCardAmount FLOAT NOT NULL DEFAULT 0,
    orderTotal FLOAT NOT NULL DEFAULT 0,
    cancellationReasonID INT NULL,
    cancellationReason VARCHAR(500) NULL
);

CREATE TABLE VellevanOrderItem (
    orderNumber VARCHAR(20) NOT NULL,
    orderLine INT NOT NULL,
    vellevanSku VARCHAR(40) NOT NULL,
    productDescription VARCHAR(255) NOT NULL,
    orderQuantity INT NOT NULL,
    itemPrice FLOAT NOT NULL,
    projectTitle VARCHAR(255) NULL,
    clientID VARCHAR(64) NULL,
    orderItemResultXML TEXT NULL,
    PRIMARY KEY (orderNumber, orderLine)
);

-- Pre-orders (yearbooks ordered before the project's deadline) and their items; status 1 open, 2 cancelled by the
-- customer, 3 cancelled with a child pre-order, 4 cancelled by the adviser. A child pre-order (e.g. a personalized
-- section) names its basePreOrderNumber.
CREATE TABLE PreOrder (
    preOrderNumber VARCHAR(20) NOT NULL PRIMARY KEY,
    basePreOrderNumber VARCHAR(20) NOT NULL DEFAULT '',
    accountID CHAR(36) NOT NULL,
    status SMALLINT NOT NULL,
    creationTimestamp DATETIME NOT NULL,
    projectPK INT NULL,
    projectTitle VARCHAR(255) NULL,
    brandID INT NULL,
    billToFirstName VARCHAR(100) NOT NULL DEFAULT '',
    shipToFirstName VARCHAR(100) NULL,
    shipToLastName VARCHAR(100) NULL,
    emailAddress VARCHAR(255) NOT NULL DEFAULT '',
    paymentGateway VARCHAR(30) NOT NULL DEFAULT '',
    paymentResult VARCHAR(500) NOT NULL DEFAULT '',
    ccNumber VARCHAR(255) NOT NULL DEFAULT '',
    isYearbookPaymentProcessor BOOLEAN NOT NULL DEFAULT 1,
    usesTaxService BOOLEAN NOT NULL DEFAULT 0,
    coverStampPrice FLOAT NULL,
    coverStampPaymentResult VARCHAR(500) NULL,
    shippingTotal FLOAT NOT NULL DEFAULT 0,
    taxTotal FLOAT NOT NULL DEFAULT 0,
    internationalSurchargeTotal FLOAT NOT NULL DEFAULT 0,
    couponDiscount FLOAT NOT NULL DEFAULT 0,
    picabucksAmount FLOAT NOT NULL DEFAULT 0,
    promotionDiscount FLOAT NOT NULL DEFAULT 0,
    giftCardAmount FLOAT NOT NULL DEFAULT 0,
    preOrderTotal FLOAT NOT NULL DEFAULT 0,
    cancellationReasonID INT NULL,
    cancellationReason VARCHAR(500) NULL
);

CREATE TABLE PreOrderItem (
    preOrderNumber VARCHAR(20) NOT NULL,
    itemLine INT NOT NULL,
    sku VARCHAR(40) NOT NULL DEFAULT 'YB',
    productDescription VARCHAR(255) NOT NULL,
    itemQuantity INT NOT NULL,
    itemPrice FLOAT NOT NULL DEFAULT 0,
    isPersonalizedSection BOOLEAN NOT NULL DEFAULT 0,
    personalizedPrice FLOAT NOT NULL DEFAULT 0,
    personalizedPaymentResult VARCHAR(500) NULL,
    finalizedDate DATETIME NULL,
    PRIMARY KEY (preOrderNumber, itemLine)
);

-- A yearbook project's store: until when it takes pre-orders
CREATE TABLE UserProjectStore (
    projectPK INT NOT NULL PRIMARY KEY,
    preorderDeadline DATETIME NOT NULL
);

-- Pre-paid code (IDD) orders, a row per order line (the order itself is in VellevanOrder), and their codes;
-- orderStatus 210: cancelled; a balance under the amount: codes were used
CREATE TABLE IDDOrder (
    orderNumber VARCHAR(20) NOT NULL,
    orderLine INT NOT NULL,
    accountID CHAR(36) NOT NULL,
    productDescription VARCHAR(255) NOT NULL,
    orderStatus SMALLINT NOT NULL,
    amount FLOAT NOT NULL DEFAULT 0,
    balance FLOAT NOT NULL DEFAULT 0,
    expirationDate DATETIME NULL,
    creationTimestamp DATETIME NOT NULL,
    modificationTimestamp DATETIME NOT NULL,
    PRIMARY KEY (orderNumber, orderLine)
);

CREATE TABLE IDDCode (
    orderNumber VARCHAR(20) NOT NULL,
    orderLine INT NOT NULL,
    code VARCHAR(40) NOT NULL,
    PRIMARY KEY (orderNumber, orderLine, code)
);

-- Why a customer cancels
CREATE TABLE CancellationReason (
    id INT NOT NULL PRIMARY KEY,
    description VARCHAR(100) NOT NULL
);

-- Refunds of cancelled orders and pre-orders (status 'A' approved, 'F' failed)
CREATE TABLE Refund (
    id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    orderNumber VARCHAR(20) NOT NULL,
    comment VARCHAR(255) NULL,
    chargeable BOOLEAN NOT NULL,
    refundResult VARCHAR(500) NULL,
    status CHAR(1) NOT NULL,
    cancellationReasonID INT NULL,
    creationTimestamp DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- Saved cards (the number encrypted)
CREATE TABLE AccountPayment (
    id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    accountID CHAR(36) NOT NULL,
    creditCardNumber VARCHAR(255) NULL,
    creditCardLabel VARCHAR(30) NULL,
    expiresMonth SMALLINT NOT NULL,
    expiresYear SMALLINT NOT NULL,
    isDefault BOOLEAN NOT NULL,
    creationTimestamp DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- Countries the site ships to (freeTextState: the state is typed, not chosen) and their states
CREATE TABLE Country (
    isoCode CHAR(2) NOT NULL PRIMARY KEY,
    name VARCHAR(100) NOT NULL,
    sortOrder INT NOT NULL,
    freeTextState BOOLEAN NOT NULL
);

CREATE TABLE State (
    countryISOCode CHAR(2) NOT NULL,
    code VARCHAR(10) NOT NULL,
    name VARCHAR(100) NOT NULL,
    PRIMARY KEY (countryISOCode, code)
);

-- Coupons recorded for an e-mail address at sign-up
CREATE TABLE UserCoupon (
    id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    code VARCHAR(50) NOT NULL,
    emailAddress VARCHAR(255) NOT NULL,
    creationTimestamp DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- Password reset requests; each is good once, until it expires
CREATE TABLE ResetPasswordRequest (
    id CHAR(36) NOT NULL PRIMARY KEY,
    accountID CHAR(36) NOT NULL,
    emailAddress VARCHAR(255) NOT NULL,
    ip VARCHAR(45) NULL,
    syb BOOLEAN NOT NULL,
    brandID INT NOT NULL,
    creationTimestamp DATETIME NOT NULL,
    expirationTimestamp DATETIME NOT NULL,
    used BOOLEAN NOT NULL DEFAULT 0
);

-- E-mails waiting to be sent (nothing sends them here)
CREATE TABLE EmailQueue (
    id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    accountID CHAR(36) NULL,
    senderAddress VARCHAR(255) NULL,
    fromAddress VARCHAR(255) NULL,
    toAddresses TEXT NULL,
    bccAddresses TEXT NULL,
    subject VARCHAR(500) NULL,
    bodyText LONGTEXT NULL,
    htmlBody BOOLEAN NOT NULL,
    emailType VARCHAR(50) NULL,
    creationTimestamp DATETIME NOT NULL
);

-- Addresses that want no more e-mails of a type (for 'invite': from that inviting account)
CREATE TABLE EmailOptOut (
    id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    emailAddress VARCHAR(255) NOT NULL,
    emailType VARCHAR(50) NOT NULL,
    accountID CHAR(36) NULL,
    creationTimestamp DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- Invitations an account sent (invited = 1) and sign-ups through its link (invited = 0);
-- status 'I' invited, 'C' completed, 'X' the address had an account already
CREATE TABLE Invitation (
    id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    accountID CHAR(36) NOT NULL,
    emailAddress VARCHAR(255) NULL,
    invited BOOLEAN NOT NULL,
    status CHAR(1) NOT NULL,
    creationTimestamp DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- Referral credit (Pribero) an account earned and used
CREATE TABLE PriberoCredit (
    id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    accountID CHAR(36) NOT NULL,
    total DOUBLE NOT NULL,
    used DOUBLE NOT NULL DEFAULT 0
);

-- Users' projects
CREATE TABLE UserProject (
    clientID VARCHAR(64) NOT NULL PRIMARY KEY,
    accountID CHAR(36) NOT NULL,
    autoGenerate BOOLEAN NOT NULL DEFAULT 1
);

-- Brand e-mail info (LandaLin/VellevanX BrandEmailInfo)
CREATE TABLE Brand (
    id INT NOT NULL PRIMARY KEY,
    companyName VARCHAR(100) NOT NULL,
    addressLine1 VARCHAR(255) NULL,
    addressLine2 VARCHAR(255) NULL,
    phone VARCHAR(30) NULL,
    orderStatusURL VARCHAR(255) NULL,
    supportURL VARCHAR(255) NULL,
    logoPath VARCHAR(255) NULL,
    webURL VARCHAR(255) NULL,
    fromEmail VARCHAR(255) NULL,
    bccEmail VARCHAR(255) NULL,
    selleRoCompanyName VARCHAR(100) NULL,
    selleRoLogoPath VARCHAR(255) NULL,
    selleRoWebURL VARCHAR(255) NULL,
    selleRoSupportURL VARCHAR(255) NULL
);

-- Gift-card and voucher code prefixes and what each may buy
CREATE TABLE GiftCardPrefix (
    prefix CHAR(3) NOT NULL PRIMARY KEY,
    validProducts VARCHAR(500) NOT NULL
);
