namespace TelteTix.Billards.UpdateClient
{
    /// <summary>
    /// Update state shared by the program.
    /// </summary>
    public static class AppGlobalPool
    {
        public static bool IsMandatoryUpdate { get; set; }
    }
}
