using System;
using BasicFunctions;

namespace MiraNeoLinearCpuLibrary.Maths
{
    /// <summary>
    /// Removes the surface wave from pair signals: measures its speed and delay from per-base
    /// averages, then subtracts a scaled, shifted template from each pair over the first TIME1
    /// samples. All work arrays are reused across calls, so one instance must not be shared between
    /// concurrent calls.
    /// </summary>
    public class WaveEliminationMath
    {
        protected MiraNeoLinearCpuConstants _pConstants;

        /// <summary>
        /// S holds one averaged signal per base (sensor spacing 1 to SENSOR_COUNT-1), row-major
        /// with VECTOR_LENGTH samples per row.
        /// </summary>
        protected float[] S;
        /// <summary>
        /// N first holds pair counts per base, then is overwritten with peak sample positions
        /// (1-based) by ComputeSurfaceWaveSpeed.
        /// </summary>
        protected int[] N;
        /// <summary>
        /// Speed estimate of each base relative to base 1, so it has one entry fewer than the
        /// number of bases.
        /// </summary>
        protected float[] V;

        /// <summary>
        /// Surface wave template of one full signal length, rebuilt before each subtraction.
        /// </summary>
        protected float[] SH;
        /// <summary>
        /// Copies of the first TIME1 samples of each pair signal, one row per vector, used only for
        /// the gain fit.
        /// </summary>
        protected float[] ZA;
        protected float[] DZA;
        protected float[] MP;
        /// <summary>
        /// Fitted gain per pair vector; stays zero when no trial gain lowered the residual spread.
        /// </summary>
        protected float[] KA;

        protected float[] TEST;
        
        /// <summary>
        /// Start row in the data buffer of each first sensor's block of pairs. With 15 sensors: 0,
        /// 14, 27, 39, and so on, since sensor j pairs with SENSOR_COUNT-1-j later sensors.
        /// </summary>
        protected int[] BASE_ONE_ASCANS;
        // TIME1 is the length of the signal part that is compensated
        protected int TIME1 = 200;
        // KAIN is replaced by a constant
        protected int KAIN = 50;

        public WaveEliminationMath(MiraNeoLinearCpuConstants constants)
        {
            _pConstants = constants;

            // Arrays are sized once from the constants; data buffers must have VECTOR_COUNT rows
            // of VECTOR_LENGTH samples in pair order.
            S = new float[(_pConstants.SENSOR_COUNT - 1) * _pConstants.VECTOR_LENGTH];
            N = new int[_pConstants.SENSOR_COUNT - 1];
            V = new float[_pConstants.SENSOR_COUNT - 2];

            SH = new float[_pConstants.VECTOR_LENGTH];
            ZA = new float[_pConstants.VECTOR_COUNT * TIME1];
            DZA = new float[_pConstants.VECTOR_COUNT];
            MP = new float[KAIN];
            KA = new float[_pConstants.VECTOR_COUNT];

            TEST = new float[TIME1];

            // base_one_Ascans = [0; cumsum(14-(3:14))+1];
            BASE_ONE_ASCANS = new int[_pConstants.SENSOR_COUNT - 1];
            BASE_ONE_ASCANS[0] = 0;
            // P.S. i and j are one unit more from matlab because i is {1 .. 14} in matlab and in this function is {0 .. 13}
            for (int j = 1; j < _pConstants.SENSOR_COUNT - 1; j++)
            {
                BASE_ONE_ASCANS[j] = BASE_ONE_ASCANS[j - 1] + _pConstants.SENSOR_COUNT - j;
            }
        }

        /// <summary>
        /// Measures surface wave speed and delay only; the data buffer is read, not changed.
        /// </summary>
        public void Process(float[] dataBuffer, IWaveCMathCpuParameters parameters, out int measuredSpeed, out int measuredDelay)
        {
            PrepareForSurfaceWave(dataBuffer);
            ComputeSurfaceWaveSpeed(dataBuffer, parameters.WaveADCFrequency_Hz, out measuredSpeed, out measuredDelay);
        }

