// The FFTW wrappers that FourierSingleCPU and FourierDoubleCPU call, written over the system's
// FFTW 3 (libfftw3f.so.3 for single, libfftw3.so.3 for double precision) by P/Invoke.
using System;
using System.Runtime.InteropServices;

namespace FourierCPU
{
    /// <summary>
    /// Forward plan of count rows of len real samples; the output holds the full spectrum,
    /// len interleaved complex values a row.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FFTWwrapperSingle1F
    {
        /// <summary>
        /// Plan handle from fftwf_plan_many_dft_r2c; it stays valid until
        /// FFTWwrapperSingle1F_destroy frees it.
        /// </summary>
        internal IntPtr plan;
        /// <summary>
        /// Samples in one row; the plan was built for exactly this length.
        /// </summary>
        internal int len;
        internal int count;
    }

    /// <summary>
    /// Backward plans of count rows of len complex values: complex-to-real and complex-to-complex.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FFTWwrapperSingle1B
    {
        /// <summary>
        /// planC2R serves execute_FFTWwrapperB and planC2C serves execute_FFTWwrapperB_C2C; both
        /// are built from the same len and count.
        /// </summary>
        internal IntPtr planC2R;
        internal IntPtr planC2C;
        internal int len;
        internal int count;
    }

    /// <summary>
    /// Double-precision twin of FFTWwrapperSingle1F.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FFTWwrapperDouble1F
    {
        internal IntPtr plan;
        internal int len;
        internal int count;
    }

    /// <summary>
    /// Double-precision twin of FFTWwrapperSingle1B.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FFTWwrapperDouble1B
    {
        internal IntPtr planC2R;
        internal IntPtr planC2C;
        internal int len;
        internal int count;
    }

    /// <summary>
    /// Allocation, plan construction, execution and destruction of the wrappers. All transforms
    /// are unnormalised, as in FFTW.
    /// </summary>
    internal static unsafe class FFTWwrapperNative
    {
        /// <summary>
        /// Shared-object names of FFTW 3 on Linux, loaded by the runtime on the first call into
        /// each library.
        /// </summary>
        private const string LibSingle = "libfftw3f.so.3";
        private const string LibDouble = "libfftw3.so.3";

        /// <summary>
        /// With FFTW_UNALIGNED, execute calls may take arrays whose alignment differs from the
        /// planning buffers; FFTW's new-array execute needs this.
        /// </summary>
        private const uint FFTW_UNALIGNED = 1U << 1;
        /// <summary>
        /// Without FFTW_PRESERVE_INPUT, FFTW's complex-to-real transforms may overwrite their
        /// input.
        /// </summary>
        private const uint FFTW_PRESERVE_INPUT = 1U << 4;
        /// <summary>
        /// FFTW_ESTIMATE picks a plan by heuristic without running transforms, so planning takes
        /// little time and leaves the planning buffers unread.
        /// </summary>
        private const uint FFTW_ESTIMATE = 1U << 6;
        private const uint PLAN_FLAGS = FFTW_ESTIMATE | FFTW_UNALIGNED | FFTW_PRESERVE_INPUT;
        /// <summary>
        /// Sign +1 in the exponent, FFTW's backward transform.
        /// </summary>
        private const int FFTW_BACKWARD = 1;

        // The FFTW planner is not thread-safe; execution is.
        private static readonly object _plannerLock = new object();

