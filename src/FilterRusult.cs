using System.Collections.Generic;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class FilterRusult
{
    public FilterRusult()
    {
        // Exactly four lists, indexed by type 0 to 3: furniture type, sort order, price, room
        // kind.
        typeLimitList = new List<List<int>>
        {
            new List<int>(),
            new List<int>(),
            new List<int>(),
            new List<int>()
        };
    }

    public bool isSelectedRecently;
    /// <summary>
    /// 家具类型列表   商品类型
    /// </summary>
    public List<List<int>> typeLimitList;   //type(0-3) 对应 typeLimitList (list)    类型  排序方式 价格 房间种类
}