        public void ProcessAsInMatlab(float[] dataBuffer, IWaveCMathCpuParameters parameters, out int measuredSpeed, out int measuredDelay)
        {
            PrepareForSurfaceWaveAsInMatlab(dataBuffer);
            ComputeSurfaceWaveSpeed(dataBuffer, parameters.WaveADCFrequency_Hz, out measuredSpeed, out measuredDelay);
        }

        public void Process(float[] dataBuffer, IWaveEMathCpuParameters parameters)
        {
            if (!parameters.WaveUseSWCompensation)
                return;

            PrepareForSurfaceWave(dataBuffer);

            // Converts speed to mm per sample. Example: 3000 m/s at 10 MHz gives 0.3 mm per
            // sample.
            float fSpeed_mm_per_smp = parameters.WaveSpeed * 1000.0f / parameters.WaveADCFrequency_Hz;
            // Integer arithmetic: WaveDelay times the ADC frequency can overflow int for large
            // delays or frequencies before the division by 1e6.
            int iDelay_smp = parameters.WaveDelay * parameters.WaveADCFrequency_Hz / 1000000;

            // Bases 1 to 3 are compensated one at a time with their own template; bases 4 and up
            // share one summed template.
            EliminateSurfaceWaveSingleBase(dataBuffer, fSpeed_mm_per_smp, iDelay_smp, 1);
            EliminateSurfaceWaveSingleBase(dataBuffer, fSpeed_mm_per_smp, iDelay_smp, 2);
            EliminateSurfaceWaveSingleBase(dataBuffer, fSpeed_mm_per_smp, iDelay_smp, 3);
            EliminateSurfaceWaveSeveralBases(dataBuffer, fSpeed_mm_per_smp, iDelay_smp, 4, _pConstants.SENSOR_COUNT - 1);
        }

        public void ProcessAsInMatlab(float[] dataBuffer, IWaveEMathCpuParameters parameters)
        {
            if (!parameters.WaveUseSWCompensation)
                return;

            PrepareForSurfaceWaveAsInMatlab(dataBuffer);

            float fSpeed_mm_per_smp = parameters.WaveSpeed * 1000.0f / parameters.WaveADCFrequency_Hz;
            int iDelay_smp = parameters.WaveDelay * parameters.WaveADCFrequency_Hz / 1000000;

            EliminateSurfaceWaveSingleBaseAsInMatlab(dataBuffer, fSpeed_mm_per_smp, iDelay_smp, 1);
            EliminateSurfaceWaveSingleBaseAsInMatlab(dataBuffer, fSpeed_mm_per_smp, iDelay_smp, 2);
            EliminateSurfaceWaveSingleBaseAsInMatlab(dataBuffer, fSpeed_mm_per_smp, iDelay_smp, 3);
            EliminateSurfaceWaveSeveralBasesAsInMatlab(dataBuffer, fSpeed_mm_per_smp, iDelay_smp, 4,
                _pConstants.SENSOR_COUNT - 1);
        }

        /// <summary>
        /// Averages every pair of equal spacing into one row of S. Row i has SENSOR_COUNT-1-i
        /// pairs, so the divisor is never zero.
        /// </summary>
        protected void PrepareForSurfaceWave(float[] dataBuffer)
        {
            for (int i = 0; i < _pConstants.SENSOR_COUNT - 1; i++)
            {
                for (int j = 0; j < _pConstants.VECTOR_LENGTH; j++)
                {
                    // g_S(i,:) = sum(g_S_init(base_one_Ascans(1+i:end)-i,:), 1) ./ (15-i);
                    int base_ind_count = _pConstants.SENSOR_COUNT - 1 - i;
                    float sum = 0;
                    for (int k = 0; k < base_ind_count; k++)
                    {
                        // The pair with spacing i+1 whose first sensor is k sits i rows after that
                        // sensor's block start.
                        int ind = BASE_ONE_ASCANS[k] + i;
                        sum += dataBuffer[ind * _pConstants.VECTOR_LENGTH + j];
                    }
                    S[i * _pConstants.VECTOR_LENGTH + j] = sum / base_ind_count;
                }
            }
        }

