namespace LormeRia.Pages
{
    /// <summary>
    /// NONE (the default value 0) means the status has not been computed yet.
    /// </summary>
    public enum ActionStatusEnum
    {
        NONE = 0,
        UPTODATE = 1,
        UPDATEAVAILABLE = 2,
        DOWNLOADAVAILABLE = 3,
        UPDATE_OR_DOWNLOAD = 4
    }
}