        /// <summary>
        /// Each plan has rank 1, n = len, howmany = count, null embeds (same as n) and stride 1.
        /// The distance between rows is len elements of each array's type, so a complex row spans
        /// 2*len floats.
        /// </summary>
        [DllImport(LibSingle)] private static extern IntPtr fftwf_plan_many_dft_r2c(int rank, int* n, int howmany, float* input, int* inembed, int istride, int idist, float* output, int* onembed, int ostride, int odist, uint flags);
        [DllImport(LibSingle)] private static extern IntPtr fftwf_plan_many_dft_c2r(int rank, int* n, int howmany, float* input, int* inembed, int istride, int idist, float* output, int* onembed, int ostride, int odist, uint flags);
        [DllImport(LibSingle)] private static extern IntPtr fftwf_plan_many_dft(int rank, int* n, int howmany, float* input, int* inembed, int istride, int idist, float* output, int* onembed, int ostride, int odist, int sign, uint flags);
        [DllImport(LibSingle)] private static extern void fftwf_execute_dft_r2c(IntPtr plan, float* input, float* output);
        [DllImport(LibSingle)] private static extern void fftwf_execute_dft_c2r(IntPtr plan, float* input, float* output);
        [DllImport(LibSingle)] private static extern void fftwf_execute_dft(IntPtr plan, float* input, float* output);
        [DllImport(LibSingle)] private static extern void fftwf_destroy_plan(IntPtr plan);

        [DllImport(LibDouble)] private static extern IntPtr fftw_plan_many_dft_r2c(int rank, int* n, int howmany, double* input, int* inembed, int istride, int idist, double* output, int* onembed, int ostride, int odist, uint flags);
        [DllImport(LibDouble)] private static extern IntPtr fftw_plan_many_dft_c2r(int rank, int* n, int howmany, double* input, int* inembed, int istride, int idist, double* output, int* onembed, int ostride, int odist, uint flags);
        [DllImport(LibDouble)] private static extern IntPtr fftw_plan_many_dft(int rank, int* n, int howmany, double* input, int* inembed, int istride, int idist, double* output, int* onembed, int ostride, int odist, int sign, uint flags);
        [DllImport(LibDouble)] private static extern void fftw_execute_dft_r2c(IntPtr plan, double* input, double* output);
        [DllImport(LibDouble)] private static extern void fftw_execute_dft_c2r(IntPtr plan, double* input, double* output);
        [DllImport(LibDouble)] private static extern void fftw_execute_dft(IntPtr plan, double* input, double* output);
        [DllImport(LibDouble)] private static extern void fftw_destroy_plan(IntPtr plan);

        /// <summary>
        /// Unmanaged, uninitialised block of size bytes; free it only with delete.
        /// </summary>
        public static void* @new(int size)
        {
            return Marshal.AllocHGlobal(size).ToPointer();
        }

        public static void delete(void* block)
        {
            Marshal.FreeHGlobal(new IntPtr(block));
        }

        // Planning arrays: with FFTW_ESTIMATE they are not touched, only told apart (out of place).
        private static IntPtr PlanningBuffer(int len, int count, int elementSize)
        {
            // Room for count rows of len complex values, the most any of these plans addresses;
            // e.g. len 1024, count 4, float: 1024*4*2*4 = 32768 bytes.
            return Marshal.AllocHGlobal(len * count * 2 * elementSize);
        }

        private static void CheckPlan(IntPtr plan)
        {
            // FFTW returns a null plan when it cannot create one.
            if (plan == IntPtr.Zero)
                throw new InvalidOperationException("FFTW could not create the plan");
        }

        public static FFTWwrapperSingle1F* make_FFTWwrapperF(FFTWwrapperSingle1F* w, int len, int count)
        {
            IntPtr plan;
            // Two buffers make the plan out of place. FFTW's new-array execute requires the same
            // in-place state, so the callers must pass different dataIn and dataOut.
            IntPtr bufIn = PlanningBuffer(len, count, sizeof(float)), bufOut = PlanningBuffer(len, count, sizeof(float));
            lock (_plannerLock)
                plan = fftwf_plan_many_dft_r2c(1, &len, count, (float*)bufIn, null, 1, len, (float*)bufOut, null, 1, len, PLAN_FLAGS);
            // The buffers are freed as soon as planning ends, because execution always takes the
            // caller's arrays.
            Marshal.FreeHGlobal(bufIn); Marshal.FreeHGlobal(bufOut);
            // Checked after freeing, so a failed plan throws without keeping the planning buffers.
            CheckPlan(plan);
            // w is the caller's block, for example from @new; it is filled only after the plan is
            // known to be valid.
            w->plan = plan; w->len = len; w->count = count;
            return w;
        }

