/*
 * Contract for a disposable processor that combines two short arrays into one.
 */
using System;

namespace CommunicationShared
{
    public interface IEnergyBoostingProcessing:IDisposable
    {
        void SetVectorLength(int vectorLength);

        void SetADCFrequency(int adcFrequency_Hz);

        short[] Process(short[] dataA, short[] dataB);
    }
}
