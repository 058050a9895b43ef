// Stand-in for DevExpress layout and editors (DevExpress.XtraLayout, DevExpress.XtraEditors) on plain
// Windows Forms: a layout control is a panel that places its items' controls where the items say.
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;

namespace DevExpress.Utils
{
    public enum DefaultBoolean
    {
        Default,
        True,
        False
    }

    public enum FormatType
    {
        None,
        Numeric,
        DateTime,
        Custom
    }

    public class FormatInfo
    {
        public string FormatString { get; set; } = string.Empty;
        public FormatType FormatType { get; set; }
    }
}

namespace DevExpress.XtraEditors
{
    public interface IStyleController
    {
    }

    public class SimpleButton : Button
    {
        public IStyleController StyleController { get; set; }
    }
}

namespace DevExpress.XtraLayout
{
    public abstract class BaseLayoutItem : ISupportInitialize
    {
        public string Name { get; set; }
        public Point Location { get; set; }
        public Size Size { get; set; }
        /// <summary>
        /// Stored but ignored: no item text is drawn, while DevExpress shows the item's caption
        /// beside its control when this is true.
        /// </summary>
        public bool TextVisible { get; set; } = true;

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        internal abstract void Arrange(Point origin);
    }

    public class LayoutControlItem : BaseLayoutItem
    {
        public Control Control { get; set; }

        internal override void Arrange(Point origin)
        {
            if (Control != null)
                Control.Bounds = new Rectangle(origin.X + Location.X, origin.Y + Location.Y, Size.Width, Size.Height);
        }
    }

    public class LayoutControlGroup : BaseLayoutItem
    {
        public DefaultBoolean EnableIndentsWithoutBorders { get; set; }
        /// <summary>
        /// Stored but ignored: groups draw no border or caption here, unlike DevExpress.
        /// </summary>
        public bool GroupBordersVisible { get; set; } = true;
        public LayoutItems Items { get; } = new LayoutItems();

        internal override void Arrange(Point origin)
        {
            foreach (var item in Items)
                item.Arrange(new Point(origin.X + Location.X, origin.Y + Location.Y));
        }
    }

    public class LayoutItems : List<BaseLayoutItem>
    {
    }

    public class LayoutControl : Panel, IStyleController, ISupportInitialize
    {
        public LayoutControlGroup Root { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            if (Root == null)
                return;
            // The last item stretches to the panel's size, as the designed layout fills it.
            Root.Arrange(Point.Empty);
            if (Root.Items.Count > 0 && Root.Items[Root.Items.Count - 1] is LayoutControlItem last && last.Control != null)
                last.Control.Size = new Size(ClientSize.Width - last.Location.X, ClientSize.Height - last.Location.Y);
        }
    }
}
