/*
 * Shop item row holding three string columns, id_kcsp, barcode and dw.
 */
namespace Model
{
  /// <summary>
  /// 门店商品
  /// </summary>
  public class Tb_Shopsp
  {
    public string id_kcsp { get; set; }
    public string barcode { get; set; }
    public string dw { get; set; }
  }
}
