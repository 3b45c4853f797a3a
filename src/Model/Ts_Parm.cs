/*
 * A code paired with its value, both held as strings.
 */
namespace Model
{
  /// <summary>
  /// 参数
  /// </summary>
  public class Ts_Parm
  {
    public string parmcode { get; set; }
    public string parmvalue { get; set; }
  }
}
