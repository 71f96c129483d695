namespace MeldeRo.Traces.Core;

public static class TraceInfoLocalizationDefines
{
    public static string 指定的追溯信息不存在 = "指定的追溯信息不存在({0})";
    public static string 追溯信息_已经绑定过PIN = "追溯信息已经绑定过PIN，不可重复绑定(当前PIN={0}；新PIN={1})";
    public static string 物料装配项_不存在 = "指定的物料装配项不存在({0})";
    public static string 物料装配项_已被删除 = "指定的物料装配项已经被删除({0})";
    /// <summary>
    /// {0} is the quota, {1} the total already consumed and {2} the consumption requested.
    /// </summary>
    public static string 物料装配项_超过配额 = "物料装配项超过配额(配额={0}；已装配={1}；本次={2})";
    public static string 过程信息项_不存在 = "指定的过程信息项不存在({0})";
    public static string 过程信息项_重复添加过程信息 = "过程信息项已经存在，不可重复添加(工位={0}/{1}；Key={2})";
}
