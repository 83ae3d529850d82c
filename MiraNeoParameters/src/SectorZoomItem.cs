/*
 * A sector zoom setting held as an index into a table of window heights in millimetres; the width
 * is the height times ApplicationConstants.SECTOR_RATIO_PT. The constructor uses
 * E_BOOSTING_SECTOR_HEIGHT_RANGES_MM when bEBoosting is true and SECTOR_HEIGHT_RANGES_MM
 * otherwise. It starts at index 3, which SetDefaultValue also restores, so either table needs at
 * least four entries.
 */
using GuiTranslation.Languages;
using System.Globalization;

namespace MiraNeoParameters
{
    public class SectorZoomItem : ParameterItem
    {
        public float[] SECTOR_HEIGHT_RANGES_MM;

        public SectorZoomItem( bool bEBoosting )
        {
            SECTOR_HEIGHT_RANGES_MM = bEBoosting ? ApplicationConstants.E_BOOSTING_SECTOR_HEIGHT_RANGES_MM : ApplicationConstants.SECTOR_HEIGHT_RANGES_MM;

            _zoomInd = 3; 
        }

        protected int _zoomInd;

        public int ZoomFactor => _zoomInd;
        public float WindowHeight_mm => SECTOR_HEIGHT_RANGES_MM[ _zoomInd ];
        public float WindowWidth_mm => WindowHeight_mm * ApplicationConstants.SECTOR_RATIO_PT;

        /// <summary>
        /// These string forms use the invariant culture, unlike ToString, which formats with the
        /// current culture.
        /// </summary>
        public string WindowWidth_mm_str => WindowWidth_mm.ToString( "F1", CultureInfo.InvariantCulture );
        public string WindowHeight_mm_str => WindowHeight_mm.ToString( "F1", CultureInfo.InvariantCulture );

        public override string Name => GuiResource.Zoom;
        public override string Unit => GuiResource.mm;
        public override bool IsImageRepresentation => false;
        public override bool IsStringRepresentation => true;

        public override string ToString()
        {
            return WindowHeight_mm.ToString( "F0" );
        }

        public override void TryToDecrement()
        {
            if( _zoomInd == 0 )
                return;

            _zoomInd--;
            OnParameterChanged();
        }

        /// <summary>
        /// Stepping stays within the table: decrement stops at 0, and increment stops at the last
        /// index.
        /// </summary>
        public override void TryToIncrement()
        {
            if( _zoomInd == SECTOR_HEIGHT_RANGES_MM.Length - 1 )
                return;

            _zoomInd++;
            OnParameterChanged();
        }

        public override void TryToSetNewValue( string strValue )
        {
        }

        /// <summary>
        /// There is no range check here, so an index outside the table makes WindowHeight_mm throw
        /// when it is read.
        /// </summary>
        public void SetNewValue( int zoomFactor )
        {
            if( _zoomInd == zoomFactor )
                return;

            _zoomInd = zoomFactor;
            OnParameterChanged();
        }

        public override void SetDefaultValue()
        {
            SetNewValue( 3 );
        }
    }
}
