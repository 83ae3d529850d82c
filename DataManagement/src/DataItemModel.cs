using System;
using MiraNeoParameters;
using MiraNeoGuiBasic;

namespace DataManagement
{
    /// <summary>
    /// basic measurement class D to store basic metadata ofthe measurements and refer to it
    /// </summary>
    public class DataItemModel : IDataItemModel
    {
        /// <summary>
        /// map data item ID - ID der Karte
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Name of the data name - name der Messung
        /// </summary>
        public string DataName { get; set; }

        /// <summary>
        /// measurement datetime
        /// </summary>
        public DateTime DateTime { get; set; }

        /// <summary>
        /// is this item autosaved?
        /// </summary>
        public bool IsAutoSaved { get; set; }


        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="id"></param>
        /// <param name="dataName"></param>
        /// <param name="dateTime"></param>
        public DataItemModel(int id, string dataName, DateTime dateTime)
        {
            ID = id;
            DataName = dataName;
            DateTime = dateTime;
            // New items are never autosaved; CreateTempMeasurementFolder sets the flag afterwards.
            IsAutoSaved = false;
        }
    }
}
