/*
 * Abstract saver that adds a per-object SaveData entry point to BaseDataSaver's file writing.
 */
namespace DataFileOperations
{
    public abstract class IndexedDataSaver<T> : BaseDataSaver
    {
        public abstract void SaveData(T obj);

        protected IndexedDataSaver(string rootDirectoryToSave) : base(rootDirectoryToSave)
        {
        }
    }
}
