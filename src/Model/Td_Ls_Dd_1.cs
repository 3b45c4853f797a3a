/*
 * Order head row: string id and number, two decimal amounts, and three more string columns.
 */
namespace Model
{
  /// <summary>
  /// 网上订单表头
  /// </summary>
  public class Td_Ls_Dd_1
  {
    public string id { get; set; }
    public string dh { get; set; }
    public string bm_djlx { get; set; }
    public decimal je_ys { get; set; }
    public decimal je_pay { get; set; }
    public string fs_wl_mc { get; set; }
    public string candao_bz { get; set; }
  }
}
