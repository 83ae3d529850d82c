/*
 * Wraps two native transform objects, a forward one and a backward one, behind single- and
 * double-precision classes that follow the same pattern. The constructor allocates a 32-byte
 * native block for each and builds it in place with the point length and batch count. Each Execute
 * method pins a managed input array and a freshly sized output array, hands both addresses to the
 * matching native call, then unpins and returns the output. Dispose destroys both native objects
 * and clears the pointers, so the instance must not run transforms afterwards.
 */
using System;

using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace FourierCPU
{
    public class FourierSingleCPU:IDisposable
    {
        /// <summary>
        /// Points per transform; together with _count it only sizes the output arrays, since the
        /// native objects get their own copies at construction.
        /// </summary>
        protected int _len = 0;
        protected int _count = 0;
        /// <summary>
        /// Raw native pointers owned by this instance, freed in Wrapper_Destroy; null means already
        /// released or never built.
        /// </summary>
        protected unsafe FFTWwrapperSingle1F* fftw_wrapperF;
        protected unsafe FFTWwrapperSingle1B* fftw_wrapperB;

        public unsafe FourierSingleCPU(int len, int count)
        {
            _len = len;
            _count = count;

        //  Allocate
            fftw_wrapperF = (FFTWwrapperSingle1F*)FFTWwrapperNative.@new(32);
            // If building the object in place throws, the raw 32-byte block is handed back with
            // delete before rethrowing, so a failed constructor does not leave it allocated.
            try
            {
            //  Execute
                if (fftw_wrapperF != (FFTWwrapperSingle1F*)0)
                {
                    // The returned pointer replaces the raw block's address, and that value is
                    // what later Execute and destroy calls use.
                    fftw_wrapperF = FFTWwrapperNative.make_FFTWwrapperF(fftw_wrapperF, len, count);
                }
                else
                {
                    fftw_wrapperF = (FFTWwrapperSingle1F*)0;
                }
            }
            catch
            {
                // Runs only when make_FFTWwrapperF throws; the backward object has not been
                // allocated yet at this point.
                FFTWwrapperNative.delete(fftw_wrapperF);
                throw;
            }

        //  Allocate
            fftw_wrapperB = (FFTWwrapperSingle1B*)FFTWwrapperNative.@new(32);
            // Same allocate-then-build sequence as the forward object, with its own try so a
            // failure here deletes only the backward block.
            try
            {
            //  Execute
                if (fftw_wrapperB != (FFTWwrapperSingle1B*)0)
                {
                    fftw_wrapperB = FFTWwrapperNative.make_FFTWwrapperB(fftw_wrapperB, len, count);
                }
                else
                {
                    fftw_wrapperB = (FFTWwrapperSingle1B*)0;
                }
            }
            catch
            {
                FFTWwrapperNative.delete(fftw_wrapperB);
                throw;
            }
        }


    //	Execute wrapper destroy
        private unsafe void Wrapper_Destroy()
        {
        //  Execute
            FFTWwrapperSingle1F* fftwF = this.fftw_wrapperF;
            {
            //  Execute
                if (fftwF != null)
                {
                    // The second argument 1 is passed as-is to the native destroy routine;
                    // afterwards the field is nulled so a second Dispose skips this branch.
                    FFTWwrapperNative.FFTWwrapperSingle1F_destroy(fftwF, 1);
                    this.fftw_wrapperF = null;
                }
            }

        //  Execute
            FFTWwrapperSingle1B* fftwB = this.fftw_wrapperB;
            {
            //  Execute
                if (fftwB != null)
                {
                    FFTWwrapperNative.FFTWwrapperSingle1B_destroy(fftwB, 1);
                    this.fftw_wrapperB = null;
                }
            }
        }


        /// <summary>
        /// Forward transform: the output holds two floats per point, for example len 8 and count 3
        /// give 48 floats; the length of dataIn is not checked here, so it must match what the
        /// native object was built for.
        /// </summary>
        public unsafe float[] ExecuteFF(float[] dataIn) 
        {
            float[] DataOut = new float[_count * _len * 2];
            // Both arrays are pinned so the garbage collector cannot move them while native code
            // holds their raw addresses.
            GCHandle gcin = GCHandle.Alloc(dataIn, GCHandleType.Pinned);
            GCHandle gcout = GCHandle.Alloc(DataOut, GCHandleType.Pinned);
            IntPtr pin = gcout.AddrOfPinnedObject();
            // pout holds the address of dataIn and pin that of DataOut; the call takes input
            // first, then output.
            IntPtr pout = gcin.AddrOfPinnedObject();
            FFTWwrapperNative.execute_FFTWwrapperF(fftw_wrapperF, (float*)pout.ToPointer(), (float*)pin.ToPointer());
            // Freeing the handles unpins the arrays; DataOut stays valid as an ordinary managed
            // array.
            gcin.Free(); gcout.Free();

            return DataOut;

        }

        /// <summary>
        /// Backward transform through the backward object into one float per point, for example len
        /// 8 and count 3 give 24 floats.
        /// </summary>
        public unsafe float[] ExecuteFB(float[] dataIn)
        {
            float[] DataOut = new float[_count * _len];
            GCHandle gcin = GCHandle.Alloc(dataIn, GCHandleType.Pinned);
            GCHandle gcout = GCHandle.Alloc(DataOut, GCHandleType.Pinned);
            IntPtr pin = gcout.AddrOfPinnedObject();
            IntPtr pout = gcin.AddrOfPinnedObject();
            FFTWwrapperNative.execute_FFTWwrapperB(fftw_wrapperB, (float*)pout.ToPointer(), (float*)pin.ToPointer());
            gcin.Free(); gcout.Free();

            return DataOut;

        }

        /// <summary>
        /// Uses the same backward object as ExecuteFB but a different native entry point, and sizes
        /// the output at two floats per point like ExecuteFF.
        /// </summary>
        public unsafe float[] ExecuteFB_C2C(float[] dataIn)
        {
            float[] DataOut = new float[_count * _len * 2];
            GCHandle gcin = GCHandle.Alloc(dataIn, GCHandleType.Pinned);
            GCHandle gcout = GCHandle.Alloc(DataOut, GCHandleType.Pinned);
            IntPtr pin = gcout.AddrOfPinnedObject();
            IntPtr pout = gcin.AddrOfPinnedObject();
            FFTWwrapperNative.execute_FFTWwrapperB_C2C(fftw_wrapperB, (float*)pout.ToPointer(), (float*)pin.ToPointer());
            gcin.Free(); gcout.Free();

            return DataOut;

        }


  //  IDisposable
        protected virtual void Dispose(bool disposing)
        {
            // Dispose(false) releases nothing, so native objects are freed only through an
            // explicit Dispose call.
            if (disposing == true) //release the native wrappers if disposing==true
            {
                Wrapper_Destroy();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Tells the runtime no finalizer work remains for this object once the native objects
            // are gone.
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Double-precision counterpart of FourierSingleCPU with the same constructor, Execute and
    /// Dispose behaviour.
    /// </summary>
    public class FourierDoubleCPU : IDisposable
    {
        protected int _len = 0;
        protected int _count = 0;
        protected unsafe FFTWwrapperDouble1F* fftw_wrapperF;
        protected unsafe FFTWwrapperDouble1B* fftw_wrapperB;

        public unsafe FourierDoubleCPU(int len, int count)
        {
            _len = len;
            _count = count;

            //  Allocate
            fftw_wrapperF = (FFTWwrapperDouble1F*)FFTWwrapperNative.@new(32);
            try
            {
                //  Execute
                if (fftw_wrapperF != (FFTWwrapperDouble1F*)0)
                {
                    // The double-typed make_FFTWwrapperF overload is picked by the pointer type
                    // and builds the forward object in the raw block.
                    fftw_wrapperF = FFTWwrapperNative.make_FFTWwrapperF(fftw_wrapperF, len, count);
                }
                else
                {
                    fftw_wrapperF = (FFTWwrapperDouble1F*)0;
                }
            }
            catch
            {
                FFTWwrapperNative.delete(fftw_wrapperF);
                throw;
            }

            //  Allocate
            fftw_wrapperB = (FFTWwrapperDouble1B*)FFTWwrapperNative.@new(32);
            try
            {
                //  Execute
                if (fftw_wrapperB != (FFTWwrapperDouble1B*)0)
                {
                    fftw_wrapperB = FFTWwrapperNative.make_FFTWwrapperB(fftw_wrapperB, len, count);
                }
                else
                {
                    fftw_wrapperB = (FFTWwrapperDouble1B*)0;
                }
            }
            catch
            {
                // Only the backward block is deleted here; the forward object built above stays
                // owned by the partly built instance.
                FFTWwrapperNative.delete(fftw_wrapperB);
                throw;
            }
        }


        //	Execute wrapper destroy
        private unsafe void Wrapper_Destroy()
        {
            //  Execute
            FFTWwrapperDouble1F* fftwF = this.fftw_wrapperF;
            {
                //  Execute
                if (fftwF != null)
                {
                    // Same destroy-then-null order as the single version, so calling Dispose twice
                    // is harmless.
                    FFTWwrapperNative.FFTWwrapperDouble1F_destroy(fftwF, 1);
                    this.fftw_wrapperF = null;
                }
            }

            //  Execute
            FFTWwrapperDouble1B* fftwB = this.fftw_wrapperB;
            {
                //  Execute
                if (fftwB != null)
                {
                    FFTWwrapperNative.FFTWwrapperDouble1B_destroy(fftwB, 1);
                    this.fftw_wrapperB = null;
                }
            }
        }


        /// <summary>
        /// Output holds two doubles per point, for example len 4 and count 2 give 16 doubles.
        /// </summary>
        public unsafe double[] ExecuteFF(double[] dataIn)
        {
            double[] DataOut = new double[_count * _len * 2];
            GCHandle gcin = GCHandle.Alloc(dataIn, GCHandleType.Pinned);
            GCHandle gcout = GCHandle.Alloc(DataOut, GCHandleType.Pinned);
            IntPtr pin = gcout.AddrOfPinnedObject();
            IntPtr pout = gcin.AddrOfPinnedObject();
            FFTWwrapperNative.execute_FFTWwrapperF(fftw_wrapperF, (double*)pout.ToPointer(), (double*)pin.ToPointer());
            gcin.Free(); gcout.Free();

            return DataOut;

        }

        public unsafe double[] ExecuteFB(double[] dataIn)
        {
            // One double per point, for example len 4 and count 2 give 8 doubles.
            double[] DataOut = new double[_count * _len];
            GCHandle gcin = GCHandle.Alloc(dataIn, GCHandleType.Pinned);
            GCHandle gcout = GCHandle.Alloc(DataOut, GCHandleType.Pinned);
            IntPtr pin = gcout.AddrOfPinnedObject();
            IntPtr pout = gcin.AddrOfPinnedObject();
            FFTWwrapperNative.execute_FFTWwrapperB(fftw_wrapperB, (double*)pout.ToPointer(), (double*)pin.ToPointer());
            gcin.Free(); gcout.Free();

            return DataOut;

        }

        public unsafe double[] ExecuteFB_C2C(double[] dataIn)
        {
            // Same backward object as ExecuteFB, but a separate native call and a doubled output
            // size.
            double[] DataOut = new double[_count * _len * 2];
            GCHandle gcin = GCHandle.Alloc(dataIn, GCHandleType.Pinned);
            GCHandle gcout = GCHandle.Alloc(DataOut, GCHandleType.Pinned);
            IntPtr pin = gcout.AddrOfPinnedObject();
            IntPtr pout = gcin.AddrOfPinnedObject();
            FFTWwrapperNative.execute_FFTWwrapperB_C2C(fftw_wrapperB, (double*)pout.ToPointer(), (double*)pin.ToPointer());
            gcin.Free(); gcout.Free();

            return DataOut;

        }


        //  IDisposable
        protected virtual void Dispose(bool disposing)
        {
            // Overriding classes can extend this path, but with disposing false nothing native is
            // released.
            if (disposing == true) //release the native wrappers if disposing==true
            {
                Wrapper_Destroy();
            }
        }

        public void Dispose()
        {
            // Releases both native objects, then suppresses finalization.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

}
