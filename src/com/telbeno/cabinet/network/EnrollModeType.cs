namespace com.telbeno.cabinet.network
{
    /// <summary>
    /// How an enrollment was started: typed in by the operator, or by the automatic enrollment.
    /// </summary>
    public enum EnrollModeType
    {
        MANUAL,
        AUTOMATIC
    }
}
