// Stand-in for DevExpress editors and the splash screen (DevExpress.XtraEditors,
// DevExpress.XtraSplashScreen) on plain Windows Forms.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public enum SvgImageColorizationMode
    {
        None,
        Default,
        Full
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum BorderStyles
    {
        Default,
        NoBorder,
        Simple
    }

    public enum PictureSizeMode
    {
        Clip,
        Stretch,
        Zoom,
        Squeeze
    }
}

namespace DevExpress.XtraEditors
{
    using DevExpress.XtraEditors.Controls;

    public class AppearanceOptions
    {
        public bool UseBackColor { get; set; }
    }

    public class AppearanceObject
    {
        public Color BackColor { get; set; }
        public AppearanceOptions Options { get; } = new AppearanceOptions();
    }

    /// <summary>
    /// An editor's settings.
    /// </summary>
    public class RepositoryItemProperties : ISupportInitialize
    {
        public bool AllowFocused { get; set; } = true;
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public BorderStyles BorderStyle { get; set; }
        public bool ShowMenu { get; set; } = true;
        public PictureSizeMode SizeMode { get; set; }
        public DevExpress.Utils.SvgImageColorizationMode SvgImageColorizationMode { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public class LabelControl : Label
    {
        public LabelControl()
        {
            AutoSize = true;
        }

        /// <summary>
        /// Stored only: in this stub it draws no border, unlike the DevExpress LabelControl, whose
        /// BorderStyle sets the border drawn.
        /// </summary>
        public new BorderStyles BorderStyle { get; set; }
    }

    public class MarqueeProgressBarControl : ProgressBar
    {
        public MarqueeProgressBarControl()
        {
            Style = ProgressBarStyle.Marquee;
        }

        public RepositoryItemProperties Properties { get; } = new RepositoryItemProperties();
        public object EditValue { get; set; }
    }

    public class PictureEdit : PictureBox
    {
        public RepositoryItemProperties Properties { get; } = new RepositoryItemProperties();

        public object EditValue
        {
            get => Image;
            // A value that is not an Image, such as a byte array, gives no picture in this stub,
            // whereas the DevExpress PictureEdit also accepts image bytes.
            set => Image = value as Image;
        }
    }
}

namespace DevExpress.XtraSplashScreen
{
    /// <summary>
    /// A borderless window shown while the program starts.
    /// </summary>
    public class SplashScreen : Form
    {
        public SplashScreen()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
        }
    }
}
