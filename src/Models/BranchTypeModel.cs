namespace ElroTro.Models
{
    /// <summary>
    /// Ветка репозитория GitHub
    /// </summary>
    public enum BranchTypeModel
    {
        /// <summary>
        /// Стабильная ветка (master)
        /// </summary>
        Stable,

        /// <summary>
        /// Ветка разработки (development)
        /// </summary>
        Development
    }
}
