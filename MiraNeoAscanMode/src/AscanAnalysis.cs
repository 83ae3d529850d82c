/*
 * Finds an echo in up to two A-scan sample arrays and reports its amplitude in dB and its time in
 * microseconds. Data1 is searched inside GateFirst and Data2 inside GateSecond. The search either
 * takes the highest point (peak) or the first sample that crosses the gate level (front).
 * DoAnalysis picks the algorithm, writes the results into the result items held by the
 * configuration, and for the distance variants also stores the absolute differences between the
 * two results. Initialize must be called before any other member, because every conversion reads
 * the ADC frequency from the stored configuration.
 */
using System;
using MiraNeoParameters;

namespace MiraNeoAscanMode
{
    public class AscanAnalysis
    {
        /// <summary>
        /// Full-scale sample value, 2047; gate levels in percent are scaled against it.
        /// </summary>
        public const int MAX_AMPLITUDE = (1 << 11) - 1;

        protected AscanAnalysisConfiguration _config;

        public short[] Data1;
        public short[] Data2;
        public short[] Data;

        public void Initialize(AscanAnalysisConfiguration config)
        {
            _config = config;
        }

        public void SetADCFrequency(int adcFrequency_Hz)
        {
            _config.ADCFrequency_Hz = adcFrequency_Hz;
        }

        /// <summary>
        /// For an algorithm value not listed here, no result item is updated, so results from the
        /// previous call remain. The delta computations run after both gate searches because they
        /// read back the first and second results.
        /// </summary>
        public void DoAnalysis()
        {
            switch (_config.Algorithm.Algorithm)
            {
                case AscanAlgorithmEnum.PEAK:
                    ComputePeak(Data1, _config.GateFirst, _config.AmplitudeFirstResult, _config.TimeFirstResult);
                    ComputePeak(Data2, _config.GateSecond, _config.AmplitudeSecondResult, _config.TimeSecondResult);
                    _config.AmplitudeDeltaResult.SetNewValue(null);
                    _config.TimeDeltaResult.SetNewValue(null);
                    break;
                case AscanAlgorithmEnum.FRONT:
                    ComputeFront(Data1, _config.GateFirst, _config.AmplitudeFirstResult, _config.TimeFirstResult);
                    ComputeFront(Data2, _config.GateSecond, _config.AmplitudeSecondResult, _config.TimeSecondResult);
                    _config.AmplitudeDeltaResult.SetNewValue(null);
                    _config.TimeDeltaResult.SetNewValue(null);
                    break;
                case AscanAlgorithmEnum.DISTANCE_PEAK:
                    ComputePeak(Data1, _config.GateFirst, _config.AmplitudeFirstResult, _config.TimeFirstResult);
                    ComputePeak(Data2, _config.GateSecond, _config.AmplitudeSecondResult, _config.TimeSecondResult);
                    _config.ComputeAmplitudeDelta();
                    _config.ComputeTimeDelta();
                    break;
                case AscanAlgorithmEnum.DISTANCE_FRONT:
                    ComputeFront(Data1, _config.GateFirst, _config.AmplitudeFirstResult, _config.TimeFirstResult);
                    ComputeFront(Data2, _config.GateSecond, _config.AmplitudeSecondResult, _config.TimeSecondResult);
                    _config.ComputeAmplitudeDelta();
                    _config.ComputeTimeDelta();
                    break;
            }
        }

        /// <summary>
        /// Clamps a sample index into [0, dataLength - 1]. For an empty array both gate ends become
        /// -1, so the search loop never runs and the result is null.
        /// </summary>
        private int CorrectGate(int dataLength, int gateInput)
        {
            if (gateInput < 0)
            {
                gateInput = 0;
            }
            if (gateInput >= dataLength)
            {
                gateInput = dataLength - 1;
            }
            return gateInput;
        }

