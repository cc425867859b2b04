/*
 * Carries an import message and its SortDirection category, both fixed at construction because the
 * setters are private.
 */
using System;

namespace Localization
{
    internal class ImportEventArgs : EventArgs
    {
        private string message;
        private SortDirection category;

        public ImportEventArgs(string message, SortDirection category)
        {
            this.message = message;
            this.category = category;
        }

        public string GetMessage() => this.message;

        private void SetMessage(string message) => this.message = message;

        public SortDirection GetCategory() => this.category;

        private void SetCategory(SortDirection category) => this.category = category;
    }
}
