/*
 * Hands out integer model ids and tracks which ones are in use. Both pools share one interface and
 * guard all state with a private lock. ModelIdPoolReuse gives released ids out again before it
 * mints new ones. ModelIdPoolIncrement only ever counts upward. Dispose empties either pool and
 * restarts numbering at 0.
 */
using System.Collections.Generic;
using System.Linq;

namespace ViewOpenTK
{
    public class ModelIdPoolReuse : IModelIdPool
    {
        /// <summary>
        /// Maps each in-use id to itself; it is used only for its keys.
        /// </summary>
        private Dictionary<int, int> InUse = new Dictionary<int, int>();
        /// <summary>
        /// Released ids wait here in release order, and GetId takes them first-in first-out.
        /// </summary>
        private IList<int> Free = new List<int>();
        /// <summary>
        /// The next never-issued id, which is one past the highest id ever minted.
        /// </summary>
        private int LastMax = 0;
        private object _Lock = new object();

        public IList<int> GetUsedIds()
        {
            lock (_Lock)
            {
                return InUse.Select(pair => pair.Key).ToList();
            }
        }

        public int GetId()
        {
            //Returns newly assigned id
            int id;

            lock (_Lock)
            {
                // After ids 0, 1 and 2 are issued and 1 is removed, the next call returns 1, and
                // the call after that mints 3.
                if (Free.Count > 0)
                {
                    id = Free[0];
                    Free.RemoveAt(0);
                    InUse.Add(id, id);
                }
                else
                {
                    // Dictionary.Add throws if the key exists, but LastMax is never already
                    // present, because it only grows.
                    InUse.Add(LastMax, LastMax);
                    id = LastMax;
                    LastMax += 1;
                }
            }

            return id;
        }

        public void RemoveId(int id)
        {
            //Removes the id from the collection of used ids, so that the id can be used again
            lock (_Lock)
            {
                // Unknown or already-released ids are ignored, so one id cannot be queued twice in
                // Free.
                if (InUse.ContainsKey(id))
                {
                    InUse.Remove(id);
                    Free.Add(id);
                }
            }
        }

        public void Dispose()
        {
            lock (_Lock)
            {
                InUse.Clear();
                Free.Clear();
                LastMax = 0;
            }
        }
    }

    /// <summary>
    /// Ids are never handed out again: a removed id is only dropped from _Used, and _LastUnused
    /// keeps rising until Dispose.
    /// </summary>
    public class ModelIdPoolIncrement : IModelIdPool
    {
        private List<int> _Used = new List<int>();
        private object _Lock = new object();
        private int _LastUnused;

        public void Dispose()
        {
            lock (_Lock)
            {
                _LastUnused = 0;
                _Used.Clear();
            }
        }

        public int GetId()
        {
            int id;

            lock (_Lock)
            {
                _Used.Add(_LastUnused);
                id = _LastUnused;
                _LastUnused = _LastUnused + 1;
            }
            return id;
        }

        public IList<int> GetUsedIds()
        {
            lock(_Lock)
            {
                // Returns the pool's own list rather than a snapshot, so callers see later changes
                // made by GetId and RemoveId.
                return _Used;
            }
        }

        public void RemoveId(int id)
        {
            lock(_Lock)
            {
                _Used.Remove(id);
            }
        }
    }
}
