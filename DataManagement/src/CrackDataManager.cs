/*
 * Supplies ShotDataManager with crack-mode settings: the CRACK folder name, a crack flag set to
 * true and the crack vertical size read from the configuration's calculator.
 */
using System.Collections.Generic;

namespace DataManagement
{
    public class CrackDataManager : ShotDataManager
    {
        public CrackDataManager(ParameterConfig config, string path) : base(config, path)
        {
        }

        public override List<string> GetFolderNamesToSkip()
        {
            // Same skip list as the B-scan manager, except that CRACK is swapped for BSCAN.
            return new List<string> { "ASCAN", "METROLOGY", "BSCAN", "MAP", "SELFCHECK", "FLATWAVE", "CHIRP", "LAUS" };
        }

        protected override bool IsCrack
        {
            get { return true; }
        }

        protected override int ShotDimY_pt
        {
            get { return _config.Calculator.CrackDimY_pt; }
        }

        protected override string ModeFolderName
        {
            get { return "CRACK"; }
        }
    }
}
