/*
 * Pairs a list of order head rows with their body rows.
 */
using System.Collections.Generic;

namespace Model
{
  /// <summary>
  /// 网上订单：表头和表体
  /// </summary>
  public class Td_Ls_Dd
  {
    public List<Td_Ls_Dd_1> head { get; set; }
    public List<Td_Ls_Dd_2> body { get; set; }
  }
}
