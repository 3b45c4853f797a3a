/*
 * Result envelope whose Data may hold any object; ServiceState.Done is the State text to compare
 * against.
 */
namespace Model
{
  /// <summary>
  /// 服务返回结果
  /// </summary>
  public class ServiceResult
  {
    public string State { get; set; }
    public string Message { get; set; }
    public object Data { get; set; }
  }

  /// <summary>
  /// 服务返回状态
  /// </summary>
  public static class ServiceState
  {
    public const string Done = "Done";
  }
}
