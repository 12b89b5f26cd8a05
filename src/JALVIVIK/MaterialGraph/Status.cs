namespace JALVIVIK.MaterialGraph
{
    // INVALID: a node's output must be computed (again); COMPLETED: its output is up to date
    public enum Status
    {
        /// <summary>
        /// INVALID is the enum's default (0), so a node that was never set starts out needing
        /// Process.
        /// </summary>
        INVALID,
        COMPLETED
    }
}
