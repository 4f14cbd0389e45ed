namespace GarveVioExample
{
    /// <summary>
    /// Placeholder: written by the Api run's issue.
    /// </summary>
    public static class ApiRun
    {
        public static int Run(params string[] args)
        {
            return 1;
        }
    }
}
