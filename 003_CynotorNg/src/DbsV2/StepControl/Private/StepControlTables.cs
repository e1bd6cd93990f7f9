/*
 * Builds the fully qualified names of the step control tables for one scheme by appending fixed
 * suffixes. For example, scheme "APP" gives "APP.STEPCONTROL" and "APP.STEPCONTROL_HISTORY". All
 * values are set once in the constructor and the setters are private, so the object never changes
 * afterwards. One instance is created per StepControlInstance and shared with its search,
 * synchronize and crash protection tasks. The scheme is not validated: a null scheme concatenates
 * as empty text, giving ".STEPCONTROL".
 */
using System;

namespace Cynotor.Ng.DbsV2.StepControl.Private
{
    class StepControlTables
    {
        public StepControlTables(String tableScheme)
        {
            this.TableScheme = tableScheme;

            this.ControlTableName = tableScheme + ".STEPCONTROL";
            this.HistoryTableName = tableScheme + ".STEPCONTROL_HISTORY";
            this.HashToStepTableName = tableScheme + ".STEPCONTROL_HASHTOSTEP";
            this.CrashedStepTableName = tableScheme + ".STEPCONTROL_CRASHED";
            this.StepSetIdToNameTableName = tableScheme + ".STEPCONTROL_STEPSETIDTONAME";
            this.SubStepTableName = tableScheme + ".STEPCONTROL_SUBSTEPS";
            this.StepSetIdHashTableName = tableScheme + ".STEPCONTROL_STEPSETIDHASH";
            this.StepControlUnique = tableScheme + ".STEPCONTROL_UNIQUE";
            this.StepControlPassive = tableScheme + ".STEPCONTROL_PASSIVE";
        }

        /// <summary>
        /// The raw scheme as given, kept without a suffix.
        /// </summary>
        public String TableScheme
        {
            get;
            private set;
        }
        public String ControlTableName
        {
            get;
            private set;
        }

        public String HistoryTableName
        {
            get;
            private set;
        }
        public String HashToStepTableName
        {
            get;
            private set;
        }
        public String StepSetIdToNameTableName
        {
            get;
            private set;
        }

        public String CrashedStepTableName
        {
            get;
            private set;
        }
        public String SubStepTableName
        {
            get;
            private set;
        }

        public String StepSetIdHashTableName
        {
            get;
            private set;
        }

        public String StepControlUnique
        {
            get;
            private set;
        }

        public String StepControlPassive
        {
            get;
            private set;
        }
    }
}
