/*
 * Runs the licensing engine, the licensing window's controller and the deactivator against a
 * licence server started once for the collection at the App.config address. The test class's own
 * engine has its storage swapped for a TempFileStorage so stored licences stay in a private file.
 * The tests cover a check with no licence, activation refused from the window, deactivation
 * refused by the server, the encrypted licence round trip and the token corrector. Dispose removes
 * the temporary licence file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using LicensingEngine;
using LicensingGUI;
using Xunit;

namespace MiraNeo.Tests
{
    /// <summary>
    /// Starts the licence server stand-in on the loopback address of the LicenseServerBaseURL
    /// setting in the test project's App.config.
    /// </summary>
    public class LicenceServerFixture : IDisposable
    {
        /// <summary>
        /// The property initialiser builds the server before the fixture constructor runs, so Start
        /// always finds it.
        /// </summary>
        public LicenceServer.LicenceServer Server { get; } =
            new LicenceServer.LicenceServer(System.Configuration.ConfigurationManager.AppSettings["LicenseServerBaseURL"]);

        public LicenceServerFixture() => Server.Start();

        /// <summary>
        /// xUnit disposes the fixture once, after the last test of the collection.
        /// </summary>
        public void Dispose() => Server.Dispose();
    }

    /// <summary>
    /// Stores the licence text in a temporary file instead of the machine's isolated store.
    /// </summary>
    internal class TempFileStorage : IStorageHelper
    {
        /// <summary>
        /// A new GUID per instance keeps each test's licence file apart from every other.
        /// </summary>
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"license-{Guid.NewGuid():N}.txt");
        public void DeleteLicenseFile() => File.Delete(Path);
        /// <summary>
        /// Yields null instead of throwing when nothing has been saved yet.
        /// </summary>
        public string LoadLicensingInfo() => File.Exists(Path) ? File.ReadAllText(Path) : null;
        public void SaveLicensingInfo(string textToSave) => File.WriteAllText(Path, textToSave);
    }

    /// <summary>
    /// The test classes that need the licence server stand-in share one, as its address is fixed.
    /// </summary>
    [CollectionDefinition("Licence server")]
    public class LicenceServerCollection : ICollectionFixture<LicenceServerFixture>
    {
    }

    [Collection("Licence server")]
    public class LicensingTests : IDisposable
    {
        /// <summary>
        /// 19 characters with dashes and 16 without, the length the token corrector accepts.
        /// </summary>
        private const string Key = "ab12-cd34-ef56-gh78";

        private readonly LicenceServerFixture _fixture;
        private readonly TempFileStorage _storage = new TempFileStorage();
        private readonly LicensingEngine.LicensingEngine _engine;

        public LicensingTests(LicenceServerFixture fixture)
        {
            // The same fixture instance is injected into every test of the collection.
            _fixture = fixture;
            // Built as LicensingEngineBootStrapperMiraNeoDesktop builds it: the base
            // bootstrapper with a supported product; only the store is a temporary file.
            _engine = new LicensingEngineBootStrapper
            {
                SupportedProduct = new LicensedProduct { ProductName = "Instrument", ProductNameAlias = "instrument", ProductId = 1 }
            }.GetLicensingEngine();
            ((LicensingDataManagement)_engine.DataManagement).StorageHelper = _storage;
        }

        /// <summary>
        /// File.Delete does nothing when the file is absent, so tests that store nothing clean up
        /// without error.
        /// </summary>
        public void Dispose() => _storage.DeleteLicenseFile();

        /// <summary>
        /// Uses this machine's SystemId, so the loaded ComputerID can be compared against it later.
        /// </summary>
        private void StoreLicense() =>
            _engine.SaveLicense(new LicensingLocalDetails
            {
                SerialNumber = Key,
                ComputerID = SystemIdentifierGetter.SystemId,
                DevicesSerialNumbers = new List<string> { "M1", "S1" },
                LicenseFeatures = FeatureType.EBoosting
            });

        /// <summary>
        /// The controller as LicenseChecker (MiraNeoDesktop) starts it, with the product of
        /// LicensingEngineBootStrapperMiraNeoDesktop and a licence file name of its own.
        /// </summary>
        private static LicensingGUIController StartController(string licenseFileName)
        {
            // The controller gets its own bootstrapper rather than _engine, so its storage is not
            // the TempFileStorage; the file name given here decides where it looks for a licence.
            var controller = new LicensingGUIController
            {
                LicensingEngineBootStrapper = new LicensingEngineBootStrapper
                {
                    SupportedProduct = new LicensedProduct { ProductName = "Instrument", ProductNameAlias = "instrument", ProductId = 1 },
                    LicenseFileName = licenseFileName
                }
            };
            // Init runs before CheckLicense or GetActivationViewmodel is called in the tests.
            controller.Init();
            return controller;
        }

        [Fact]
        public async Task CheckWithoutStoredLicenseIsRefused()
        {
            // A fresh random file name means no licence exists for this controller.
            var controller = StartController($"license-{Guid.NewGuid():N}.txt");

            Assert.Equal(ELicenseStatus.LicenseNotFound, await controller.CheckLicense());
            Assert.False(controller.IsActivationSuccess);
        }

        [Fact]
        public async Task ActivationFromTheWindowIsRefusedAndStoresNothing()
        {
            var fileName = $"license-{Guid.NewGuid():N}.txt";
            var controller = StartController(fileName);
            var viewModel = controller.GetActivationViewmodel();
            // Completes on the first Status change only; TrySetResult ignores later ones.
            var statusSet = new TaskCompletionSource<ELicenseStatus>();
            viewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(viewModel.Status)) statusSet.TrySetResult(viewModel.Status);
            };
            // The server is shared, so its count is read now; a larger count afterwards shows this
            // activation reached it.
            var requests = _fixture.Server.RequestCount;

            viewModel.LicenseKey = Key;
            viewModel.CommandActivate.Execute(null);

            // Fails after 30 s if Status never changes.
            Assert.Same(statusSet.Task, await Task.WhenAny(statusSet.Task, Task.Delay(30000)));
            Assert.Equal(ELicenseStatus.ProductNotFound, await statusSet.Task);
            Assert.True(_fixture.Server.RequestCount > requests);
            Assert.False(controller.IsActivationSuccess);
            Assert.False(viewModel.CommandContinue.CanExecute(null));
            // A new engine over the same file name confirms the refused activation saved nothing.
            Assert.Null(new LicensingEngineBootStrapper { LicenseFileName = fileName }.GetLicensingEngine().LoadLicense());

            // Without a supported product the key goes to activation, which the server refuses too.
            _engine.SupportedProduct = null;
            // This call uses the test class's engine, whose storage is the temporary file, so the
            // final LoadLicense reads that file.
            Assert.Equal(ELicenseStatus.LicenseNotFound, await _engine.ActivateLicense(Key));
            Assert.Null(_engine.LoadLicense());
        }

        [Fact]
        public async Task DeactivatorReportsThatNoLicenseIsStored()
        {
            // The deactivator is expected to find no stored licence and to report that without
            // deleting anything.
            Assert.Equal(ELicenseStatus.LicenseNotFound, await new DeactivationApp.LicensingDeactivator().Deactivate());
        }

        [Fact]
        public async Task DeactivationRefusedByServerKeepsStoredLicense()
        {
            StoreLicense();

            // The server refuses the deactivation, which surfaces as GeneralError, and the stored
            // licence must be kept.
            Assert.Equal(ELicenseStatus.GeneralError, await _engine.DeactivateLicense());
            Assert.NotNull(_engine.LoadLicense());
        }

        [Fact]
        public void StoredLicenseDetailsSurviveEncryptionOnlyWithTheSamePassword()
        {
            StoreLicense();
            var stored = File.ReadAllText(_storage.Path);
            // The key must not appear in plain text in the stored file.
            Assert.DoesNotContain(Key, stored);

            var loaded = _engine.LoadLicense();
            Assert.Equal(Key, loaded.SerialNumber);
            Assert.Equal(SystemIdentifierGetter.SystemId, loaded.ComputerID);
            Assert.Equal(new[] { "M1", "S1" }, loaded.DevicesSerialNumbers);
            Assert.Equal(FeatureType.EBoosting, loaded.LicenseFeatures);

            // ThrowsAny accepts any exception type, so a failed decrypt passes however the cipher
            // reports it.
            var other = new Encryption<LicensingLocalDetails> { Password = "another machine" };
            Assert.ThrowsAny<Exception>(() => other.Decrypt(stored));
        }

        /// <summary>
        /// Dashes are dropped and letters uppercased. 15 or 17 characters left, an empty string or
        /// null all give null.
        /// </summary>
        [Theory]
        [InlineData("ab12-cd34-ef56-gh78", "AB35DJ94OM32AU10")]
        [InlineData("AB35DJ94OM32AU10", "AB35DJ94OM32AU10")]
        [InlineData("ab12-cd34-ef56-gh7", null)]
        [InlineData("ab12-cd34-ef56-gh789", null)]
        [InlineData("", null)]
        [InlineData(null, null)]
        public void TokenCorrectorRemovesDashesUppercasesAndWantsSixteenCharacters(string token, string expected)
        {
            Assert.Equal(expected, LicenseTokenCorrector.CorrectLicenseToken(token));
        }
    }
}
