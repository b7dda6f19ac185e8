// Stand-in for the Alipay open-platform SDK (Aop.Api.Util): the upload file that AlipayFunction sends.
namespace Aop.Api.Util
{
    /// <summary>
    /// A file sent with an upload request. The stand-in uploads nothing, so the file is not read.
    /// </summary>
    public class FileItem
    {
        public FileItem(string filePath)
        {
        }
    }
}
