// Stand-in for MetroFramework (MetroModernUI), the UI library that NuGet doesn't serve here.
// Plain WinForms subclasses with just the members that the forms set; see README.md.
using System.ComponentModel;
using System.Windows.Forms;

namespace MetroFramework
{
    public enum MetroColorStyle
    {
        Default, Black, White, Silver, Blue, Green, Lime, Teal, Orange, Brown, Pink, Magenta, Purple, Red, Yellow
    }

    public static class MetroMessageBox
    {
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(owner, text, caption, buttons, icon);
        }
    }
}

namespace MetroFramework.Forms
{
    public class MetroForm : Form
    {
        public bool ApplyImageInvert { get; set; }
    }
}

namespace MetroFramework.Controls
{
    public class MetroButton : Button
    {
        /// <summary>
        /// UseSelectable is only stored here; in MetroFramework setting it changes whether the
        /// button can take focus.
        /// </summary>
        public bool UseSelectable { get; set; }
    }

    public class MetroTabControl : TabControl
    {
        public bool UseSelectable { get; set; }
    }

    public class MetroTabPage : TabPage
    {
        public bool HorizontalScrollbarBarColor { get; set; }
        public bool HorizontalScrollbarHighlightOnWheel { get; set; }
        public int HorizontalScrollbarSize { get; set; }
        public bool VerticalScrollbarBarColor { get; set; }
        public bool VerticalScrollbarHighlightOnWheel { get; set; }
        public int VerticalScrollbarSize { get; set; }
    }

    public class MetroListView : ListView
    {
        public MetroColorStyle Style { get; set; }
        public bool UseSelectable { get; set; }

        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
            base.OnDrawColumnHeader(e);
        }

        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            e.DrawDefault = true;
            base.OnDrawItem(e);
        }

        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
        {
            e.DrawDefault = true;
            base.OnDrawSubItem(e);
        }
    }

    public class MetroContextMenu : ContextMenuStrip
    {
        public MetroContextMenu(IContainer container) : base(container)
        {
        }
    }
}
