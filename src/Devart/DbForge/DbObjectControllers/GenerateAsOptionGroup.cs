/*
 * Defines an OptionGroup subclass holding eleven boolean switches, each marked [Persistent];
 * UseDelimiter starts false and the rest start true.
 */
using System.Windows.Forms;
using Devart.Shell;
using Devart.Shell.Common;
using Devart.Shell.Common.OptionGroup;

namespace Devart.DbForge.DbObjectControllers
{
    public class GenerateAsOptionGroup : OptionGroup
    {
        /// <summary>
        /// UseDelimiter is the only field here that starts false.
        /// </summary>
        [Persistent]
        public bool UseDelimiter = false;
        [Persistent]
        public bool IgnoreIndexes = true;
        [Persistent]
        public bool IgnoreStatistics = true;
        [Persistent]
        public bool IgnoreFullTextSearch = true;
        [Persistent]
        public bool IgnoreDMLTriggers = true;
        [Persistent]
        public bool IncludeIfExists = true;
        [Persistent]
        public bool IncludeIfNotExists = true;
        [Persistent]
        public bool UseSchemaNamePrefix = true;
        [Persistent]
        public bool UseDatabaseNamePrefix = true;
        [Persistent]
        public bool IncludeBodies = true;
        [Persistent]
        public bool UseCreateOrReplace = true;

        /// <summary>
        /// The constructor body is empty because the starting values come from the field
        /// initializers, which run before it.
        /// </summary>
        public GenerateAsOptionGroup()
        {
        }
    }
}
