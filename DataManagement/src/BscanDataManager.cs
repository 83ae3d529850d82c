/*
 * Supplies ShotDataManager with B-scan settings: the BSCAN folder name, a crack flag set to false
 * and the B-scan vertical size read from the configuration's calculator.
 */
using System.Collections.Generic;


namespace DataManagement
{
    public class BscanDataManager : ShotDataManager
    {
        public BscanDataManager(ParameterConfig config, string path) : base(config, path)
        {
        }

        public override List<string> GetFolderNamesToSkip()
        {
            // Lists the other eight mode folders that DataFileSystemHelper names, leaving out only
            // BSCAN itself.
            return new List<string> { "ASCAN", "METROLOGY", "CRACK", "MAP", "SELFCHECK", "FLATWAVE", "CHIRP", "LAUS" };
        }

        protected override bool IsCrack
        {
            get { return false; }
        }

        protected override int ShotDimY_pt
        {
            get { return _config.Calculator.BscanDimY_pt; }
        }

        protected override string ModeFolderName
        {
            get { return "BSCAN"; }
        }
    }
}
