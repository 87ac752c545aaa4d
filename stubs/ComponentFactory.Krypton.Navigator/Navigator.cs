// Stand-in for ComponentFactory.Krypton.Navigator (third-party WinForms navigator, not served
// here): a KryptonNavigator is a plain TabControl and a KryptonPage a plain TabPage, with the
// members the suite's forms call. Own code written from the callers; called members only.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Navigator
{
    /// <summary>Whether a navigator button shows.</summary>
    public enum ButtonDisplay
    {
        Logic,
        Hide
    }

    /// <summary>The navigator's Button settings (close, context, next, previous).</summary>
    public class NavigatorButtons
    {
        public ButtonDisplay CloseButtonDisplay { get; set; }
        public ButtonDisplay ContextButtonDisplay { get; set; }
        public ButtonDisplay NextButtonDisplay { get; set; }
        public ButtonDisplay PreviousButtonDisplay { get; set; }
    }

    public class KryptonNavigator : TabControl, ISupportInitialize
    {
        public NavigatorButtons Button { get; } = new NavigatorButtons();

        public TabPageCollection Pages
        {
            get { return TabPages; }
        }

        public void BeginInit() { }
        public void EndInit() { }
    }

    public class KryptonPage : TabPage, ISupportInitialize
    {
        public int Flags { get; set; }
        public bool LastVisibleSet { get; set; }
        public Size AutoHiddenSlideSize { get; set; }
        public string ToolTipTitle { get; set; }
        public string UniqueName { get; set; }

        public void BeginInit() { }
        public void EndInit() { }
    }
}