        /// <summary>
        /// Searches samples from fromSample up to, but not including, toSample for the largest
        /// value at or above the gate level. A plateau of equal maximum samples is reported at its
        /// middle, for example equal maxima at samples 10..12 give sample 11.
        /// </summary>
        protected void ComputePeak(
            short[] data,
            GateDescriptionItem gate,
            AmplitudeResultItem amplitudeItem,
            AscanTimeResultItem timeItem
        )
        {
            if (data == null)
            {
                amplitudeItem.SetNewValue(null);
                timeItem.SetNewValue(null);
                return;
            }

            int fromSample = ConvertTimeMcsToSample(gate.From_mcs);
            fromSample = CorrectGate(data.Length, fromSample);

            int toSample = ConvertTimeMcsToSample(gate.To_mcs);
            toSample = CorrectGate(data.Length, toSample);

            int level = ConvertPcToAmplitude(gate.Level_pc);
            bool decrease = true;
            int recordSampleNumberFrom = -1;
            int recordSampleNumberTo = -1;
            short recordValue = 0;
            short swap = 1;

            // A negative gate level searches negative-going echoes: the level and every sample are
            // sign-flipped. For example, -30% gives level -614, which becomes 614 with swap -1, so
            // a sample of -700 is tested as 700.
            if (level < 0)
            {
                level = -1 * level;
                swap = -1;
            }

            //iterating the data
            for (int i = fromSample; i < toSample; i++)
            {
                short current_amplitude = (short)(swap * data[i]);

                if (current_amplitude >= level)
                {
                    // A new maximum restarts the plateau. An equal value extends it only while no
                    // lower sample has come in between, so a later return to the same maximum
                    // after a dip does not move the reported position.
                    if (recordValue < current_amplitude)
                    {
                        recordValue = current_amplitude;
                        recordSampleNumberFrom = i;
                        recordSampleNumberTo = i;
                        decrease = false;
                    }
                    else if (recordValue == current_amplitude && !decrease)
                    {
                        recordSampleNumberTo = i;
                    }
                    else if (recordValue > current_amplitude)
                    {
                        decrease = true;
                    }
                }
            }

            // Null results mean no sample in the gate reached the level. Because recordValue
            // starts at 0, samples equal to 0 never become a record, even when the level is 0.
            if (recordSampleNumberFrom == -1 || recordSampleNumberTo == -1)
            {
                amplitudeItem.SetNewValue(null);
                timeItem.SetNewValue(null);
                return;
            }

            float recordDB = ConvertAmplitudeToDb(recordValue);
            // Integer division rounds the midpoint down, for example samples 10 and 13 give 11.
            int time = ConvertSampleToTimeMcs((recordSampleNumberFrom + recordSampleNumberTo) / 2);

            amplitudeItem.SetNewValue(recordDB);
            timeItem.SetNewValue(time);
        }

        /// <summary>
        /// Reports the first sample in [fromSample, toSample) whose sign-adjusted value reaches the
        /// gate level. The negative-level handling is the same as in ComputePeak.
        /// </summary>
        protected void ComputeFront(
            short[] data,
            GateDescriptionItem gate,
            AmplitudeResultItem amplitudeItem,
            AscanTimeResultItem timeItem
        )
        {
            if (data == null)
            {
                amplitudeItem.SetNewValue(null);
                timeItem.SetNewValue(null);
                return;
            }

            int fromSample = ConvertTimeMcsToSample(gate.From_mcs);
            fromSample = CorrectGate(data.Length, fromSample);

            int toSample = ConvertTimeMcsToSample(gate.To_mcs);
            toSample = CorrectGate(data.Length, toSample);

            int level = ConvertPcToAmplitude(gate.Level_pc);
            int recordSample = -1;
            short recordValue = 0;
            short swap = 1;

            if (level < 0)
            {
                level = -1 * level;
                swap = -1;
            }

            for (int i = fromSample; i < toSample; i++)
            {
                short current_amplitude = (short)(swap * data[i]);

                if (current_amplitude >= level)
                {
                    recordSample = i;
                    recordValue = current_amplitude;
                    break;
                }
            }
            if (recordSample == -1)
            {
                amplitudeItem.SetNewValue(null);
                timeItem.SetNewValue(null);
                return;
            }

            float recordDB = ConvertAmplitudeToDb(recordValue);
            int time = ConvertSampleToTimeMcs(recordSample);

            amplitudeItem.SetNewValue(recordDB);
            timeItem.SetNewValue(time);
        }

