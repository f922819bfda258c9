namespace iQSAsst
{
	/// <summary>
	/// 舱单信息
	/// </summary>
	public class BulkMessage
	{
		public string BULK_NO="";		//舱单编号
		public string REG_NO="";		//报关委托书编号
		public string BULK_TYPE="";			//舱单类型
		public string EnterpriseCode="";	//报送企业的海关10位代码

		public BulkMessage()
		{

		}
	}

	/// <summary>
	/// 商品信息
	/// </summary>
	public class GoodMessage
	{
		/// <summary>
		/// Shared by every goods item of the same bulk; SaveDB takes the bulk number, registration
		/// number, type and enterprise code from here.
		/// </summary>
		public BulkMessage bulkMessage;
		public string REG_NO="";		//报关委托书编号
		public string SERIAL_NO="";		//商品序号
		public string GOODS_CN="";		//商品名称中文
		public string GOODS_EN="";		//商品名称英文
		public string GOODS_MODEL="";	//规格型号
		public string HS_CODE="";		//商品编码
        public string CIQ_CODE = "";    //检验检疫编码
		public string ORI_AREA_CODE="";	//原产国
		public string WEIGHT="";		//毛重
		public string WEIGHT_UNIT_CODE="";//计量单位
		public string QUANTITY="";		//第一数量
		public string QUANTITY_UNIT_CODE="";//计量单位
		/// <summary>
		/// Holds STD_WEIGHT instead when the message's second quantity is "0".
		/// </summary>
		public string STD_QUANTITY="";	//第二数量
		public string STD_UNIT="";		//计量单位
		public string AMOUNT="";		//申报价格
		public string MONEY_UNIT="";	//币制
		public string PACK_QUAN="";		//件数
		public string PACK_KIND="";		//包装种类
		public string PRICE="";			//单价
		public string WASTE_FLAG="";	//旧机电类型
		public string PURPOSE_CODE="";	//用途
		public string PROD_REG_NO="";	//生产企业
		//以下字段为自扩展
		public string MODEL="";			//商品名称中文附加

		public GoodMessage()
		{

		}
	}
}
