/*
 * Pairs an autostart entry with two flags, one for blocking by name and one for blocking by path.
 * BlockLogic stores a list of these as XML.
 */
using StartupLogic;

namespace StartupStarLogic
{
    public class BlockEntry
    {
        private bool blockByName = false;
        private bool blockByPath = false;
        private AutostartEntry blockItem = null;

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor. Both flags start false and
        /// BlockItem starts null.
        /// </summary>
        public BlockEntry()
        {
        }

        public AutostartEntry BlockItem
        {
            get
            {
                return blockItem;
            }
            set
            {
                blockItem = value;
            }
        }

        public bool BlockByName
        {
            get
            {
                return blockByName;
            }
            set
            {
                blockByName = value;
            }
        }

        public bool BlockByPath
        {
            get
            {
                return blockByPath;
            }
            set
            {
                blockByPath = value;
            }
        }
    }
}
