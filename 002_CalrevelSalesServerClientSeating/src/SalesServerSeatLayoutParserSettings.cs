/*
 * Holds the raw seat plan and area summary strings plus three format flags, fixed at construction,
 * that SalesServerSeatLayoutParser consults while reading those strings.
 */
using Microsoft.VisualBasic;

namespace Calrevel.SalesServer.Client.Seating {
    public class SalesServerSeatLayoutParserSettings {
        private readonly string _salesServerSeatPlanData;
        private readonly string _salesServerAreaSummaryData;
        private readonly bool _dataIncludesSeatNumbers;
        private readonly bool _dataIncludedPriorities;
        private readonly bool _dataIsDifferential;

        /// <summary>
        /// Arguments are not checked here; LoadSeatingLayout later rejects an empty seat plan and
        /// skips the summary when it is null or empty.
        /// </summary>
        public SalesServerSeatLayoutParserSettings(string salesServerSeatPlanData, string salesServerAreaSummaryData, bool dataIncludesSeatNumbers, bool dataIncludedPriorities, bool dataIsDifferential) {
            _salesServerSeatPlanData = salesServerSeatPlanData;
            _salesServerAreaSummaryData = salesServerAreaSummaryData;
            _dataIncludesSeatNumbers = dataIncludesSeatNumbers;
            _dataIncludedPriorities = dataIncludedPriorities;
            _dataIsDifferential = dataIsDifferential;
        }

        /// <summary>
        /// Read only when summary data is present, in which case the summary begins with
        /// differential seat status updates.
        /// </summary>
        public bool DataIsDifferential {
            get { return this._dataIsDifferential; }
        }

        /// <summary>
        /// When true, each area carries an extra sofa-seating flag and each seat a one-digit
        /// priority.
        /// </summary>
        public bool DataIncludedPriorities {
            get { return this._dataIncludedPriorities; }
        }

        /// <summary>
        /// Seat numbers will be right after the row data (ie | | D | 12 005 6Q <== seat number)
        /// actual seat data should always be 10 characters
        /// </summary>
        public bool DataIncludesSeatNumbers {
            get { return this._dataIncludesSeatNumbers; }
        }

        public string SalesServerAreaSummaryData {
            get { return this._salesServerAreaSummaryData; }
        }

        public string SalesServerSeatPlanData {
            get { return this._salesServerSeatPlanData; }
        }
    }
}
