namespace DORLERO
{
	public class AGPField
	{
		public bool FldAdd { get; set; }
		public bool FldAlias { get; set; }
		public long FldAttribute { get; set; }
		public bool FldAutoIncrement { get; set; }
		public bool FldBasicSearch { get; set; }
		public string FldCaption { get; set; }
		public string FldDefault { get; set; }
		public bool FldEdit { get; set; }
		public string FldFormat { get; set; }
		public bool FldGenerate { get; set; }
		public string FldHtmlTag { get; set; }
		public bool FldIsCustom { get; set; }
		public bool FldIsPrimaryKey { get; set; }
		public string FldName { get; set; }
		public string FldOrder { get; set; }
		public int FldOrderBy { get; set; }
		public string FldParm { get; set; }
		public string FldQuoteE { get; set; }
		public string FldQuoteS { get; set; }
		public bool FldReq { get; set; }
		public string FldSQL { get; set; }
		public bool FldSearch { get; set; }
		public int FldSeq { get; set; }
		public int FldSize { get; set; }
		public string FldSourceField { get; set; }
		public string FldSourceName { get; set; }
		public string FldSourceTable { get; set; }
		public string FldSrchOpr { get; set; }
		public string FldSrchOpr2 { get; set; }
		public bool FldSupport { get; set; }
		public bool FldSync { get; set; }
		public string FldSyncMessage { get; set; }
		public string FldTagLnkDisp2 { get; set; }
		public string FldTagLnkDisp3 { get; set; }
		public string FldTagLnkDisp4 { get; set; }
		public string FldTagLnkDisplay { get; set; }
		public string FldTagLnkFld { get; set; }
		public string FldTagLnkOrderBy { get; set; }
		public string FldTagLnkTbl { get; set; }
		public string FldTagValues { get; set; }
		public int FldType { get; set; }
		public string FldTypeName { get; set; }
		public bool FldUniqueIdx { get; set; }
		public string FldUploadPath { get; set; }
		public string FldVar { get; set; }
		public bool FldView { get; set; }
		public string FldViewTag { get; set; }
		public bool FldZeroLen { get; set; }
		public int NativeDataType { get; set; }
		public object GetV(string Name) { return null; }
		public bool SetV(string Name, object Value) { return false; }
		public void LoadFldDefault() { }
		public void LoadFldDataTypeDefault() { }
		public void LoadFld_ewDB(ewsqlx2.ewSQLField Fld) { }
	}

	public class AGPFields
	{
		public string TblName { get; set; }
	}
}
