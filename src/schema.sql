-- MariaDB schema of the data-access library: the tables and columns that its SQL reads and writes.

CREATE TABLE tbl_mainMenu (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    name VARCHAR(255),
    icon VARCHAR(255),
    `index` INT,
    path VARCHAR(255),
    role VARCHAR(255)
);

CREATE TABLE tbl_fields (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    id_tbl_fieldTypes INT,
    name VARCHAR(255),
    description TEXT,
    customRow VARCHAR(255),
    previousValue BOOLEAN
);

CREATE TABLE tbl_fields_fields (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    `index` INT,
    operator VARCHAR(50),
    father INT,
    child INT
);

CREATE TABLE tbl_fieldsTypeZeroConfig (
    id_tbl_fields INT PRIMARY KEY,
    cumulate BOOLEAN
);

CREATE TABLE tbl_fieldsTypeOne (
    id_tbl_fields INT PRIMARY KEY,
    value DECIMAL(18, 4)
);

CREATE TABLE tbl_fieldsTypeTwo (
    id_tbl_fields INT PRIMARY KEY,
    id_unterkategorien INT
);

CREATE TABLE tbl_fieldsTypeThree (
    id_tbl_fields INT PRIMARY KEY,
    id_betriebszweige_hauptkategorien INT
);

CREATE TABLE tbl_fieldsTypeFour (
    id_tbl_fields INT PRIMARY KEY,
    id_betriebszweige INT
);

CREATE TABLE tbl_fieldsTypeFive (
    id_tbl_fields INT,
    scale VARCHAR(50),
    date DATE,
    value DECIMAL(18, 4),
    PRIMARY KEY (id_tbl_fields, scale, date)
);

CREATE TABLE tbl_fieldsTypeSix (
    id_tbl_fields INT PRIMARY KEY,
    id_konten VARCHAR(50)
);

CREATE TABLE tbl_fieldsTypeEight (
    typeEightField INT,
    id_tbl_fields INT,
    `index` INT
);

CREATE TABLE tbl_fieldsTypeEightConfig (
    id_tbl_fields INT,
    displaySum BOOLEAN
);

CREATE TABLE tbl_reports (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    name VARCHAR(255),
    id_betriebszweige INT,
    daily BOOLEAN,
    weekly BOOLEAN,
    monthly BOOLEAN,
    quarterly BOOLEAN,
    yearly BOOLEAN,
    allowsCustomTimespans BOOLEAN,
    id_tbl_reportTimespans INT
);

CREATE TABLE tbl_reports_fields (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    `index` INT,
    id_tbl_reports INT,
    id_tbl_fields INT,
    color VARCHAR(50),
    bold BOOLEAN,
    cursive BOOLEAN,
    underlined BOOLEAN,
    bgColor VARCHAR(50)
);

CREATE TABLE tbl_reportTimespans (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    name VARCHAR(255),
    id_tbl_reports INT,
    fixedTimespan BOOLEAN,
    variableTimespan INT,
    fixedStartdate DATE,
    fixedEnddate DATE
);

CREATE TABLE tbl_reportTimespan_sorting (
    id_tbl_reports INT,
    id_tbl_reportTimespans INT,
    sortIndex INT
);

CREATE TABLE tbl_reportPages (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    name VARCHAR(255),
    id_tbl_icons INT
);

CREATE TABLE tbl_reportPages_reports (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    `index` INT,
    id_tbl_reportpages INT,
    id_tbl_reports INT
);

CREATE TABLE tbl_icons (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    class VARCHAR(255)
);

CREATE TABLE tbl_dashboards (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    name VARCHAR(255),
    icon INT
);

CREATE TABLE tbl_dashboardRows (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    id_tbl_dashboard INT,
    `index` INT
);

