/*
 * Abstract subclass of Simple3DController whose protected constructor only calls the base
 * constructor.
 */
using Simple3DRenderController;

namespace SimpleOpenTK3DDataController
{
    abstract public class OpenTK3DDataController : Simple3DController
    {
        protected OpenTK3DDataController(): base()
        {

        }
    }
}