        public static FFTWwrapperSingle1B* make_FFTWwrapperB(FFTWwrapperSingle1B* w, int len, int count)
        {
            IntPtr planC2R, planC2C;
            IntPtr bufIn = PlanningBuffer(len, count, sizeof(float)), bufOut = PlanningBuffer(len, count, sizeof(float));
            lock (_plannerLock)
            {
                // The complex input rows lie len complex values apart, but the transform reads
                // only the first len/2+1 of each.
                planC2R = fftwf_plan_many_dft_c2r(1, &len, count, (float*)bufIn, null, 1, len, (float*)bufOut, null, 1, len, PLAN_FLAGS);
                // A complex-to-complex backward plan with the same layout, which reads all len
                // values of each row.
                planC2C = fftwf_plan_many_dft(1, &len, count, (float*)bufIn, null, 1, len, (float*)bufOut, null, 1, len, FFTW_BACKWARD, PLAN_FLAGS);
            }
            Marshal.FreeHGlobal(bufIn); Marshal.FreeHGlobal(bufOut);
            // Both plans are checked before w is written, so w never holds a null plan.
            CheckPlan(planC2R); CheckPlan(planC2C);
            w->planC2R = planC2R; w->planC2C = planC2C; w->len = len; w->count = count;
            return w;
        }

        public static FFTWwrapperDouble1F* make_FFTWwrapperF(FFTWwrapperDouble1F* w, int len, int count)
        {
            IntPtr plan;
            IntPtr bufIn = PlanningBuffer(len, count, sizeof(double)), bufOut = PlanningBuffer(len, count, sizeof(double));
            lock (_plannerLock)
                plan = fftw_plan_many_dft_r2c(1, &len, count, (double*)bufIn, null, 1, len, (double*)bufOut, null, 1, len, PLAN_FLAGS);
            Marshal.FreeHGlobal(bufIn); Marshal.FreeHGlobal(bufOut);
            CheckPlan(plan);
            w->plan = plan; w->len = len; w->count = count;
            return w;
        }

        public static FFTWwrapperDouble1B* make_FFTWwrapperB(FFTWwrapperDouble1B* w, int len, int count)
        {
            IntPtr planC2R, planC2C;
            IntPtr bufIn = PlanningBuffer(len, count, sizeof(double)), bufOut = PlanningBuffer(len, count, sizeof(double));
            lock (_plannerLock)
            {
                planC2R = fftw_plan_many_dft_c2r(1, &len, count, (double*)bufIn, null, 1, len, (double*)bufOut, null, 1, len, PLAN_FLAGS);
                planC2C = fftw_plan_many_dft(1, &len, count, (double*)bufIn, null, 1, len, (double*)bufOut, null, 1, len, FFTW_BACKWARD, PLAN_FLAGS);
            }
            Marshal.FreeHGlobal(bufIn); Marshal.FreeHGlobal(bufOut);
            CheckPlan(planC2R); CheckPlan(planC2C);
            w->planC2R = planC2R; w->planC2C = planC2C; w->len = len; w->count = count;
            return w;
        }

        /// <summary>
        /// Real to complex; FFTW writes the first len/2+1 values of each row, the rest of the row is
        /// filled from the conjugate symmetry of a real signal's spectrum.
        /// </summary>
        public static void execute_FFTWwrapperF(FFTWwrapperSingle1F* w, float* dataIn, float* dataOut)
        {
            // FFTW writes values 0..len/2 of each row. Row r starts at 2*r*len because the output
            // distance is len complex values.
            fftwf_execute_dft_r2c(w->plan, dataIn, dataOut);
            int len = w->len;
            for (int r = 0; r < w->count; r++)
            {
                float* row = dataOut + 2 * r * len;
                // Fills value k with the conjugate of value len-k. For len 8, FFTW writes 0..4 and
                // the loop sets 5, 6, 7 from 3, 2, 1. For len 7, FFTW writes 0..3 and the loop
                // sets 4, 5, 6 from 3, 2, 1.
                for (int k = len / 2 + 1; k < len; k++)
                {
                    row[2 * k] = row[2 * (len - k)];
                    row[2 * k + 1] = -row[2 * (len - k) + 1];
                }
            }
        }

