namespace LormeRia.Pages
{
    /// <summary>
    /// Values start at 1, so the default value 0 of this enum matches no named status.
    /// </summary>
    public enum ActionStatusEnum
    {
        UPTODATE = 1,
        UPDATEAVAILABLE = 2,
        DOWNLOADAVAILABLE = 3,
        UPDATE_OR_DOWNLOAD = 4
    }
}