        // This function was modified a bit to be more similar to the original matlab function
        protected void PrepareForSurfaceWaveAsInMatlab(float[] dataBuffer)
        {
            // S = zeros(15,g_length);
            Array.Clear(S, 0, S.Length);

            Array.Clear(N, 0, N.Length);

            // initial index is -1, because the first position does not correspond to (i, j) = (0, 0)
            int k = -1;
            for (int i = 0; i < _pConstants.SENSOR_COUNT - 1; i++)
            {
                for (int j = i + 1; j < _pConstants.SENSOR_COUNT; j++)
                {
                    k++;
                    // 1+j-i on the left because it was 0+j-i in C++
                    int dk = j - i - 1;
                    for (int l = 0; l < _pConstants.VECTOR_LENGTH; l++)
                        S[dk * _pConstants.VECTOR_LENGTH + l] = S[dk * _pConstants.VECTOR_LENGTH + l] +
                                                                dataBuffer[k * _pConstants.VECTOR_LENGTH + l];
                    //N(k+1,1) = N(k+1,1) + 1;
                    N[dk]++;
                }
            }

            //S = S ./ repmat(N, 1, g_length);
            for (int i = 0; i < _pConstants.SENSOR_COUNT - 1; i++)
            {
                for (int j = 0; j < _pConstants.VECTOR_LENGTH; j++)
                {
                    S[i * _pConstants.VECTOR_LENGTH + j] = S[i * _pConstants.VECTOR_LENGTH + j] / N[i];
                }
            }
        }

        /// <summary>
        /// Takes the peak time of each base within the first 256 samples, turns the shifts against
        /// base 1 into speeds, uses their median, clamps it and derives the delay.
        /// </summary>
        protected void ComputeSurfaceWaveSpeed(float[] dataBuffer, float adc_freq,
                                        out int measuredSpeed, out int measuredDelay)
        {
            float speed;

            // find time of maximum for each base
            int n;
            for (int i = 0; i < _pConstants.SENSOR_COUNT - 1; i++)
            {
                float x = 0;
                // Zero means no positive sample was found; a later sensor distance divided by a
                // zero or equal peak gap gives infinity or a sign flip, which the sort and clamp
                // then absorb.
                N[i] = 0;

                // The search window is fixed at 256 samples regardless of VECTOR_LENGTH, which
                // must be at least 256.
                for (int j = 0; j < 256; j++)
                {
                    if (x < S[i * _pConstants.VECTOR_LENGTH + j])
                    {
                        x = S[i * _pConstants.VECTOR_LENGTH + j];
                        N[i] = j + 1;
                    }
                }
            }

            for (int i = 1; i < _pConstants.SENSOR_COUNT - 1; i++)
            {
                // Base i+1 is i sensor steps farther than base 1, so speed is extra distance over
                // extra travel time in samples.
                V[i - 1] = (float)i * _pConstants.SENSOR_STEP / (N[i] - N[0]);
            }

            // Median is used so that a few bad peak positions do not move the speed.
            Array.Sort(V);
            // after this sorting V contains filtered values

            speed = 0;
            n = V.Length;
            if (n % 2 == 0)
            {
                // m - average of [n / 2] and [n / 2 + 1] elements, indexes start from 0
                n /= 2;
                speed = (V[n - 1] + V[n]) / 2;
            }
            else
            {
                // median for the middle element
                n = (n - 1) / 2;
                speed = V[n];
            }
            // VEL=round(VEL*100)/100;
            speed = ((int)(speed * 100f + 0.5f)) / 100f;

            // Speed is constrained to be between min and max
            float velo = speed;
            // Limits are converted to mm per sample, the same unit as the median speed.
            float velo_min = (float)_pConstants.VELOCITY_MIN * 1000 / adc_freq;
            float velo_max = (float)_pConstants.VELOCITY_MAX * 1000 / adc_freq;
            if (velo < velo_min) velo = velo_min;
            if (velo > velo_max) velo = velo_max;

            // computing delay
            float delay = N[0] - _pConstants.SENSOR_STEP / velo;

            // Back to output units, e.g. 0.3 mm per sample at 10 MHz gives 3000 and a delay of 50
            // samples gives 5 microseconds.
            float velo_res = velo * adc_freq / 1000;
            float delay_res = delay / adc_freq * 1000000;

            // round the result to the nearest number and transform to int
            measuredSpeed = (int)(velo_res + 0.5f);
            measuredDelay = (int)(delay_res + 0.5f);
        }

