/*
 * Contract for a disposable pool handing out, listing and releasing integer model ids.
 */
using System;
using System.Collections.Generic;

namespace ViewOpenTK
{
    /// <summary>
    /// Пул идентификаторов моделей
    /// </summary>
    public interface IModelIdPool : IDisposable
    {
        IList<int> GetUsedIds();

        int GetId();

        void RemoveId(int id);
    }
}
