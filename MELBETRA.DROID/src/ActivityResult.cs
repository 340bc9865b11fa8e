namespace MELBETRA.DROID
{
    /// <summary>
    /// Request codes for activities started for a result; kept apart from the camera codes 1 and 2.
    /// </summary>
    public enum ActivityResult
    {
        SelectFile = 3
    }
}
