namespace Model
{
  /// <summary>
  /// 共享上传表
  /// </summary>
  public class Ts_Project_Send
  {
    public string table_name { get; set; }
  }
}
