using System;
using System.Globalization;

namespace ElroTro.Models
{
    /// <summary>
    /// Описывает информацию последнего коммита
    /// </summary>
    internal class LastCommitInfo
    {
        #region Constructor

        /// <summary>
        /// Создает экземпляр класса <see cref="LastCommitInfo"/>
        /// </summary>
        /// <param name="commitUtcDateTime">Дата/Время последнего коммита UTC</param>
        /// <param name="sha">SHA-идентификатор коммита в git</param>
        public LastCommitInfo(DateTime commitUtcDateTime, string sha)
        {
            // An empty SHA is rejected as well as null, and both raise ArgumentNullException.
            if (string.IsNullOrEmpty(sha))
                throw new ArgumentNullException(nameof(sha));

            // The value is stored as given. Version formats it without conversion, in the
            // invariant culture whatever the user's.
            CommitUtcDateTime = commitUtcDateTime;
            Sha = sha;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Дата/Время последнего коммита UTC
        /// </summary>
        public DateTime CommitUtcDateTime { get; }

        /// <summary>
        /// SHA-идентификатор коммита в git
        /// </summary>
        public string Sha { get; }

        /// <summary>
        /// Возвращает соответствующую версию формата YYYY.MM.DD HH:MM:SS
        /// </summary>
        public string Version => CommitUtcDateTime.ToString("yyyy.MM.dd HH:mm:ss", CultureInfo.InvariantCulture);

        #endregion
    }
}
