/*
 * Trace-information domain errors: each nested record struct stores the condition text, reports a
 * code from TraceInfo_Error_Defines, and builds its message around that condition.
 */
namespace MeldeRo.Traces.Core;

public interface IErr_TraceInfo : StdUnit.Zero.Core.IDomainErr { }

public interface IErr_追溯信息_更新BOM子项 : IErr_TraceInfo
{
    record struct TraceInfoNotFound(string Condition) : IErr_追溯信息_更新BOM子项
    {
        public string Code => TraceInfo_Error_Defines.NOT_FOUND;
        public string Message => $"找不到追溯信息：{Condition}";
    }

    record struct BomItemNotFound(string Condition) : IErr_追溯信息_更新BOM子项
    {
        /// <summary>
        /// Shares NOT_FOUND with TraceInfoNotFound, so callers must check the type, not Code, to
        /// tell the two apart.
        /// </summary>
        public string Code => TraceInfo_Error_Defines.NOT_FOUND;
        public string Message => $"找不到BOM子项信息：{Condition}";
    }

    record struct AlreadyDeleted(string Condition) : IErr_追溯信息_更新BOM子项
    {
        public string Code => TraceInfo_Error_Defines.已经删除;
        public string Message => $"BOM子项已经被删除({Condition})";
    }

}



public static class TraceInfo_Error_Defines
{
    /// <summary>
    /// Every code concatenates this prefix at compile time, so all codes share one recognizable
    /// start.
    /// </summary>
    const string PREFIX = "追溯信息错误_";
    public const string NOT_FOUND = PREFIX + "未找到追溯信息";
    public const string BOM子项超额 = PREFIX + "BOM子项超额";
    public const string 已经删除 = PREFIX + "已经删除";
    public const string 已经绑定过PIN = PREFIX + "已经绑定过PIN";
    public const string MISC = PREFIX + "其它";
}
