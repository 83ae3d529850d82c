/*
 * Exposes the color table of a 2D renderer layer, letting callers read or replace it, or change
 * only its minimum or maximum bound.
 */
using ColorTables;
using DataViewControlLayering;

namespace VisualisationControlBase
{
    public abstract class Renderer2DControlController : RendererBasedControlController
    {
        private IRenderer2DLayer DataRendererLayer
        {
            get
            {
                // Throws when the renderer layer is not a 2D layer; this includes a null layer,
                // since the is test is false for null.
                if( !( _RendererLayer is IRenderer2DLayer ) )
                {
                    throw new System.ArgumentException( "Wrong layer type" );
                }
                return _RendererLayer as IRenderer2DLayer;
            }
        }

        public ColorTable ColorTable
        {
            get
            {
                return DataRendererLayer.ColorTable;
            }
            set
            {
                DataRendererLayer.ColorTable = value;
            }
        }

        public ushort ColorTableMaxValue
        {
            set
            {
                // The table is read, one bound is changed, and the whole table is assigned back
                // through the layer's setter.
                var ct = DataRendererLayer.ColorTable;
                ct.maxValue = value;
                DataRendererLayer.ColorTable = ct;
            }
        }

        public ushort ColorTableMinValue
        {
            set
            {
                var ct = DataRendererLayer.ColorTable;
                ct.minValue = value;
                DataRendererLayer.ColorTable = ct;
            }
        }
    }
}
