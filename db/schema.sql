-- Tables of the payment-channel screen, with a few seed rows. Loading this file starts the data over.
DROP TABLE IF EXISTS "OperateLog", "KuaiQianPayTerminalInfo", "CustomerKuaiQianPayPartner", "UserCustomer", "Customer";

CREATE TABLE "Customer" (
    "Customer_ID" varchar(20) PRIMARY KEY,
    "Abbrev" varchar(50),
    "Customer_Na" varchar(100)
);

-- The customers that each user may use.
CREATE TABLE "UserCustomer" (
    "UserNo" varchar(20),
    "Customer_ID" varchar(20),
    PRIMARY KEY ("UserNo", "Customer_ID")
);

CREATE TABLE "CustomerKuaiQianPayPartner" (
    "Customer_ID" varchar(20) PRIMARY KEY,
    "VendorMemberCode" varchar(50),
    "MemberCode" varchar(50),
    "MerchantId" varchar(50),
    "Customer_CertificateFileName" varchar(200),
    "Customer_CertificateAlias" varchar(100),
    "Customer_CertificatePwd" varchar(100),
    "KuaiQian_CertificateFileName" varchar(200),
    "SSL_CertificateFileName" varchar(200),
    "SSL_CertificateFileAlias" varchar(100)
);

CREATE TABLE "KuaiQianPayTerminalInfo" (
    "Customer_ID" varchar(20),
    "MachineID" varchar(20),
    "TerminalCode" varchar(50),
    PRIMARY KEY ("Customer_ID", "MachineID")
);

CREATE TABLE "OperateLog" (
    "LogID" serial PRIMARY KEY,
    "UserNo" varchar(20),
    "OperateTime" timestamp,
    "EditStatus" smallint,
    "ModuleFile" varchar(200),
    "ModuleName" varchar(100),
    "Operation" varchar(100),
    "KeyValue" varchar(200),
    "Remark" varchar(500)
);

INSERT INTO "Customer" VALUES
    ('C001', '东城店', '东城百货有限公司'),
    ('C002', '西城店', '西城商贸有限公司'),
    ('C003', '南城店', '南城零售有限公司'),
    ('C004', '北城店', '北城超市有限公司');
INSERT INTO "UserCustomer" VALUES ('U001', 'C001'), ('U001', 'C002'), ('U001', 'C003');
INSERT INTO "CustomerKuaiQianPayPartner" VALUES
    ('C001', 'V1001', 'M1001', 'MER1001', 'c001.pfx', 'c001', 'c001pwd', 'kq.cer', 'ssl_c001.pfx', 'sslc001'),
    ('C002', 'V1002', 'M1002', 'MER1002', 'c002.pfx', 'c002', 'c002pwd', 'kq.cer', 'ssl_c002.pfx', 'sslc002');
INSERT INTO "KuaiQianPayTerminalInfo" VALUES ('C001', '01', 'T0001'), ('C001', '02', 'T0002'), ('C002', '01', 'T0003');