        /// <summary>
        /// Builds the template for one base b, fits a gain per pair of that base and subtracts the
        /// scaled template from the first TIME1 samples.
        /// </summary>
        protected void EliminateSurfaceWaveSingleBase(float[] dataBuffer,
            float fSpeed_mm_per_smp, int iDelay_smp, int b)
        {
            // This code translates this into SH array:
            /*
                S_1 = (S(1,:) + S(2,:) + S(3,:) + S(4,:) + S(5,:) + S(6,:) +
                S(7,:) + S(8,:) + S(9,:) + S(10,:) + S(11,:) + S(12,:) + S(13,:) + S(14,:)) / 14;
            a = round(24 * (PAR.SENSOR_STEP / VEL) * (PAR.adc_freq / 1e3));
            for i1 = 1:(g_length-a)
                SH(i1+a,1) = S_1(1, i1)/exp((i1+a-2*DEL)*0.002/0.1);
            end
            for i1 = 1:a
                SH(i1,1) = 0;
            end
            for i1 = 2*DEL:g_length
                SH(i1,1) = SH(i1,1)/exp((i1-2*DEL)*0.002/0.1);
            end
             */
            // In case of single base in fact we have S instead of S_1, because every base is stored as relative index to main base,
            // there is no point in dividing it by number of bases.

            // here b is an absolute index in S array
            int a = (int)Math.Round((float)b * _pConstants.SENSOR_STEP / fSpeed_mm_per_smp);
            // These two are indexes in S array through which we iterate
            int i_first = _pConstants.VECTOR_LENGTH - a;
            // Attenuation starts at sample 2*delay, expressed as a zero-based index.
            int i_second = iDelay_smp * 2 - 1;
            // Samples from VECTOR_LENGTH-a onward stay zero, since the delayed copy runs past the
            // end.
            for (int i = 0; i < _pConstants.VECTOR_LENGTH; i++)
            {
                float u = 0;
                // this part is like SH(i1+a,1) = S_1(1, i1)/exp((i1+a-2*DEL)*0.002/0.1);
                if (i < i_first)
                {
                    // b - 1 is because base at b = 1 relates to 0
                    u = S[(b - 1) * _pConstants.VECTOR_LENGTH + i];
                }
                // and the last one SH(i1,1) = SH(i1,1)/exp((i1-2*DEL)*0.002/0.1);
                // and this is unified
                if (i_second <= i)
                {
                    // Decay rate 0.02 per sample matches 0.002/0.1 from the formula above.
                    float v = (i - i_second) * 0.02f;
                    u = u / (float)Math.Exp(v);
                }
                SH[i] = u;
            }

            /* FOR Z-SIGNALS (NORMAL SCANS)
            ZA = Z(:, :);
            DZA=std(ZA, 0, 2);
            MP = zeros(1, kain);
             */
            // For saving memory it doesnt read the full signal, just 200 samples of it
            // And only the sensor pairs of the given base are taken
            for (int j = 0; j < _pConstants.SENSOR_COUNT - b; j++)
            {
                // Row of the pair whose first sensor is j and spacing is b.
                int idx = BASE_ONE_ASCANS[j] + b - 1;
                for (int i = 0; i < TIME1; i++)
                {
                    ZA[idx * TIME1 + i] = dataBuffer[idx * _pConstants.VECTOR_LENGTH + i];
                }
            }
            // Must run after ZA and SH are filled; it sets KA for the rows just copied.
            OptimizeBySTD();

            // it only changes values in dataBuffer for the given base b
            for (int j = 0; j < _pConstants.SENSOR_COUNT - b; j++)
            {
                int idx = BASE_ONE_ASCANS[j] + b - 1;
                for (int i = 0; i < TIME1; i++)
                {
                    int di = idx * _pConstants.VECTOR_LENGTH + i;
                    // Other rows keep their KA from earlier calls but are not touched here.
                    dataBuffer[di] -= SH[i] * KA[idx];
                }
            }
        }