        public static void execute_FFTWwrapperF(FFTWwrapperDouble1F* w, double* dataIn, double* dataOut)
        {
            // Same steps in double precision, with the same row layout.
            fftw_execute_dft_r2c(w->plan, dataIn, dataOut);
            int len = w->len;
            for (int r = 0; r < w->count; r++)
            {
                double* row = dataOut + 2 * r * len;
                for (int k = len / 2 + 1; k < len; k++)
                {
                    row[2 * k] = row[2 * (len - k)];
                    row[2 * k + 1] = -row[2 * (len - k) + 1];
                }
            }
        }

        /// <summary>
        /// Complex to real; reads the first len/2+1 values of each row of len.
        /// </summary>
        public static void execute_FFTWwrapperB(FFTWwrapperSingle1B* w, float* dataIn, float* dataOut)
        {
            // Writes len reals a row. The result is len times the signal that produced the
            // spectrum, since no transform is scaled. FFTW_PRESERVE_INPUT leaves dataIn unchanged.
            fftwf_execute_dft_c2r(w->planC2R, dataIn, dataOut);
        }

        public static void execute_FFTWwrapperB(FFTWwrapperDouble1B* w, double* dataIn, double* dataOut)
        {
            fftw_execute_dft_c2r(w->planC2R, dataIn, dataOut);
        }

        public static void execute_FFTWwrapperB_C2C(FFTWwrapperSingle1B* w, float* dataIn, float* dataOut)
        {
            // Full backward complex transform of each row, also unscaled, so a forward then
            // backward pass multiplies by len.
            fftwf_execute_dft(w->planC2C, dataIn, dataOut);
        }

        public static void execute_FFTWwrapperB_C2C(FFTWwrapperDouble1B* w, double* dataIn, double* dataOut)
        {
            fftw_execute_dft(w->planC2C, dataIn, dataOut);
        }

        /// <summary>
        /// Destroys the plan; flag 1 also frees the wrapper's block.
        /// </summary>
        public static void FFTWwrapperSingle1F_destroy(FFTWwrapperSingle1F* w, int flags)
        {
            // Destroying a plan goes through the same lock as planning. Flag 1 calls delete, so w
            // must then come from @new; without it the caller still owns w.
            lock (_plannerLock) { fftwf_destroy_plan(w->plan); }
            if ((flags & 1) != 0) delete(w);
        }

        public static void FFTWwrapperSingle1B_destroy(FFTWwrapperSingle1B* w, int flags)
        {
            // Both backward plans are destroyed together, matching make_FFTWwrapperB, which always
            // creates both.
            lock (_plannerLock) { fftwf_destroy_plan(w->planC2R); fftwf_destroy_plan(w->planC2C); }
            if ((flags & 1) != 0) delete(w);
        }

        public static void FFTWwrapperDouble1F_destroy(FFTWwrapperDouble1F* w, int flags)
        {
            lock (_plannerLock) { fftw_destroy_plan(w->plan); }
            if ((flags & 1) != 0) delete(w);
        }

        public static void FFTWwrapperDouble1B_destroy(FFTWwrapperDouble1B* w, int flags)
        {
            // Double-precision plans go through the same lock, one object for both libraries.
            lock (_plannerLock) { fftw_destroy_plan(w->planC2R); fftw_destroy_plan(w->planC2C); }
            if ((flags & 1) != 0) delete(w);
        }
    }
}
