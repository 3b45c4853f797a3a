/*
 * Row shape of three strings naming a received table and how it is merged.
 */
namespace Model
{
  /// <summary>
  /// 共享接收表：接收的表、它的临时表和合并条件
  /// </summary>
  public class Ts_Project_Receive
  {
    public string table_name { get; set; }
    public string im_from { get; set; }
    public string im_filter { get; set; }
  }
}
