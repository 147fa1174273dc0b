namespace ElroTro.Models
{
    /// <summary>
    /// Страница главного окна, которую нужно показать
    /// </summary>
    internal enum ActivePage
    {
        /// <summary>
        /// Страница приветствия
        /// </summary>
        Welcome,

        /// <summary>
        /// Главная страница
        /// </summary>
        Main
    }
}
