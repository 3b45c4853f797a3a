namespace Model
{
  #region 通用类
  /// <summary>
  /// 错误分类，用于提示方式区别
  /// </summary>
  public enum ErrorLevel
  {
    /// <summary>
    /// Error categories that decide how a message is shown to the user.
    /// </summary>
    NotLogin,//用户没有登陆
    Alert,//用户登陆了系统
    Question,//显示提示信息，继续提问用户
    Warning,//显示警告信息
    Error,//显示错误阻止用户操作
    Drump//系统错误，调用栈错误
  }
  #endregion
}
