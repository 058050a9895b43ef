/*
 * Tests loading of .spb packages, which are zip archives holding a token, a project XML and fonts,
 * through the services of a TestHost whose signature check is replaced by a validator that accepts
 * every token. The helpers build the project XML and write archives into the host's folder. The
 * tests then load either through ISpbProjectLoaderService directly or through
 * ISpbProjectProviderService after the settings name a file. Each test makes its own hosts, so the
 * application folder and its databases start empty every time.
 */
using System;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using FluentResults;
using Microsoft.Extensions.DependencyInjection;
using SimplePacking.Model.Common.Services.ForProject;
using SimplePacking.Model.Common.Services.Font;
using SimplePacking.Model.Common.Services.License;
using SimplePacking.Model.Common.Services.Settings;
using SimplePacking.Model.Common.Services.Signing;
using SimplePacking.Model.OperatorWorkplace.Services.ForProject;
using Xunit;

namespace SimplePacking.Tests.OperatorWorkplace
{
    public class SpbProjectTests
    {
        /// <summary>
        /// The value the accepting validator reports; the first test expects the loaded project to
        /// carry it unchanged.
        /// </summary>
        internal static readonly DateTime ValidTo = new DateTime(2027, 1, 31);

        /// <summary>
        /// Stands behind the licence check: accepts every token until the given date.
        /// </summary>
        internal sealed class AcceptingValidator : ISigningTokenValidatorService
        {
            /// <summary>
            /// Keeps the device code the loader passed in, so a test can compare it with the one
            /// IDeviceCodeProvider returns.
            /// </summary>
            public string DeviceCode { get; private set; }

            /// <summary>
            /// The token bytes are ignored: any token succeeds and gets ValidTo.
            /// </summary>
            public Result ValidateTokenToUseOnDevice(byte[] token, string deviceCode, out DateTime? validTo)
            {
                DeviceCode = deviceCode;
                validTo = ValidTo;
                return Result.Ok();
            }
        }

        /// <summary>
        /// The XML carries its own schema (WriteSchema), so a DataSet reading it gets the Settings
        /// columns back as bool rather than text. There is one Products row and one Settings row.
        /// </summary>
        internal static string ProjectXml(string gtin = "04600000000001", bool boxEnabled = true, bool containerEnabled = true)
        {
            var dataSet = new DataSet("Project");
            var products = dataSet.Tables.Add("Products");
            products.Columns.Add("Name");
            products.Columns.Add("GTIN");
            // The default GTIN is the value the first test expects GetCurrentGtin to return.
            products.Rows.Add("Сыр", gtin);
            var settings = dataSet.Tables.Add("Settings");
            settings.Columns.Add("BoxEnabled", typeof(bool));
            settings.Columns.Add("ContainerEnabled", typeof(bool));
            settings.Rows.Add(boxEnabled, containerEnabled);
            var writer = new StringWriter();
            dataSet.WriteXml(writer, XmlWriteMode.WriteSchema);
            return writer.ToString();
        }

        /// <summary>
        /// The GUID file name lets one test write several packages into the same folder without
        /// clashes. Entry names are used exactly as given, including names that contain "..".
        /// </summary>
        internal static string WriteSpb(string directory, params (string name, byte[] data)[] entries)
        {
            Directory.CreateDirectory(directory);
            var file = Path.Combine(directory, Guid.NewGuid().ToString("N") + ".spb");
            // Disposing the archive at the end of the method writes the zip directory, so the file
            // is a complete package only after this method returns.
            using var archive = ZipFile.Open(file, ZipArchiveMode.Create);
            foreach (var (name, data) in entries)
            {
                // Each entry stream is closed before the next CreateEntry, because an archive in
                // Create mode allows only one open entry at a time.
                using var stream = archive.CreateEntry(name).Open();
                stream.Write(data, 0, data.Length);
            }
            return file;
        }

        internal static (string, byte[]) Entry(string name, string text) => (name, System.Text.Encoding.UTF8.GetBytes(text));

        [Fact]
        public async Task BehindTheLicenceCheckLoadsTheProjectAndItsFonts()
        {
            var validator = new AcceptingValidator();
            using var host = new TestHost(s => s.AddSingleton<ISigningTokenValidatorService>(validator));
            // Reads a font from a fixed system path, so this test needs that file to exist.
            var font = File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf");
            // The last entry's name climbs out of Fonts; the test expects it not to be extracted
            // into CurrentProject.
            var spb = WriteSpb(host.Directory, Entry("token.sig", "t"), Entry("project.xml", ProjectXml()), ("Fonts/DejaVuSans.ttf", font), ("Fonts/../evil.ttf", font));

            var result = await host.Get<ISpbProjectLoaderService>().LoadSpbProjectAsync(spb, default);

            Assert.Equal(ValidTo, result.Value.ValidTo);
            Assert.Equal("04600000000001", result.Value.Project.GetCurrentGtin());
            var fonts = Path.Combine(host.Directory, "CurrentProject", "Fonts");
            // Only the single legitimate font ends up in the extracted Fonts folder.
            Assert.Equal(new[] { "DejaVuSans.ttf" }, Directory.GetFiles(fonts).Select(Path.GetFileName));
            Assert.False(File.Exists(Path.Combine(host.Directory, "CurrentProject", "evil.ttf")));
            Assert.Equal("DejaVu Sans", host.Get<IFontService>().Fonts.Families.Single().Name);
            // Shows the loader passed the validator the same device code the provider returns.
            Assert.Equal(await host.Get<SimplePacking.Model.OperatorWorkplace.Services.Signing.IDeviceCodeProvider>().GetDevideCodeAsync(default), validator.DeviceCode);
        }

