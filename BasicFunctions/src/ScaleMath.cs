/*
 * Multiplies the first _iSize entries of a float array in place by one factor.
 */
namespace BasicFunctions
{
    public class ScaleMath{
        protected int _iSize;

        public ScaleMath(int iSize)
        {
            _iSize = iSize;
        }
      
        /// <summary>
        /// signals must hold at least as many entries as the size given to the constructor.
        /// </summary>
        public void Process(float[] signals, float scale )
        {
            for (int i = 0; i < _iSize; ++i)
            {
                signals[i] = signals[i] * scale;
            }
        }
    }
}
