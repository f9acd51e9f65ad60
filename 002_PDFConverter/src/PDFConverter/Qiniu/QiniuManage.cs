namespace PDFConverter.Qiniu
{
    /// <summary>
    /// 七牛云存储管理（程序启动时创建，当前没有上传任务）
    /// </summary>
    public class QiniuManage
    {
    }
}
