namespace CommunicationShared
{
    public partial class CircularQueue<T>
    {
        /// <summary>
        /// Должен вызываться в синхронизированных ограничениях. True when the stored elements from
        /// index (wrapped around the buffer) on equal pattern; false when fewer are stored.
        /// </summary>
        private bool IsStartsWith(T[] pattern, int index)
        {
            int offset = (index - _Begin + _Data.Length) % _Data.Length;
            if (offset + pattern.Length > Used())
            {
                return false;
            }
            for (int i = 0; i < pattern.Length; i++)
            {
                if (!Equals(_Data[(index + i) % _Data.Length], pattern[i]))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
