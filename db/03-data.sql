-- Reference data.
USE VellevanX;

INSERT INTO Brand (id, companyName, addressLine1, addressLine2, phone, orderStatusURL, supportURL, logoPath, webURL,
    fromEmail, bccEmail, selleRoCompanyName, selleRoLogoPath, selleRoWebURL, selleRoSupportURL)
VALUES (1, 'Vellevan', '100 Main Street', 'Springfield, OR 97477', '1-800-555-0100',
    'http://127.0.0.1:8080/ViewOrderHistory.aspx', 'http://127.0.0.1:8080/support/', '/Images/vellevan_logo.png',
    'http://127.0.0.1:8080', 'service@vellevan.example', 'orders@vellevan.example',
    'SelleRo', '/Images/SelleRo_Logo.png', 'http://127.0.0.1:8080', 'http://127.0.0.1:8080/support/');

INSERT INTO GiftCardPrefix (prefix, validProducts) VALUES
    ('GRP', 'Photo books, calendars and greeting cards'),
    ('LVS', 'Photo books'),
    ('WAG', 'Canvas prints and posters');

INSERT INTO Country (isoCode, name, sortOrder, freeTextState) VALUES
    ('US', 'United States', 1, 0),
    ('CA', 'Canada', 2, 0),
    ('GB', 'United Kingdom', 3, 1);

INSERT INTO State (countryISOCode, code, name) VALUES
    ('US', 'CA', 'California'), ('US', 'NY', 'New York'), ('US', 'OR', 'Oregon'), ('US', 'TX', 'Texas'), ('US', 'WA', 'Washington'),
    ('CA', 'BC', 'British Columbia'), ('CA', 'ON', 'Ontario'), ('CA', 'QC', 'Quebec');

INSERT INTO CancellationReason (id, description) VALUES
    (1, 'I ordered the wrong product'),
    (2, 'I want to change my order'),
    (3, 'The price is too high'),
    (4, 'It will not arrive in time'),
    (7, 'Other');
