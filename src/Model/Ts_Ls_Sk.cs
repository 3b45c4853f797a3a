/*
 * Holds a decimal amount and a flag_type string for one summary row.
 */
namespace Model
{
  /// <summary>
  /// 单据按支付类型汇总的收款
  /// </summary>
  public class Ts_Ls_Sk
  {
    public decimal je_czk { get; set; }
    public string flag_type { get; set; }
  }
}
