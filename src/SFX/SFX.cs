using System.Security.Cryptography;
using System.Windows.Forms;

namespace SFX
{
    /// <summary>
    /// A value type, so each assignment copies all three fields independently.
    /// </summary>
    public struct filenamer
    {
        public string realfilename;
        public string imposed;
        public int index;
    }

    struct serialff
    {
        public int fileoffset;
        public int folderoffset;
    }

}
