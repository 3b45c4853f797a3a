/*
 * Order body row; id_bill holds the id of the head row it belongs to.
 */
namespace Model
{
  /// <summary>
  /// 网上订单表体
  /// </summary>
  public class Td_Ls_Dd_2
  {
    public string id_bill { get; set; }
    public string id_shopsp { get; set; }
    public string id_kcsp { get; set; }
    public string barcode { get; set; }
    public string dw { get; set; }
  }
}
