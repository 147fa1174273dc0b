/*
 * Forwards progress values to a handler given at construction, passing the observer itself so the
 * handler can read IsIndeterminate. Report sets that flag before reporting. Progress<double>
 * raises ProgressChanged on the synchronization context captured when the observer was created.
 */
using System;

namespace ElroTro.Models
{
    /// <summary>
    /// Description of ProgressObserver.
    /// </summary>
    internal class ProgressObserver : System.Progress<double>
    {
        private readonly Action<ProgressObserver, double> m_handler;

        #region Properties

        /// <summary>
        /// Is operation indeterminated
        /// </summary>
        public bool IsIndeterminate { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="action">Handler</param>
        public ProgressObserver(Action<ProgressObserver, double> action)
        {
            m_handler = action;
            ProgressChanged += OnProgressChanged;
        }

        ~ProgressObserver()
        {
            ProgressChanged -= OnProgressChanged;
        }

        #endregion

        /// <summary>
        /// The flag is a property shared across reports and is set before OnReport queues the
        /// value.
        /// </summary>
        public void Report(bool isIndeterminate, double value)
        {
            IsIndeterminate = isIndeterminate;
            OnReport(value);
        }

        #region Event Handlers

        private void OnProgressChanged(object sender, double value)
            => m_handler(this, value);
        #endregion
    }
}