CREATE TABLE tbl_dashboardCells (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    id_tbl_dashboardRows INT,
    `index` INT,
    id_tbl_reports INT,
    title VARCHAR(255),
    scaling VARCHAR(50),
    timespanType VARCHAR(50),
    defaultTimespan INT,
    fixedStartdate DATE,
    fixedEnddate DATE,
    type VARCHAR(50),
    customRow INT
);

CREATE TABLE tbl_dashbaordCells_fields (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    id_tbl_dashboardCells INT,
    id_tbl_fields INT,
    color VARCHAR(50)
);

CREATE TABLE tbl_periods (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    id_betriebszweige INT,
    startdate DATE,
    enddate DATE,
    notes TEXT
);

CREATE TABLE tbl_automatedImports (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    name VARCHAR(255),
    path VARCHAR(255),
    dateField VARCHAR(255),
    dateFormat VARCHAR(50),
    numberFormat VARCHAR(50),
    override BOOLEAN
);

CREATE TABLE tbl_automatedImports_fields (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    id_tbl_automatedImports INT,
    id_tbl_fieldsTypeFive INT,
    importField VARCHAR(255)
);

CREATE TABLE transaktionen (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    childOf INT,
    Unterkateg VARCHAR(50),
    Regel INT,
    Manuell BOOLEAN,
    Alias VARCHAR(255),
    Buchdatum DATE,
    id_tbl_periods INT,
    Valuta DATE,
    Zeit FLOAT,
    lfdnr FLOAT,
    Betrag DECIMAL(15, 2),
    Währungske VARCHAR(10),
    Referenz VARCHAR(255),
    Buchungste VARCHAR(255),
    `BLZ/BIC AG` VARCHAR(50),
    `Kto/IBAN A` VARCHAR(50),
    Textschlüs VARCHAR(50),
    Bankrefere VARCHAR(255),
    Name VARCHAR(255),
    `Zusatz (nu` VARCHAR(255),
    `Zweck 1` VARCHAR(255),
    `Zweck 2` VARCHAR(255),
    Info VARCHAR(255),
    `Zweck 3` VARCHAR(255),
    `Zweck 4` VARCHAR(255),
    `Zweck 5` VARCHAR(255),
    `Zweck 6` VARCHAR(255),
    `Zweck 7` VARCHAR(255),
    `Zweck 8` VARCHAR(255),
    `Zweck 9` VARCHAR(255),
    `Zweck 10` VARCHAR(255),
    `Zweck 11` VARCHAR(255),
    `Zweck 12` VARCHAR(255),
    `Zweck 13` VARCHAR(255),
    `Zweck 14` VARCHAR(255),
    Kategorie VARCHAR(255),
    `Auszug/Bla` VARCHAR(50),
    BLZ DOUBLE,
    Kontonumme VARCHAR(50),
    `Weitere Re` VARCHAR(255),
    `Abw. Name` VARCHAR(255),
    `Name 2 (nu` VARCHAR(255),
    `Abw. Name 1` VARCHAR(255),
    `IBAN 2 (nu` VARCHAR(50),
    F41 VARCHAR(255)
);

CREATE TABLE konten (
    konto VARCHAR(50) PRIMARY KEY,
    startsaldo DECIMAL(15, 2)
);

CREATE TABLE betriebszweige (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    BZ_ID INT,
    Betriebszweig VARCHAR(255)
);

CREATE TABLE hauptkategorien (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    HK_ID VARCHAR(50),
    hauptkategorie VARCHAR(255)
);

CREATE TABLE betriebszweige_hauptkategorien (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    id_betriebszweige INT,
    id_hauptkategorien INT
);

CREATE TABLE unterkategorien (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    unterkategorie VARCHAR(255),
    kategorie_ID VARCHAR(50),
    id_betriebszweige_hauptkategorien INT
);

CREATE TABLE regeln (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Beschreibung VARCHAR(255),
    Manuell BOOLEAN,
    Kategorie INT
);

CREATE TABLE regeln_felder (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    ID_regeln INT,
    Feld VARCHAR(255),
    Wert VARCHAR(255)
);