        /// <summary>
        /// Same steps as EliminateSurfaceWaveSingleBase, finding the rows of base b by walking all
        /// pairs.
        /// </summary>
        protected void EliminateSurfaceWaveSingleBaseAsInMatlab(float[] dataBuffer,
            float iSpeed_mm_per_smp, int iDelay_smp, int b)
        {
            // SH = zeros(g_length,1);
            Array.Clear(SH, 0, SH.Length);

            int a = (int) Math.Round((float) b * _pConstants.SENSOR_STEP / iSpeed_mm_per_smp);
            // for i1=1:(g_length-a), SH(i1+a,1)=SH(i1+a,1)+S(b,i1); end;
            int i_first = _pConstants.VECTOR_LENGTH - a;
            for (int i = 0; i < i_first; i++)
            {
                SH[i] = SH[i] + S[(b - 1)*_pConstants.VECTOR_LENGTH + i];
            }
            // for i1=(2*DEL):g_length, SH(i1) = SH(i1) / exp((i1-2*DEL) * 0.02); end;
            int i_second = iDelay_smp*2 - 1;
            for (int i = Math.Max(0, i_second); i < _pConstants.VECTOR_LENGTH; i++)
            {
                float v = (i - i_second)*0.02f;
                SH[i] = SH[i] / (float)Math.Exp(v);
            }

            // FOR Z-SIGNALS (NORMAL SCANS)
            /*
                for j1=1:(PAR.SENSOR_COUNT-1),
                    j1check=0;
                    for j2=(j1+1):PAR.SENSOR_COUNT,
                        j1check=j1check+1;
                        if(j2-j1==b) then
                            ZA(j1check+cumsum(PAR.SENSOR_COUNT-(j1+1:j1+1))-j1,1:PAR.TIME1)=Z(j1check+cumsum(PAR.SENSOR_COUNT-(j1+1:j1+1))-j1,61+PAR.TIME1:60+2*PAR.TIME1);
                        end;
                    end;
                end;
             */
            // the rest part of the function works only with the given base
            int j1check = -1;
            for (int i = 0; i < _pConstants.SENSOR_COUNT - 1; i++)
            {
                for (int j = i + 1; j < _pConstants.SENSOR_COUNT; j++)
                {
                    // j1check is the storage row of pair (i, j).
                    j1check++;
                    if (j - i == b)
                    {
                        for (int ii = 0; ii < TIME1; ii++)
                        {
                            ZA[j1check * TIME1 + ii] = dataBuffer[j1check * _pConstants.VECTOR_LENGTH + ii];
                        }
                    }
                }
            }
            OptimizeBySTD();

            // FOR Z-SIGNALS (NORMAL SCANS)
            /*
                for j1=1:(PAR.SENSOR_COUNT-1),
                    j1check = 0;
                    for j2=(j1+1):PAR.SENSOR_COUNT,
                        j1check = j1check+1;
                        if(j2-j1==b) then
                            Z(j1check+cumsum(PAR.SENSOR_COUNT-(j1+1:j1+1))-j1,61+PAR.TIME0:60+2*PAR.TIME1-10)=ZL(j1check+cumsum(PAR.SENSOR_COUNT-(j1+1:j1+1))-j1,61+PAR.TIME0:60+2*PAR.TIME1-10)-ZA(j1check+cumsum(PAR.SENSOR_COUNT-(j1+1:j1+1))-j1,1+PAR.TIME0:2*PAR.TIME1-10)*K;
                        end;
                    end;
                end;
             */
            // and we want to change only dataBuffer for 1 base sensor
            j1check = -1;
            for (int i = 0; i < _pConstants.SENSOR_COUNT - 1; i++)
            {
                for (int j = i + 1; j < _pConstants.SENSOR_COUNT; j++)
                {
                    j1check++;
                    if (j - i == b)
                    {
                        for (int ii = 0; ii < TIME1; ii++)
                        {
                            int dii = j1check * _pConstants.VECTOR_LENGTH + ii;
                            dataBuffer[dii] -= SH[ii] * KA[j1check];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Template for bases bb to be is the sum of each base's average shifted left by its travel
        /// time, so all line up at zero.
        /// </summary>
        protected void EliminateSurfaceWaveSeveralBases(float[] dataBuffer,
            float iSpeed_mm_per_smp, int iDelay_smp, int bb, int be)
        {
            int i_second = iDelay_smp * 2 - 1;
            for (int i = 0; i < _pConstants.VECTOR_LENGTH; i++)
            {
                float u = 0;
                for (int b = bb; b <= be; b++)
                {
                    int more = (int)Math.Round((float)b * _pConstants.SENSOR_STEP / iSpeed_mm_per_smp);
                    int i_first = _pConstants.VECTOR_LENGTH - more;
                    if (i < i_first)
                    {
                        // The shifted read index stays below VECTOR_LENGTH because i is below
                        // VECTOR_LENGTH minus the shift.
                        u += S[(b - 1)*_pConstants.VECTOR_LENGTH + i + more];
                    }
                }
                if (i_second <= i)
                {
                    float v = (i - i_second) * 0.02f;
                    u /= (float)Math.Exp(v);
                }
                SH[i] = u;
            }
            
            for (int j = bb; j <= be; j++)
            {
                // Each base's window starts after its own travel time; the start plus TIME1 must
                // fit within VECTOR_LENGTH.
                int moreX = (int)Math.Round((float)j * _pConstants.SENSOR_STEP / iSpeed_mm_per_smp);
                for (int i = 0; i < _pConstants.SENSOR_COUNT - j; i++)
                {
                    int idx = BASE_ONE_ASCANS[i] + j - 1;
                    for (int k = 0; k < TIME1; k++)
                    {
                        // Reads past the shift so the window lines up with the template.
                        ZA[idx*TIME1 + k] = dataBuffer[idx*_pConstants.VECTOR_LENGTH + k + moreX];
                    }
                }
            }
            OptimizeBySTD();

            for (int j = bb; j <= be; j++)
            {
                int moreX = (int)Math.Round((float)j * _pConstants.SENSOR_STEP / iSpeed_mm_per_smp);
                for (int i = 0; i < _pConstants.SENSOR_COUNT - j; i++)
                {
                    int idx = BASE_ONE_ASCANS[i] + j - 1;
                    for (int k = 0; k < TIME1; k++)
                    {
                        int dk = idx*_pConstants.VECTOR_LENGTH + k + moreX;
                        dataBuffer[dk] -= SH[k]*KA[idx];
                    }
                }
            }
        }

        protected void EliminateSurfaceWaveSeveralBasesAsInMatlab(float[] dataBuffer,
            float iSpeed_mm_per_smp, int iDelay_smp, int bb, int be)
        {
            // SH = zeros(g_length,1);
            // Assuming that in matlab data is initialized with zeros always.
            Array.Clear(SH, 0, SH.Length);

            // for b = bb : be, a = round(b * PAR.SENSOR_STEP / VEL); for i1=1:(g_length-a), SH(i1)=SH(i1)+S(b,i1+a); end; end;
            for (int b = bb; b <= be; b++)
            {
                int a =
                    (int)
                        Math.Round((float)b * _pConstants.SENSOR_STEP / iSpeed_mm_per_smp);
                int i_first = _pConstants.VECTOR_LENGTH - a;
                for (int i = 0; i < i_first; i++)
                {
                    SH[i] = SH[i] + S[(b - 1) * _pConstants.VECTOR_LENGTH + i + a];
                }
            }

            // for i1=(2*DEL):g_length, SH(i1)=SH(i1)/exp((i1-2*DEL)*0.02); end;
            int i_second = iDelay_smp * 2;
            for (int i = Math.Max(0, i_second - 1); i < _pConstants.VECTOR_LENGTH; i++)
            {
                float v = (i + 1 - i_second) * 0.02f;
                SH[i] = SH[i] / (float)Math.Exp(v);
            }

            // FOR Z-SIGNALS (NORMAL SCANS)
            /* for j1=1:(PAR.SENSOR_COUNT-1),
                    j1check=0;
                    for j2=(j1+1):PAR.SENSOR_COUNT,
                        j1check=j1check+1;
                        a = round((j2-j1) * PAR.SENSOR_STEP / VEL);
                        if( (j2-j1>=bb) && (j2-j1<=be) ) then
                            ZA(j1check+cumsum(PAR.SENSOR_COUNT-(j1+1:j1+1))-j1,1:PAR.TIME1)=Z(j1check+cumsum(PAR.SENSOR_COUNT-(j1+1:j1+1))-j1,61+PAR.TIME1+a:60+2*PAR.TIME1+a);
                        end;
                    end;
                end;
             */
            int j1check = -1;
            for (int j1 = 0; j1 < _pConstants.SENSOR_COUNT - 1; j1++)
            {
                for (int j2 = j1 + 1; j2 < _pConstants.SENSOR_COUNT; j2++)
                {
                    j1check++;
                    int aj = j2 - j1;
                    if (bb <= aj && aj <= be)
                    {
                        int a =
                            (int)
                                Math.Round((float)aj * _pConstants.SENSOR_STEP / iSpeed_mm_per_smp);
                        for (int j = 0; j < TIME1; j++)
                        {
                            ZA[j1check * TIME1 + j] = dataBuffer[j1check*_pConstants.VECTOR_LENGTH + j + a];
                        }
                    }
                }
            }
            OptimizeBySTD();

            // FOR Z-SIGNALS (NORMAL SCANS)
            /*
             for j1=1:(PAR.SENSOR_COUNT-1),
                    j1check = 0;
                    for j2=(j1+1):PAR.SENSOR_COUNT,
                        j1check = j1check+1;
                        a = round((j2-j1) * PAR.SENSOR_STEP / VEL);
                        if( (j2 - j1>= bb) && (j2 - j1 <= be) ) then
                            Z(j1check+cumsum(PAR.SENSOR_COUNT-(j1+1:j1+1))-j1,61+PAR.TIME0+a:60+2*PAR.TIME1-10+a)=ZL(j1check+cumsum(PAR.SENSOR_COUNT-(j1+1:j1+1))-j1,61+PAR.TIME0+a:60+2*PAR.TIME1-10+a)-ZA(j1check+cumsum(PAR.SENSOR_COUNT-(j1+1:j1+1))-j1,1+PAR.TIME0:2*PAR.TIME1-10)*K;
                        end;
                    end;
                end;
             */
            j1check = -1;
            for (int j1 = 0; j1 < _pConstants.SENSOR_COUNT - 1; j1++)
            {
                for (int j2 = j1 + 1; j2 < _pConstants.SENSOR_COUNT; j2++)
                {
                    j1check++;
                    int aj = j2 - j1;
                    if (bb <= aj && aj <= be)
                    {
                        int a =
                            (int)
                                Math.Round((float)aj * _pConstants.SENSOR_STEP / iSpeed_mm_per_smp);
                        for (int j = 0; j < TIME1; j++)
                        {
                            int dj = j1check * _pConstants.VECTOR_LENGTH + j + a;
                            dataBuffer[dj] -= SH[j] * KA[j1check];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Single template built from all bases and subtracted from every pair.
        /// </summary>
        protected void EliminateSurfaceWaveAllBasesAsInMatlab(float[] dataBuffer,
            float iSpeed_mm_per_smp, int iDelay_smp)
        {
            // SH = zeros(g_length,1);
            // Assuming that in matlab data is initialized with zeros always.
            Array.Clear(SH, 0, SH.Length);

            // for b = 1 : PAR.SENSOR_COUNT-1, a = round(b * PAR.SENSOR_STEP / VEL); for i1=1:(g_length-a), SH(i1)=SH(i1)+S(b,i1); end; end;
            for (int b = 0; b < _pConstants.SENSOR_COUNT - 1; b++)
            {
                int a =
                    (int)
                        Math.Round(((float) (b + 1))*_pConstants.SENSOR_STEP/iSpeed_mm_per_smp);
                int i_first = _pConstants.VECTOR_LENGTH - a;
                for (int i = 0; i < i_first; i++)
                {
                    SH[i] = SH[i] + S[b*_pConstants.VECTOR_LENGTH + i];
                }
            }

            // for i1=(2*DEL):g_length, SH(i1)=SH(i1)/exp((i1-2*DEL)*0.02); end;
            int i_second = iDelay_smp * 2;
            for (int i = Math.Max(0, i_second - 1); i < _pConstants.VECTOR_LENGTH; i++)
            {
                float v = (i + 1 - i_second) * 0.02f;
                SH[i] = SH[i] / (float)Math.Exp(v);
            }

            // FOR Z-SIGNALS (NORMAL SCANS)
            /*
                for j1=1:(PAR.SENSOR_COUNT-1),
                    j1check=0;
                    for j2=(j1+1):PAR.SENSOR_COUNT,
                        j1check=j1check+1;
                        ZA(j1check+cumsum(PAR.SENSOR_COUNT-(j1+1:j1+1))-j1,1:PAR.TIME1)=Z(j1check+cumsum(PAR.SENSOR_COUNT-(j1+1:j1+1))-j1,61+PAR.TIME1:60+2*PAR.TIME1);
                    end;
                end;
             */
            int j1check = -1;
            for (int j1 = 0; j1 < _pConstants.SENSOR_COUNT - 1; j1++)
            {
                for (int j2 = j1 + 1; j2 < _pConstants.SENSOR_COUNT; j2++)
                {
                    j1check++;
                    for (int ii = 0; ii < TIME1; ii++)
                    {
                        ZA[j1check * TIME1 + ii] = dataBuffer[j1check * _pConstants.VECTOR_LENGTH + ii];
                    }
                }
            }
            OptimizeBySTD();

            // FOR Z-SIGNALS (NORMAL SCANS)
            /*
            for j1=1:(PAR.SENSOR_COUNT-1),
                    j1check = 0;
                    for j2=(j1+1):PAR.SENSOR_COUNT,
                        j1check = j1check+1;
                        Z(j1check+cumsum(PAR.SENSOR_COUNT-(j1+1:j1+1))-j1,61+PAR.TIME0:60+2*PAR.TIME1-10)=ZL(j1check+cumsum(PAR.SENSOR_COUNT-(j1+1:j1+1))-j1,61+PAR.TIME0:60+2*PAR.TIME1-10)-ZA(j1check+cumsum(PAR.SENSOR_COUNT-(j1+1:j1+1))-j1,1+PAR.TIME0:2*PAR.TIME1-10)*K;
                    end;
                end;
             */
            j1check = -1;
            for (int j1 = 0; j1 < _pConstants.SENSOR_COUNT - 1; j1++)
            {
                for (int j2 = j1 + 1; j2 < _pConstants.SENSOR_COUNT; j2++)
                {
                    j1check++;
                    for (int j = 0; j < TIME1; j++)
                    {
                        int dj = j1check * _pConstants.VECTOR_LENGTH + j;
                        dataBuffer[dj] -= SH[j] * KA[j1check];
                    }
                }
            }
        }
        
        /// <summary>
        /// For each pair row, tries 50 gains scaled by the ratio of row spread to template spread
        /// and keeps one that reduced the residual spread versus the previous trial.
        /// </summary>
        protected void OptimizeBySTD()
        {
            // DS=std(SH);
            // DS_input - standard deviation of S_H array (200 first elements)
            float DS_input = BasicMathFunctions.GetSTD_OL(SH, 0, TIME1);
            // std(ZA, 0, 2); - std for each row of ZA
            for (int i = 0; i < _pConstants.VECTOR_COUNT; i++)
            {
                DZA[i] = BasicMathFunctions.GetSTD_OL(ZA, i * TIME1, TIME1);
            }
            //  KA = zeros(PAR.VECTOR_COUNT,1);
            Array.Clear(KA, 0, KA.Length);
            for (int i = 0; i < _pConstants.VECTOR_COUNT; i++)
            {
                for (int j = 0; j < KAIN; j++)
                {
                    // Trial factors run from 0.3 to 1.28 in steps of 0.02 times the spread ratio.
                    float k = (0.3f + j / 50f) * DZA[i] / DS_input;
                    for (int j1 = 0; j1 < TIME1; j1++)
                    {
                        TEST[j1] = ZA[i * TIME1 + j1] - SH[j1] * k;
                    }
                    MP[j] = BasicMathFunctions.GetSTD_OL(TEST, 0, TIME1);
                    // Overwrites on each decrease, so KA ends at the last trial that was lower
                    // than the one before, not the overall minimum.
                    if (j > 0 && MP[j] < MP[j - 1])
                    {
                        KA[i] = k;
                    }
                }
            }
        }
    }
}
