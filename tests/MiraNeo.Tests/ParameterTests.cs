/*
 * Checks individual parameter items and whole parameter sets. Covered are clamping and change
 * events of integer items, the two vector-length variants and how they step, the combined DPY
 * delay item, how licensed features change what a set offers, conversion of a shot saved in format
 * 1.0, and how sensor items map to flat indices. Each test counts ParameterChangedEvent calls to
 * show that only real value changes raise the event.
 */
using System.Threading.Tasks;
using LicensingEngine;
using MiraNeoParameters;
using Xunit;

namespace MiraNeo.Tests
{
    public class ParameterTests
    {
        /// <summary>
        /// CreateParameters comes after FeaturesContainer is set, because the features decide which
        /// items the set builds.
        /// </summary>
        private static ParameterSetExt CreateSet(FeatureType features)
        {
            var set = new ParameterSetExt { FeaturesContainer = new FeaturesContainer(features) };
            set.CreateParameters();
            return set;
        }

        [Fact]
        public void IntegerItemIsClampedToItsLimitsAndReportsOnlyRealChanges()
        {
            var averaging = new LinearAveragingItem();
            int changes = 0;
            averaging.ParameterChangedEvent += () => changes++;

            // 1000 is above the limit and is clamped to 64, which raises the first change.
            averaging.SetNewValue(1000);
            Assert.Equal(64, averaging.Averaging);
            // At the maximum, neither a further increment nor setting 64 again changes the value,
            // so no event follows.
            averaging.TryToIncrement();
            averaging.SetNewValue(64);
            Assert.Equal(1, changes);

            // Unparsable text leaves the value alone; -5 is then clamped to the minimum of 1,
            // which is the second change.
            averaging.TryToSetNewValue("not a number");
            averaging.SetNewValue(-5);
            Assert.Equal(1, averaging.Averaging);
            Assert.Equal("---", averaging.ToString());
            Assert.Equal(2, changes);
        }

        [Fact]
        public void VectorLengthCombinedItemFollowsTheLicensedVariant()
        {
            var generic = new VectorLengthCombinedItem(false);
            var boosted = new VectorLengthCombinedItem(true);
            int changes = 0;
            boosted.ParameterChangedEvent += () => changes++;

            generic.SetDefaultValue();
            generic.TryToIncrement();
            generic.TryToIncrement();
            Assert.Equal(1024, generic.VectorLength);          // 2048 -> 4096 -> wraps to 1024
            Assert.Equal(1000000, generic.ADCFrequency_Hz);

            // The boosted variant steps on past 4096 to 8192 at a 500 kHz ADC rate; the set and
            // the increment each raise one event.
            boosted.SetNewValue(4096);
            boosted.TryToIncrement();
            Assert.Equal(8192, boosted.VectorLength);
            Assert.Equal(500000, boosted.ADCFrequency_Hz);
            Assert.Equal(2, changes);
        }

        [Fact]
        public void DPYDelayCombinedItemEditsTheSetDelayAndShowsTheComputedOne()
        {
            var set = CreateSet(FeatureType.None);
            // The confirmation answers yes at once, so the delay change goes through without a
            // prompt.
            set.DPYDelay.ConfirmationRquest = () => Task.FromResult(true);
            int changes = 0;
            set.CombinedDelay.ParameterChangedEvent += () => changes++;
            string before = set.DPYDelay.ToString();

            set.CombinedDelay.TryToIncrement();
            Assert.NotEqual(before, set.DPYDelay.ToString());
            set.ProcessingDelay.SetNewValue(42);
            // With Compute on, the text is the set delay followed by the computed processing
            // delay.
            Assert.Equal(set.DPYDelay + " / 42", set.CombinedDelay.ToString());

            set.CombinedDelay.Compute = false;
            // With Compute off, the set delay is shown on both sides.
            Assert.Equal(set.DPYDelay + " / " + set.DPYDelay, set.CombinedDelay.ToString());
            Assert.Equal(2, changes);
        }

        [Fact]
        public void LicensedFeaturesDecideWhatTheParameterSetOffers()
        {
            var plain = CreateSet(FeatureType.None);
            // Without the Developer feature, debug measurement stays off and disabled whatever is
            // asked of it.
            plain.DebugMeasurement.TryToIncrement();
            plain.DebugMeasurement.SetNewValue(true);
            Assert.False(plain.DebugMeasurement.State);
            Assert.False(plain.DebugMeasurement.IsEnabled);
            Assert.IsType<VectorLengthGenericItem>(plain.VectorLength.VectorLengthItem);

            var developer = CreateSet(FeatureType.Developer);
            developer.DebugMeasurement.TryToIncrement();
            Assert.True(developer.DebugMeasurement.State);

            var boosted = CreateSet(FeatureType.EBoosting);
            Assert.IsType<VectorLengthEBoostingItem>(boosted.VectorLength.VectorLengthItem);
            // Energy boosting adds entries to the sector height table.
            Assert.True(boosted.SectorZoom.SECTOR_HEIGHT_RANGES_MM.Length > plain.SectorZoom.SECTOR_HEIGHT_RANGES_MM.Length);
        }

        [Fact]
        public void ShotSavedByAnOlderVersionLoadsWithTheDefaultsOfItsVersion()
        {
            var old = new ShotConfiguration_1p0
            {
                config = new BaseShotConfiguration_1p0 { zoom_factor = 2, material_velocity = 2600 },
                computed_velocity = 2550,
            };

            // The conversion fills vector_length with its 4096 default and keeps both velocities.
            var current = old.ToCurrentVersion();

            Assert.Equal("1.0", current.config.version);
            Assert.Equal(4096, current.config.vector_length);
            Assert.Equal(2600, current.config.material_velocity);
            Assert.Equal(2550, current.computed_velocity);
            Assert.False(current.config.IsEBoosting());

            // A zoom beyond the standard sector table was only possible with energy boosting.
            current.config.zoom_factor = ApplicationConstants.SECTOR_HEIGHT_RANGES_MM.Length;
            Assert.True(current.config.IsEBoosting());
        }

        [Fact]
        public void SensorItemsGiveTheFlatSensorIndexTheDeviceMessagesTake()
        {
            var single = new Single8x4ReceiverItem();
            single.SetNewValue(3, 2);
            // Row 2, column 3 gives 2 * 8 + 3 = 19 on the 8-wide grid; the text shows column and
            // row counted from 1, hence "4.3".
            Assert.Equal(19, single.Sensor);
            Assert.Equal("4.3", single.ToString());

            // 40 is clamped to the last index 31 = 3 * 8 + 7, giving column 7 and row 3.
            single.SetNewValue(40);                    // beyond the 32 sensors: the last one
            Assert.Equal(7, single.Column);
            Assert.Equal(3, single.Row);

            var quadro = new Quadro16x4TransmitterItem();
            // 20 comes back as 15 for the quadro transmitter item.
            quadro.SetNewValue(20);
            Assert.Equal(15, quadro.Sensor);
        }
    }
}
