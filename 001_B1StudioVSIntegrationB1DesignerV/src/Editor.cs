using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell;

namespace B1Studio.VSIntegration.B1DesignerVSPackage
{
    /// <summary>
    /// A view of the studio that takes over the tool windows when its frame is activated.
    /// </summary>
    public interface IB1StudioRegion
    {
        void Activate();
    }

    /// <summary>
    /// The form designer's surface; its controls are the form's items.
    /// </summary>
    public class B1DesignerEditor : UserControl
    {
    }

    /// <summary>
    /// The document view of an open form: the designer editor in a window pane.
    /// </summary>
    public class EditorPane : WindowPane, IB1StudioRegion
    {
        private readonly B1DesignerPackage m_package;
        private readonly B1DesignerEditor m_editor = new B1DesignerEditor();

        public EditorPane(B1DesignerPackage package)
        {
            m_package = package;
        }

        public override IWin32Window Window
        {
            get { return m_editor; }
        }

        /// <summary>
        /// The outline window shows this editor.
        /// </summary>
        public void Activate()
        {
            var outline = (B1DesignerOutlineWindow)m_package.FindToolWindow(typeof(B1DesignerOutlineWindow), 0, true);
            outline.Show(this);
        }
    }

    /// <summary>
    /// The tool window that outlines the items of the current designer editor.
    /// </summary>
    public class B1DesignerOutlineWindow : ToolWindowPane
    {
        private readonly List<string> m_outline = new List<string>();

        public B1DesignerOutlineWindow() : base(null)
        {
        }

        public EditorPane CurrentDesignerEditor { get; private set; }

        public IList<string> Outline
        {
            get { return m_outline; }
        }

        internal void Show(EditorPane editor)
        {
            CurrentDesignerEditor = editor;
            m_outline.Clear();
            m_outline.AddRange(((Control)editor.Window).Controls.Cast<Control>().Select(c => c.Name));
        }

        /// <summary>
        /// Clears the outline.
        /// </summary>
        public void Invalidate()
        {
            m_outline.Clear();
        }
    }
}
