/*
 * Holds one autocomplete entry: a display label, its category, a numeric priority, optional help
 * text and optional text to insert, plus preferred, marked and hidden flags that callers set after
 * construction. The insert text falls back to the label when it is not given. Sorting uses the
 * label alone, and marking only changes the string shown by ToString.
 */
using Dorvetec;
using System;

namespace Expressions2
{
    internal class AutoCompleteChoice : IComparable<AutoCompleteChoice>
    {
        private string m_text;
        private AutoCompleteChoiceType m_type;
        private int m_priority;
        private string m_helpText;
        private string m_insertText;
        private bool m_preferred;
        private bool m_marked;
        private bool m_hidden;

        /// <summary>
        /// Priority defaults to -1 and type to Unspecified; passing no insertText makes
        /// GetInsertText return the label instead.
        /// </summary>
        public AutoCompleteChoice(string text, AutoCompleteChoiceType type = AutoCompleteChoiceType.Unspecified, int priority = -1, string helpText = null, string insertText = null)
        {
            m_text = text;
            m_type = type;
            m_priority = priority;
            m_helpText = helpText;
            m_insertText = insertText;
        }

        public string GetLabel()
        {
            return m_text;
        }

        public AutoCompleteChoiceType GetChoiceType()
        {
            return m_type;
        }

        public void SetChoiceType(AutoCompleteChoiceType type)
        {
            m_type = type;
        }

        public int GetPriority()
        {
            return m_priority;
        }

        public void SetPriority(int priority)
        {
            m_priority = priority;
        }

        /// <summary>
        /// An empty string falls back to the label just like null does, so SetInsertText("")
        /// restores the label as the inserted text.
        /// </summary>
        public string GetInsertText()
        {
            if (!string.IsNullOrEmpty(m_insertText))
                return m_insertText;
            else
                return m_text;
        }

        public void SetInsertText(string insertString)
        {
            m_insertText = insertString;
        }

        public string GetHelpText()
        {
            return m_helpText;
        }

        public void SetHelpText(string helpText)
        {
            m_helpText = helpText;
        }

        public bool IsPreferred()
        {
            return m_preferred;
        }

        public void SetPreferred(bool preferred)
        {
            m_preferred = preferred;
        }

        public bool IsMarked()
        {
            return m_marked;
        }

        public void SetMarked(bool marked)
        {
            m_marked = marked;
        }

        /// <summary>
        /// Only Function and StatisticFunction count as non-plain; Unspecified and every other type
        /// are plain.
        /// </summary>
        public bool IsPlainChoice()
        {
            return GetChoiceType() != AutoCompleteChoiceType.Function && GetChoiceType() != AutoCompleteChoiceType.StatisticFunction;
        }

        public bool IsHidden()
        {
            return m_hidden;
        }

        public void SetHidden(bool hidden)
        {
            m_hidden = hidden;
        }

        /// <summary>
        /// A marked choice labelled "Normal" displays as "Normal »", while GetLabel still returns
        /// "Normal".
        /// </summary>
        public override string ToString()
        {
            return m_marked
                        ? m_text + " »"
                        : m_text;
        }

        /// <summary>
        /// Orders by label only, using culture-sensitive string comparison; type, priority and
        /// flags play no part, and a null other throws.
        /// </summary>
        public int CompareTo(AutoCompleteChoice other)
		{
			return this.GetLabel().CompareTo(other.GetLabel());
		}

    }
}
