using System.Collections.Generic;

namespace BC
{
    /// <summary>
    /// One choice of an item's context menu: the text shown and the data handed back to OnContextMenuChoice when it
    /// is picked. The common choices are kept as shared instances whose data is the choice itself.
    /// </summary>
    public class ContextMenuChoice
    {
        public static readonly ContextMenuChoice Unequip = new ContextMenuChoice(new LocString("ItemContextMenu/unequip"));
        public static readonly ContextMenuChoice Cancel = new ContextMenuChoice(new LocString("ItemContextMenu/cancel"));

        private LocString m_locText;
        private string m_plainText;

        public object m_data;

        public string m_text
        {
            // The localized text is resolved on every read, so the shared choices follow the
            // current language. Choices built from a plain string show it unchanged.
            get { return m_locText != null ? m_locText.ToString() : m_plainText; }
        }

        public ContextMenuChoice(string text, object data)
        {
            m_plainText = text;
            m_data = data;
        }

        private ContextMenuChoice(LocString text)
        {
            m_locText = text;
            // Shared choices hand back themselves as data, so a handler can compare m_data against
            // Unequip or Cancel by reference.
            m_data = this;
        }
    }
}
