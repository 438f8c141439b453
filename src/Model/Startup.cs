namespace Model
{
    /// <summary>
    /// 客户端首次启动时的全部有效数据，与 Changeset 同样的列表
    /// </summary>
    public class Startup : Changeset
    {
    }
}