        [Fact]
        public async Task EachBrokenPackageEndsInItsOwnError()
        {
            var validator = new AcceptingValidator();
            using var host = new TestHost(s => s.AddSingleton<ISigningTokenValidatorService>(validator));
            // This host keeps the program's own validator, which the test expects to reject the
            // token "t" as unauthorized.
            using var guarded = new TestHost();
            var dir = host.Directory;
            // Single throws unless a failed load carries exactly one error, so each case below
            // checks for one specific error.
            async Task<IError> Load(TestHost h, string file) => (await h.Get<ISpbProjectLoaderService>().LoadSpbProjectAsync(file, default)).Errors.Single();

            Assert.IsType<SpbFileProjectNotFoundError>(await Load(host, Path.Combine(dir, "absent.spb")));
            var garbage = Path.Combine(dir, "garbage.spb");
            File.WriteAllText(garbage, "not a package");
            // IsType demands the exact type, so a file that is not a zip must give a plain Error
            // and not a subclass.
            Assert.IsType<Error>(await Load(host, garbage));
            Assert.Equal("token.sig", Assert.IsType<RequiredFileMissedError>(await Load(host, WriteSpb(dir, Entry("project.xml", ProjectXml())))).MissedFile);
            Assert.IsType<UnathorizedError>(await Load(guarded, WriteSpb(dir, Entry("token.sig", "t"), Entry("project.xml", ProjectXml()))));
            Assert.Equal("project.xml", Assert.IsType<RequiredFileMissedError>(await Load(host, WriteSpb(dir, Entry("token.sig", "t")))).MissedFile);
            // Snapshots temp files named tmp*.tmp, sorted so the two lists compare by content; the
            // equality below expects a failed XML parse to leave no such file behind.
            string[] TempFiles() => Directory.GetFiles(Path.GetTempPath(), "tmp*.tmp").OrderBy(f => f).ToArray();
            var tempFiles = TempFiles();
            Assert.NotNull(Assert.IsType<LegacyProjectLoadingError>(await Load(host, WriteSpb(dir, Entry("token.sig", "t"), Entry("project.xml", "<broken")))).Exception);
            Assert.Equal(tempFiles, TempFiles());
        }

        [Fact]
        public async Task ProviderCachesAndPublishesTheProjectRetriesAfterFailureAndDropsItOnASettingsChange()
        {
            using var host = new TestHost(s => s.AddSingleton<ISigningTokenValidatorService>(new AcceptingValidator()));
            var settings = host.Get<ISettingsService>();
            var provider = host.Get<ISpbProjectProviderService>();
            var current = host.Get<ICurrentProjectService>();

            // The settings name a file that does not exist yet, so the first request fails.
            await settings.PutSettingsAsync(new SpbProjectSettings { SpbFileName = Path.Combine(host.Directory, "later.spb") });
            Assert.True((await provider.GetSpbProjectAsync(default)).IsFailed);

            // Once the file appears, the same provider loads it, which shows it does not keep the
            // earlier failure.
            File.Copy(WriteSpb(host.Directory, Entry("token.sig", "t"), Entry("project.xml", ProjectXml())), Path.Combine(host.Directory, "later.spb"));
            var loaded = (await provider.GetSpbProjectAsync(default)).Value;
            // The provider hands the loaded project to ICurrentProjectService as the very same
            // instance.
            Assert.Same(loaded.Project, current.Project);
            File.Delete(Path.Combine(host.Directory, "later.spb"));
            // With the file gone, the same object still comes back, which shows the provider
            // serves its cached result.
            Assert.Same(loaded, (await provider.GetSpbProjectAsync(default)).Value);

            // Saving settings again, even with the same file name, clears the current project and
            // the cache, so the next request reloads and fails with not found.
            await settings.PutSettingsAsync(new SpbProjectSettings { SpbFileName = Path.Combine(host.Directory, "later.spb") });
            Assert.Null(current.Project);
            Assert.IsType<SpbFileProjectNotFoundError>((await provider.GetSpbProjectAsync(default)).Errors.Single());
        }
    }
}
