namespace GarveVioExample
{
    /// <summary>
    /// Placeholder: written by the Live run's issue.
    /// </summary>
    public static class LiveRun
    {
        public static int Run(params string[] args)
        {
            return 1;
        }
    }
}
