namespace Devart.DbForge.DbObjectControllers
{
    /// <summary>
    /// Specifies main SQL clauses.
    /// </summary>
    public enum ClauseType
    {
        /// <summary>
        /// SELECT
        /// </summary>
        Select,
        /// <summary>
        /// INSERT
        /// </summary>
        Insert,
        /// <summary>
        /// UPDATE
        /// </summary>
        Update,
        /// <summary>
        /// DELETE
        /// </summary>
        Delete,
        /// <summary>
        /// ORDER BY
        /// </summary>
        OrderBy,
        /// <summary>
        /// REPLACE
        /// </summary>
        Replace
    }
}
