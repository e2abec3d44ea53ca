-- DBUtility: the tables and procedures that the library names (T-SQL).
-- A caller's own bill and base-data tables belong to the caller.

-- 审批项目 (ClsXt_CheckItem, ClsXt_CheckItemHlp)
create table Xt_CheckItem (
    HItemID int identity(1,1) not null primary key,
    HNumber nvarchar(50) not null default '',
    HName nvarchar(100) not null default '',
    HStopflag bit not null default 0,
    HRemark nvarchar(200) not null default ''
);

-- 审批流 (ClsXt_CheckFlowMain, ClsXt_BaseBill.startCheckFlow)
create table Xt_CheckFlowMain (
    HInterID bigint not null primary key,
    HBillType nvarchar(20) not null default '',
    HBillNo nvarchar(50) not null default '',
    HBillTypeID nvarchar(20) not null default '',
    HName nvarchar(100) not null default '',
    HDeptID bigint not null default 0,
    HStandard bit not null default 0,
    HRemark nvarchar(200) not null default ''
);

create table Xt_CheckFlowSub (
    HInterID bigint not null,
    HEntryID bigint not null default 0,
    HSno int not null default 0,
    HFlowNo int not null default 0,
    HCheckItemID bigint not null default 0,
    HJumpFlag bit not null default 0,
    HMakerSelf bit not null default 0,
    HCheckMan nvarchar(50) not null default '',
    HRelationQty decimal(18,4) not null default 0
);

-- 单据审批状态 (ClsXt_BaseBill.startCheckFlow, RejectCheckFlowProgress)
create table Xt_BillCheckFlowStatus (
    HBillTypeID nvarchar(20) not null,
    HBillInterID bigint not null,
    HBillNo nvarchar(50) not null default '',
    HCheckFlowID bigint not null default 0,
    HCheckItemID bigint not null default 0,
    HChecker nvarchar(50) not null default '',
    HCheckDate datetime null,
    HCheckNote nvarchar(200) not null default ''
);

-- 审批权限 (ClsXt_BaseBill.RejectCheckFlowProgress)
create table Xt_CheckUserRight (
    HUserID nvarchar(50) not null,
    HCheckFlowInterID bigint not null,
    HCheckItemID bigint not null
);

-- 系统日志 (ClsXt_BaseBill, ClsPub.Add_Log)
create table System_Log (
    GeginDate datetime null,
    userid nvarchar(50) not null default '',
    WorkstationName nvarchar(100) not null default '',
    WorkList nvarchar(500) not null default '',
    SystemName nvarchar(100) not null default '',
    NetUserName nvarchar(100) not null default '',
    State nvarchar(50) not null default ''
);

-- 单据内码计数 (ClsPub.CreateBillID)
create table Xt_BillID (
    HBillType nvarchar(50) not null primary key,
    HMaxID bigint not null default 0
);
GO

-- 库存模块的过程 (ClsXt_BaseBill.CheckBill, AbandonCheck): the stock tables belong to the
-- larger program, so these only answer that nothing blocks.
create procedure h_KF_UPDateICinventory @HInterID nvarchar(20), @HBillType nvarchar(20), @HFlag nvarchar(10)
as
select '0' as HBack, '' as HBackRemark
GO

create procedure h_KF_UPDateICinventory_Move @HInterID nvarchar(20), @HBillType nvarchar(20), @HFlag nvarchar(10)
as
select '0' as HBack, '' as HBackRemark
GO

create procedure h_p_KF_ICinventoryStockCtrl @HInterID nvarchar(20), @HBillType nvarchar(20)
as
select '0' as HBack, '' as HBackRemark
GO
