/*
 * Row shape for a member consumption notice: string ids and name plus two decimal totals.
 */
namespace Model
{
  /// <summary>
  /// 会员消费通知的单据
  /// </summary>
  public class SendWxTemplate
  {
    public string id { get; set; }
    public string id_hy { get; set; }
    public string name { get; set; }
    public decimal je_ys { get; set; }
    public decimal jf_yd_mxtotal { get; set; }
  }
}
