/*
 * Desktop helpers with four jobs: read the volume serial of the Windows system drive, switch
 * thread and resource cultures from the language setting, rebuild localized control properties
 * from resx files, and build the per-user folders. `ChangeLanguage` applies the culture first and
 * then walks the control tree recursively. `UploadDefaultPackingLists` builds the Box and Pallete
 * template folders and writes the built-in report layouts only where a file is missing, so a
 * template the user edited is never overwritten. `WeightChangedEvent` carries a single scale
 * weight reading.
 */
using SimplePackingDesktop.Reports;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Management;
using System.Text;
using System.Threading;
using Control = System.Windows.Forms.Control;
using System;


namespace SimplePackingDesktop
{
    public class Utils
    {
        /// <summary>
        /// Takes the drive letter from the Windows folder path and queries WMI for that logical
        /// disk. Example: `C:\Windows` gives `C`, the query key is `deviceid="C:"`, and the result
        /// is its `VolumeSerialNumber` as text.
        /// </summary>
        public static string GetUid()
        {
            var volumeSerial = new StringBuilder();
            var driveLetter = Environment.GetFolderPath(Environment.SpecialFolder.Windows).Substring(0, 1);

            using (var disk = new ManagementObject(
                @"win32_logicaldisk.deviceid=""" + driveLetter + @":"""))
            {
                disk.Get();
                volumeSerial.Append(disk["VolumeSerialNumber"].ToString());
            }

            return volumeSerial.ToString();
        }

        public static void ApplyUiCulture()
        {
            var cultureInfo = ResolveUiCulture();
            if (cultureInfo == null)
                return;

            // Both the UI and formatting cultures are set on the current thread and as the
            // defaults for threads created later. `Resource.Culture` is set too, so the typed
            // resource strings follow the same language.
            Thread.CurrentThread.CurrentUICulture = cultureInfo;
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
            CultureInfo.DefaultThreadCurrentCulture = cultureInfo;

            Resource.Culture = cultureInfo;
        }

        public static void ChangeLanguage(Control control)
        {
            ApplyUiCulture();

            // The culture is resolved again here because `ApplyUiCulture` returns nothing. If the
            // language is not recognised, the control tree is left as it is.
            var cultureInfo = ResolveUiCulture();
            if (cultureInfo == null)
                return;

            // Resources come from the resx of the passed control's type. Descendants are looked up
            // there by Name; controls inside a nested user control come from that user control's resx.
            var resources = new ComponentResourceManager(control.GetType());
            ApplyResource(control, cultureInfo, resources);
        }

        private static CultureInfo ResolveUiCulture()
        {
            // Only `"English"` and `"Russian"` map to a culture; any other value, including null,
            // gives null, and the callers then change nothing.
            return Settings.Instance.Language switch
            {
                "English" => new CultureInfo("en-US"),
                "Russian" => new CultureInfo("ru-RU"),
                _ => null
            };
        }

        private static void ApplyResource(Control control, CultureInfo cultureInfo, ComponentResourceManager componentResourceManager)
        {
            foreach (Control c in control.Controls)
            {
                componentResourceManager.ApplyResources(c, c.Name, cultureInfo);
                // A user control's own properties are still read from the enclosing manager under
                // its `Name`, and only its children switch to its resx.
                ApplyResource(c, cultureInfo, c is System.Windows.Forms.UserControl
                    ? new ComponentResourceManager(c.GetType())
                    : componentResourceManager);
            }
        }

        /// <summary>
        /// Per-user root under the roaming application data folder, for example
        /// `%APPDATA%\SimplePackingDesktop`; the two paths below are built under it.
        /// </summary>
        public static string SPDDir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SimplePackingDesktop");
        public static string CurrentProjectDir => Path.Combine(SPDDir, SimplePacking.Model.Common.Constants.SPDCurrentProjectDir);
        public static string PackingListTemplatesDir => Path.Combine(SPDDir, "PackingListTemplates");

        internal static void UploadDefaultPackingLists()
        {
            if( !Directory.Exists(PackingListTemplatesDir) )
                Directory.CreateDirectory(PackingListTemplatesDir);

            //Коробка
            var treePath = Path.Combine(PackingListTemplatesDir, "Box");
            if( !Directory.Exists(treePath) )
                Directory.CreateDirectory(treePath);

            treePath = Path.Combine(treePath, "Default");
            if( !Directory.Exists(treePath) )
                Directory.CreateDirectory(treePath);

            var report = Path.Combine(treePath, "Шаблон упаковочного листа на ящик.repx");
            // The layout is written from the compiled `BoxReport` only if no file exists at that
            // path.
            if( !File.Exists(report) )
                using( var boxReport = new BoxReport() )
                    boxReport.SaveLayout(report);

            //Паллета
            treePath = Path.Combine(PackingListTemplatesDir, "Pallete");
            if( !Directory.Exists(treePath) )
                Directory.CreateDirectory(treePath);

            treePath = Path.Combine(treePath, "Default");
            if( !Directory.Exists(treePath) )
                Directory.CreateDirectory(treePath);

            report = Path.Combine(treePath, "Шаблон упаковочного листа на паллету (1).repx");
            if( !File.Exists(report) )
                using( var palletReport = new PalletReport() )
                    palletReport.SaveLayout(report);

            // Each of the three pallet files comes from a different compiled report class, and
            // each one is written only if it is missing.
            report = Path.Combine(treePath, "Шаблон упаковочного листа на паллету (2).repx");
            if( !File.Exists(report) )
                using( var palletReport = new PalletReport1() )
                    palletReport.SaveLayout(report);

            report = Path.Combine(treePath, "Шаблон упаковочного листа на паллету (3).repx");
            if( !File.Exists(report) )
                using( var palletReport = new PalletReport2() )
                    palletReport.SaveLayout(report);
        }
    }

    public class WeightChangedEvent
    {
        /// <summary>
        /// Set once, in the constructor; the class adds no behaviour beyond holding this reading.
        /// </summary>
        public readonly Melvania.ScaleLib.Scale.WeightInfo WeightInfo;

        public WeightChangedEvent(Melvania.ScaleLib.Scale.WeightInfo weightInfo)
        {
            WeightInfo = weightInfo;
        }
    }
}