        /// <summary>
        /// Converts microseconds to a sample index, truncating toward zero: 10 µs at 100 MHz gives
        /// 1000. A zero frequency maps every time to sample 0, which collapses the gate so that
        /// nothing is found.
        /// </summary>
        public int ConvertTimeMcsToSample(float time)
        {
            if (_config.ADCFrequency_Hz == 0)
            {
                return 0;
            }
            return (int)(time / 1e6f * _config.ADCFrequency_Hz);
        }

        /// <summary>
        /// Inverse of ConvertTimeMcsToSample, truncated to whole microseconds: 1050 samples at 100
        /// MHz gives 10.5 µs, reported as 10.
        /// </summary>
        public int ConvertSampleToTimeMcs(int sample)
        {
            if (_config.ADCFrequency_Hz == 0)
            {
                return 0;
            }
            return (int)((float)sample / _config.ADCFrequency_Hz * 1e6f);
        }

        /// <summary>
        /// 50% gives (int)(2047 * 50 / 100) = 1023.
        /// </summary>
        public int ConvertPcToAmplitude(float pc)
        {
            return (int)(MAX_AMPLITUDE * pc / 100f);
        }

        /// <summary>
        /// Integer arithmetic rounds down, so 1023 gives 102300 / 2047 = 49 rather than 50.
        /// </summary>
        public int ConvertAmplitudeToPc(int amplitude)
        {
            return amplitude * 100 / MAX_AMPLITUDE;
        }

        /// <summary>
        /// The +1 keeps the logarithm defined for a zero sample, so 0 maps to 0 dB and 2047 maps to
        /// 20·log10(2048), about 66.2 dB.
        /// </summary>
        public float ConvertAmplitudeToDb(short amplitude)
        {
            return (float)(20.0 * Math.Log10(Math.Abs(amplitude) + 1));
        }
    }

    /// <summary>
    /// Shared state between the caller and AscanAnalysis: the ADC frequency and gates are inputs,
    /// and the result items receive each analysis outcome.
    /// </summary>
    public class AscanAnalysisConfiguration
    {
        public int ADCFrequency_Hz;

        public AscanAlgorithmItem Algorithm;

        public GateDescriptionItem GateFirst;
        public GateDescriptionItem GateSecond;

        public AnalysisAmplitudeFirstResultItem AmplitudeFirstResult;
        public AnalysisTimeFirstResultItem TimeFirstResult;
        public AnalysisAmplitudeSecondResultItem AmplitudeSecondResult;
        public AnalysisTimeSecondResultItem TimeSecondResult;
        public AnalysisAmplitudeDeltaResultItem AmplitudeDeltaResult;
        public AnalysisTimeDeltaResultItem TimeDeltaResult;

        /// <summary>
        /// Stores |first − second| of the dB amplitudes, or null when either gate found nothing.
        /// </summary>
        public void ComputeAmplitudeDelta()
        {
            float? amplitude1 = AmplitudeFirstResult.Amplitude;
            float? amplitude2 = AmplitudeSecondResult.Amplitude;
            
            if( amplitude1 != null && amplitude2 != null )
            {
                AmplitudeDeltaResult.SetNewValue(Math.Abs( (float)amplitude1 - (float)amplitude2 ));
            }
            else
            {
                AmplitudeDeltaResult.SetNewValue(null);
            }
        }

        /// <summary>
        /// Stores |first − second| of the microsecond times, for example 25 and 40 give 15, or null
        /// when either time is missing.
        /// </summary>
        public void ComputeTimeDelta()
        {
            int? time1 = TimeFirstResult.Time;
            int? time2 = TimeSecondResult.Time;

            if (time1 != null && time2 != null)
            {
                TimeDeltaResult.SetNewValue(Math.Abs((int)time1 - (int)time2));
            }
            else
            {
                TimeDeltaResult.SetNewValue(null);
            }
        }
    }
}
