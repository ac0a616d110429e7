/*
 * Declares AppType and ImageType, whose int values run from JPEG at 0 to UNKNOWN at 10.
 */
namespace PDFTools
{
    #region 定数
    public enum AppType { PDF, IMG, CMD, THM }
    public enum ImageType : int 
    { 
        JPEG, GIF, PNG, BITMAP,  P1, P2, P3, P4, P5, P6, UNKNOWN 
    }

#endregion
}
