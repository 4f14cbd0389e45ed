namespace GarveVioExample
{
    /// <summary>
    /// Placeholder: written by the Dump run's issue.
    /// </summary>
    public static class DumpRun
    {
        public static int Run(params string[] args)
        {
            return 1;
        }
    }
}
