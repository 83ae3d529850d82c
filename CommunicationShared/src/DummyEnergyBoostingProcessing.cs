using System;

namespace CommunicationShared
{
    /// <summary>
    /// Тестовый класс обработки метода "Усиление за счет энергии"
    /// </summary>
    public class DummyEnergyBoostingProcessing : IEnergyBoostingProcessing, IDisposable
    {
        /// <summary>
        /// Input is ignored, and Process does not depend on it.
        /// </summary>
        public void SetVectorLength(int vectorLength)
        {
        }

        public void SetADCFrequency(int adcFrequency_Hz)
        {
        }

        /// <summary>
        /// Произвести усиление за счет энергии.
        /// </summary>
        /// <param name="dataA">Входной массив данных A</param>
        /// <param name="dataB">Входной массив данных B</param>
        /// <returns>Выходной массив данных C</returns>
        public short[] Process(short[] dataA, short[] dataB)
        {
            // The output has the length of the shorter input. The sum is taken in int, so it
            // cannot overflow, and it truncates toward zero, e.g. (3 + -6) / 2 = -1.
            int size = Math.Min(dataA.Length, dataB.Length);
            short[] dataC = new short[size];
            for (int i = 0; i < size; i++)
            {
                dataC[i] = (short)((dataA[i] + dataB[i]) / 2);
            }
            return dataC;
        }

        /// <summary>
        /// Освобождение ресурсов.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
