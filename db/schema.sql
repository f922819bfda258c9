-- 企业端 iQS/iEQM 数据库和电子申报数据库中本程序读写的表（MariaDB）。
-- 数量和重量以 DES 加密后的文本保存（ClsiQS 用 ClsDES 解密）。
CREATE TABLE IF NOT EXISTS T_Base_Enterprise (
  EnterpriseCode VARCHAR(20) NOT NULL PRIMARY KEY,
  CorpChnName VARCHAR(100),
  RegistrationCode VARCHAR(20)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS T_Base_Country (
  CountryID VARCHAR(10) NOT NULL PRIMARY KEY,
  CountryName VARCHAR(50)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS T_Base_EntProduct (
  EnterpriseCode VARCHAR(20) NOT NULL,
  EntProductId VARCHAR(20) NOT NULL,
  ProductName VARCHAR(100),
  ProductCiqCode VARCHAR(20),
  ProductHSCode VARCHAR(20),
  ProductModel VARCHAR(100),
  Specification VARCHAR(100),
  HSUnitQuantityID VARCHAR(10),
  HSUnitQuantityName VARCHAR(20),
  HSUnitWeightID VARCHAR(10),
  HSUnitWeightName VARCHAR(20),
  PRIMARY KEY (EnterpriseCode, EntProductId)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS T_P_ProductBatch (
  EnterpriseCode VARCHAR(20) NOT NULL,
  ProductBatchID VARCHAR(30) NOT NULL,
  CountryID VARCHAR(10),
  PRIMARY KEY (EnterpriseCode, ProductBatchID)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS T_P_ComposeBatch (
  EnterpriseCode VARCHAR(20) NOT NULL,
  ComposeBatchID VARCHAR(30) NOT NULL,
  ComposeTime DATETIME,
  ComposeBatchType INT,
  PRIMARY KEY (EnterpriseCode, ComposeBatchID)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS T_P_ComposeBatchDetail (
  EnterpriseCode VARCHAR(20) NOT NULL,
  ComposeBatchID VARCHAR(30) NOT NULL,
  ProductBatchID VARCHAR(30),
  EntProductId VARCHAR(20),
  ComposeNO VARCHAR(10),
  DeclareGoodsName VARCHAR(100),
  DeclareQuantity VARCHAR(100),
  DeclareQuantityUnitCode VARCHAR(10),
  DeclareQuantityUnitName VARCHAR(20),
  DeclareWeight VARCHAR(100),
  DeclareWeightUnitCode VARCHAR(10),
  DeclareWeightUnitName VARCHAR(20),
  HSQuantity VARCHAR(100),
  HSWeight VARCHAR(100),
  iSec INT,
  ModelName VARCHAR(100)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS Ciq_Out_Apl_Bulk_Goods (
  BulkNo VARCHAR(30), EnterpriseCode VARCHAR(20), RegNo VARCHAR(20), Serial VARCHAR(10),
  BulkType VARCHAR(10), CnName VARCHAR(100), CnName_Sta VARCHAR(100), EnName VARCHAR(100),
  EnName_Sta VARCHAR(100), Model VARCHAR(100), HsCode VARCHAR(20), CiqType VARCHAR(20),
  ManuPlaceCode VARCHAR(10), ManuPlace VARCHAR(50), Weight VARCHAR(30), WeightUnitCode VARCHAR(10),
  WeightUnit VARCHAR(20), Weight_Sta VARCHAR(30), WeightUnitCode_Sta VARCHAR(10), WeightUnit_Sta VARCHAR(20),
  Quantity VARCHAR(30), QuantityUnitCode VARCHAR(10), QuantityUnit VARCHAR(20), Quantity_Sta VARCHAR(30),
  QuantityUnitCode_Sta VARCHAR(10), QuantityUnit_Sta VARCHAR(20), Amount VARCHAR(30), MoneyUnitCode VARCHAR(10),
  MoneyUnit VARCHAR(20), PackQuantity VARCHAR(30), PackUnitCode VARCHAR(10), PackUnit VARCHAR(20),
  Price VARCHAR(30), Waste_Flag VARCHAR(10), PurposeCode VARCHAR(10), PurposeName VARCHAR(50),
  ManuCode VARCHAR(20), ManuName VARCHAR(100), CHECKUP_TYPE_CODE VARCHAR(10), CHECKUP_TYPE_NAME VARCHAR(50),
  INSP_MODE_CODE VARCHAR(10), INSP_MODE_NAME VARCHAR(50), CHECKUP_WORK_CODE VARCHAR(10),
  CHECKUP_WORK_NAME VARCHAR(50), CONDITION_FLAG_CODE VARCHAR(10), CONDITION_FLAG_NAME VARCHAR(50),
  CIQ_Code VARCHAR(20)
) DEFAULT CHARSET=utf8mb4;
