using System;
using System.Collections.Generic;
using System.Linq;
using visSeatingData;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Text;
using System.Runtime.CompilerServices;

namespace Calrevel.SalesServer.Client.Seating {
    public class SalesServerSeatLayoutParser {
        private const char VssDelim = '|';
        private readonly SalesServerSeatLayoutParserSettings _settings;
        private Theatre _seatDataModel;
        private bool _isLayoutData;
        private DelimitedStringReader _delimitedStringReader;
        private int _totalNumberOfAreas;
        private int _totalNumberOfRowsInVssData;

        /// <summary>
        /// Completes the seats data based on the given data.  The given seats data will be converted into their
        /// respective seats based on the seats within the theater.  Then it will store or update the details within the given theater.
        /// </summary>
        public SalesServerSeatLayoutParser(SalesServerSeatLayoutParserSettings settings) {
            _settings = settings;
        }

        /// <summary>
        /// Output is "|count|cat|area|row|col|cat|area|row|col|...|", with row and column made
        /// 1-based. Example: one seat at row index 2, column index 4 gives "|1|CAT|3|3|5|" for
        /// category CAT in area 3.
        /// </summary>
        public string GetSelectedSeatsString() {
            int totalSelectedSeats = 0;

            StringBuilder areaData = new StringBuilder();

            foreach (AreaCategory category in _seatDataModel.AreaCategories.Values)
            {
                totalSelectedSeats += category.SelectedSeats.Count;
                foreach (Seat seat in category.SelectedSeats)
                {
                    areaData.Append(VssDelim);
                    areaData.Append(category.AreaCategoryCode);
                    areaData.Append(VssDelim);
                    areaData.Append(seat.Area.AreaNumber);
                    areaData.Append(VssDelim);
                    areaData.Append(seat.RowIndex + 1);
                    areaData.Append(VssDelim);
                    areaData.Append(seat.ColumnIndex + 1);
                }
            }

            // With nothing selected the result is the single string "|".
            areaData.Append(VssDelim);
            //Only write the VssDelim and TotalSelectedSeats if there are seats selected.
            //This is important when parsing the seats on the Sales Server side
            if (totalSelectedSeats > 0)
            {
                // The count is inserted ahead of the seat data at the end because it is only known
                // after every category has been walked.
                areaData.Insert(0, totalSelectedSeats);
                areaData.Insert(0, VssDelim);
            }

            return areaData.ToString();
        }

        /// <summary>
        /// Uses the values returned from VSS CLIENT aspx file to load the seating layout (based on format defined in
        /// forum topic "Advanced Sales" >> "VSS Plan details data format"
        /// 
        /// Get Seat Plan Data (and Reset Availability) (methods BeforeShow and RedrawSeatPlan) 
        /// "-1|1" & "|" & NumberOfAreas & "|" & TotalNumberOfRows + "|" & SeatPlan.SeatLayout & Swaps (unless differential blah blah blah (see original code for this), then "")
        /// Get Seat Plan Data (and Reset Availability) (methods BeforeShow and RedrawSeatPlan) 
        /// "1" & "|" & NumberOfAreas & "|" & TotalNumberOfRows + "|" & SeatPlan.SeatLayout & swaps (unless differential blah blah blah (see original code for this), then "")
        /// <====== implicitly, none of the rows can ever have an arearowno (the number of row parts) greater than 1
        /// 
        /// Get Area Category Summary (Part 2) (NumberOfAreaCategories is always 1, as far as i can tell)
        /// NumberOfAreaCategories & "||" & AreaCategorySalesLimits (2 row parts per area category, and 1 area category seems to be the norm)
        /// Get Area Category Summary
        /// NumberOfAreaCategories & "~" & TotalSelected & "~" & TotalAvailable & "||" & AreaCategorySummaryData (4 row parts per area category, and 1 area category seems to be the norm)
        /// </summary>
        public Theatre LoadSeatingLayout() {
            // Fails early because DetermineDataType indexes into the split text and would
            // otherwise throw an index error.
            if (String.IsNullOrEmpty(_settings.SalesServerSeatPlanData)) {
                throw new Exception("Seat plan data cannot be empty.");
            }
            // Must run before any model object is created, since it decides whether the bounded
            // theatre and sized area types are used.
            this.DetermineDataType();

            if (_isLayoutData) {
                _seatDataModel = new TheatreWithBounds();
            } else {
                _seatDataModel = new Theatre();
            }

            _delimitedStringReader = new DelimitedStringReader(_settings.SalesServerSeatPlanData, VssDelim);
            ReadSeatPlanData(); //the seat plan is always returned by the vss client

            // The summary reader is separate, so the seat plan text must be fully consumed first;
            // the summary adds allocation counts to categories that the plan has already created.
            if (!String.IsNullOrEmpty(_settings.SalesServerAreaSummaryData)) {
                _delimitedStringReader = new DelimitedStringReader(_settings.SalesServerAreaSummaryData, VssDelim);
                ReadAreaCategorySummary(); //this method is only called if the area category summary is available
            }

            return _seatDataModel;
        }

        /// <summary>
        /// Tells layout data from plain sales data by whether a fixed field holds a number; field 5
        /// being "0" moves the tested field from 7 to 15. Plan text with fewer fields than these
        /// indexes throws IndexOutOfRangeException.
        /// </summary>
        private void DetermineDataType()
        {
            string[] tempArry = _settings.SalesServerSeatPlanData.Split(VssDelim);
            if (tempArry[5] == "0")
            {
                _isLayoutData = !Information.IsNumeric(tempArry[15]);
            }
            else
            {
                _isLayoutData = !Information.IsNumeric(tempArry[7]);
            }
        }

        //Right now we are only supporting the 2 types of data that are returned by
        //the Sales Server.
        private void ReadSeatPlanData() {
            ReadHeader();

            // Areas are read strictly in sequence because each area's header supplies the row
            // count used by the loop below it.
            for (int i = 1; i <= _totalNumberOfAreas; i++) {
                Area area = ReadArea();
                _seatDataModel.Areas.Add(area);

                for (int j = 1; j <= _totalNumberOfRowsInVssData; j++) {
                    ReadRowAndSeats(area);
                }

                if (_isLayoutData) {
                    ReadSeatGroups(area);
                } else if (_settings.DataIncludedPriorities && area.HasSofaSeatingEnabled) {
                    //if a sales server we need to use the priorities provided to build seat groups
                    CreateSeatGroups(area);
                }
            }
        }

        /// <summary>
        /// The differential block comes first in the summary text; each row entry holds an area
        /// number, a chunk count, then chunks of a row number followed by 3-character seat updates
        /// (2 hex digits of seat position plus 1 status digit).
        /// </summary>
        private void ReadDifferentialData() {
            if (!_settings.DataIsDifferential) {
                return;
            }

            int intNumberOfRowsReturnedInDifferential = Conversions.ToInteger(_delimitedStringReader.ReadNextDelimitedChunk());
            for (int i = 1; i <= intNumberOfRowsReturnedInDifferential; i++) {
                // Entries after the first are preceded by a separator that ReadNextDelimitedChunk
                // did not consume, because the seat loop stops on the '|' instead of reading past
                // it.
                if (i > 1) {
                    _delimitedStringReader.Skip(1);
                }

                int intAreaNumber = Conversions.ToInteger(_delimitedStringReader.ReadNextDelimitedChunk());
                int intNumberOfChunks = Conversions.ToInteger(_delimitedStringReader.ReadNextDelimitedChunk());
                for (int j = 1; j <= intNumberOfChunks; j++) {
                    if (j > 1) {
                        _delimitedStringReader.Skip(1);
                    }

                    int intRow = Conversions.ToInteger(_delimitedStringReader.ReadNextDelimitedChunk());
                    // First throws InvalidOperationException if the differential names an area
                    // absent from the seat plan.
                    Area thisArea = _seatDataModel.Areas.First(a => a.AreaNumber == intAreaNumber);
                    while (_delimitedStringReader.HasMoreDataInChunk()) {
                        int intSeat = Convert.ToInt32(_delimitedStringReader.Read(2), 16);
                        Seat theseats = thisArea.get_Seats(intRow - 1, intSeat - 1);
                        // Status codes not listed here, such as 2, leave the existing seat status
                        // unchanged.
                        switch (Conversions.ToInteger(_delimitedStringReader.Read(1))) {
                            case 0:
                                theseats.Status = SeatStatus.Vacant;
                                break;
                            case 1:
                                theseats.Status = SeatStatus.Blocked;
                                break;
                            case 3:
                                theseats.Status = SeatStatus.Damaged;
                                break;
                            case 4:
                                theseats.Status = SeatStatus.Restricted;
                                break;
                            case 5:
                                theseats.Status = SeatStatus.Allocated;
                                thisArea.AreaCategory.SeatsToAllocate += 1;
                                break;
                            case 6:
                                theseats.Status = SeatStatus.Sold;
                                break;
                            case 7:
                                theseats.Status = SeatStatus.Allocated;
                                thisArea.AreaCategory.SeatsToAllocate += 1;
                                break;
                            case 8:
                                theseats.Status = SeatStatus.Aisle;
                                break;
                            case 9:
                                theseats.Status = SeatStatus.NoSeatReserved;
                                break;
                        }
                    }
                }
            }
            // Steps over the separator closing the last differential row so the category summary
            // starts in sync.
            if (intNumberOfRowsReturnedInDifferential > 0) {
                _delimitedStringReader.Skip(1);
            }

        }

        /// <summary>
        /// Groups runs of adjacent seats that share a priority; a missing seat or a change of
        /// priority ends a run, aisle seats are left out, and runs of a single seat are not
        /// grouped.
        /// </summary>
        private void CreateSeatGroups(Area area) {
            foreach (Row row in area.Rows) {
                List<Seat> seats = new List<Seat>();
                // int.MaxValue marks "no current run", so the first real seat always starts a new
                // one.
                int priorityNumber = int.MaxValue;
                for (int indx = 0; indx <= row.Seats.Length - 1; indx++) {
                    Seat seat = row.get_Seats(indx);
                    if (seat == null || seat.Priority != priorityNumber) {
                        //if last priority has enough seats create a group
                        if (seats.Count > 1) {
                            CreateGroup(seats);
                        }

                        //end of group clear seats
                        seats.Clear();

                        //if no seat the continue
                        if (seat == null) {
                            priorityNumber = int.MaxValue;
                            continue;
                        }

                        //update to new priority
                        priorityNumber = seat.Priority;
                    }

                    //make sure the seat isn't a walkway before adding
                    if (seat.Status != SeatStatus.Aisle) {
                        seats.Add(seat);
                    }
                }

                //build last group after loop ends
                if (seats.Count > 1) {
                    CreateGroup(seats);
                }
            }
        }

        /// <summary>
        /// Every seat gets its own SeatGroup instance holding all members; the first seat is marked
        /// 'S', the last 'E' and the rest 'M'. Callers pass at least two seats, so the start and
        /// end markers never land on the same seat.
        /// </summary>
        private void CreateGroup(List<Seat> seats) {
            foreach (Seat seat in seats) {
                seat.Group = new SeatGroup();
                seat.Group.AddRange(seats);
                seat.GroupType = 'M';
            }

            //update group start and end
            seats[0].GroupType = 'S';
            seats[seats.Count - 1].GroupType = 'E';
        }

        private void ReadHeader() {
            if (_isLayoutData) {  //NOTE: In Client vs scr screen start and width factors are swapped

                ((TheatreWithBounds)_seatDataModel).ScreenStart = _delimitedStringReader.ReadNextDelimitedChunkAsDecimal();   //ScreenStart
                ((TheatreWithBounds)_seatDataModel).ScreenWidth = _delimitedStringReader.ReadNextDelimitedChunkAsDecimal();    //ScreenWidth
                ((TheatreWithBounds)_seatDataModel).BoundaryLeft = _delimitedStringReader.ReadNextDelimitedChunkAsDecimal();   //Boundary Left
                ((TheatreWithBounds)_seatDataModel).BoundaryTop = _delimitedStringReader.ReadNextDelimitedChunkAsDecimal();     //Boundary Top
                ((TheatreWithBounds)_seatDataModel).BoundaryRight = _delimitedStringReader.ReadNextDelimitedChunkAsDecimal();   //Boundary Right

                int controlChunksToRead = Convert.ToInt32(_delimitedStringReader.ReadNextDelimitedChunkAsDecimal());  //number of seatgroup types
                for (int i = 1; i <= controlChunksToRead; i++) {
                    ReadSeatGroupType();
                }
            } else {
                _delimitedStringReader.ReadNextDelimitedChunk();    //blank
                // The chunks are only read to keep the following positions aligned.
                _delimitedStringReader.ReadNextDelimitedChunk();    //Need to read and discard these chunks even though they are always
                _delimitedStringReader.ReadNextDelimitedChunk();    //blank, zero, blank, because without them all positions following
                //are not synced
            }
            // Read last, so the area count follows the seat group types in layout data and the
            // three discarded chunks otherwise.
            _totalNumberOfAreas = Convert.ToInt32(_delimitedStringReader.ReadNextDelimitedChunkAsDecimal());    //Number of Areas
        }

        private void ReadSeatGroupType() {
            // Values are read only to advance past each key and description pair.
            string key = _delimitedStringReader.ReadNextDelimitedChunk();
            string desc = _delimitedStringReader.ReadNextDelimitedChunk();
        }

        /// <summary>
        /// Retuns a new Area instance, propertly initialized for the layout data
        /// </summary>
        private Area ReadArea() {
            Area area;
            if (_isLayoutData) {
                area = new AreaWithSize();
            } else {
                area = new Area();
            }

            area.AreaNumber = Convert.ToInt32(_delimitedStringReader.ReadNextDelimitedChunkAsDecimal());
            area.AreaCategoryCode = _delimitedStringReader.ReadNextDelimitedChunk();
            if (_isLayoutData) {
                area.Top = Convert.ToSingle(_delimitedStringReader.ReadNextDelimitedChunkAsDecimal());
                area.Left = Convert.ToSingle(_delimitedStringReader.ReadNextDelimitedChunkAsDecimal());
                ((AreaWithSize)area).Width = Convert.ToSingle(_delimitedStringReader.ReadNextDelimitedChunkAsDecimal());
                ((AreaWithSize)area).Height = Convert.ToSingle(_delimitedStringReader.ReadNextDelimitedChunkAsDecimal());
                area.RowCount = Convert.ToInt32(_delimitedStringReader.ReadNextDelimitedChunkAsDecimal());
                area.ColumnCount = Convert.ToInt32(_delimitedStringReader.ReadNextDelimitedChunkAsDecimal());
                area.IsAllocatedSeating = _delimitedStringReader.ReadNextDelimitedChunk() == "Y";
                area.AreaDescription = _delimitedStringReader.ReadNextDelimitedChunk();
                area.AreaDescriptionAlt = _delimitedStringReader.ReadNextDelimitedChunk();
                // Sets the row count used by the loop for this area only; it is overwritten when
                // the next area is read.
                _totalNumberOfRowsInVssData = Convert.ToInt32(_delimitedStringReader.ReadNextDelimitedChunkAsDecimal());
            } else {
                int seatingIndex = Convert.ToInt32(_delimitedStringReader.ReadNextDelimitedChunkAsDecimal());
                int reservedIndex = Convert.ToInt32(_delimitedStringReader.ReadNextDelimitedChunkAsDecimal());
                area.IsAllocatedSeating = _delimitedStringReader.ReadNextDelimitedChunk() == "Y";
                if (_settings.DataIncludedPriorities) {
                    area.HasSofaSeatingEnabled = _delimitedStringReader.ReadNextDelimitedChunk() == "Y";
                }
                area.AreaDescription = _delimitedStringReader.ReadNextDelimitedChunk();
                area.AreaDescriptionAlt = _delimitedStringReader.ReadNextDelimitedChunk();
                _totalNumberOfRowsInVssData = Convert.ToInt32(_delimitedStringReader.ReadNextDelimitedChunkAsDecimal());
                // Starts with the header row count; ReadRowAndSeats may enlarge it if a higher row
                // number appears.
                area.RowCount = _totalNumberOfRowsInVssData;
            }
            return area;
        }

        private void ReadRowAndSeats(Area area) {
            int intRowNumber = Convert.ToInt32(_delimitedStringReader.ReadNextDelimitedChunkAsDecimal());
            // In sales data rows grow on demand; layout data is expected to declare enough rows in
            // RowCount.
            if (!_isLayoutData && intRowNumber > area.Rows.Count) {
                area.RowCount = intRowNumber;
            }
            area.Rows[intRowNumber - 1].PhysicalName = _delimitedStringReader.ReadNextDelimitedChunk();

            while (_delimitedStringReader.HasMoreDataInChunk()) {
                ReadSeatChunk(area, intRowNumber);
            }
            // Skips the '|' that ended the seat chunk.
            _delimitedStringReader.Skip(1);
        }

        /// <summary>
        /// Seat fields are fixed width with no separators. Layout data uses a 2-hex-digit position;
        /// sales data uses a 2-character base-62 position followed by 2 group and 2 swap
        /// characters. Optional 5-character seat ids and a 1-digit priority shift every field after
        /// them.
        /// </summary>
        private void ReadSeatChunk(Area area, int rowNumber) {
            bool blnInvalid = false;
            int position = 0;
            Seat seat = new Seat();

            if (_isLayoutData) {
                position = Convert.ToInt32(_delimitedStringReader.Read(2), 16); //position (left) in seats layout
            }

            if (_settings.DataIncludesSeatNumbers) {
                seat.Id = _delimitedStringReader.Read(5).Trim();  //seat id
            }

            if (!_isLayoutData) {
                position = DecodeBase62(_delimitedStringReader.Read(2)); //position (left) in seats layout
                // Column count grows to the highest 1-based position seen, e.g. "0A" decodes to 10
                // and allows at least ten columns.
                area.ColumnCount = Math.Max(position, area.ColumnCount);

                //User Defined Seat Group (skipped for now)
                _delimitedStringReader.Read(2);

                //Swap Code (skipped for now)
                _delimitedStringReader.Read(2);
            }


            switch (Conversions.ToInteger(_delimitedStringReader.Read(1))) {
                case 0:
                    seat.Status = SeatStatus.Vacant;
                    break;
                case 1:
                    seat.Status = SeatStatus.Blocked;
                    break;
                case 3:
                    seat.Status = SeatStatus.Damaged;
                    break;
                case 4:
                    seat.Status = SeatStatus.Restricted;
                    break;
                case 5:
                    seat.Status = SeatStatus.Allocated;
                    area.AreaCategory.SeatsToAllocate += 1;
                    break;
                case 6:
                    seat.Status = SeatStatus.Sold;
                    break;
                case 7:
                    seat.Status = SeatStatus.Allocated;
                    area.AreaCategory.SeatsToAllocate += 1;
                    break;
                case 8:
                    seat.Status = SeatStatus.Aisle;
                    break;
                case 9:
                    seat.Status = SeatStatus.NoSeatReserved;
                    break;
                default:
                    blnInvalid = true;
                    break;
            }

            // Read even for invalid seats so that the next seat chunk stays aligned.
            if (_settings.DataIncludedPriorities) {
                seat.Priority = Conversions.ToInteger(_delimitedStringReader.Read(1));
            }

            // A seat with an unknown status code is dropped, leaving its slot empty, which
            // CreateSeatGroups treats as a break between runs.
            if (!blnInvalid) {
                area.set_Seats(rowNumber - 1, position - 1, seat);
            }
        }

        private void ReadSeatGroups(Area Area) {
            int intNumberOfSeatGroups = Convert.ToInt32(_delimitedStringReader.ReadNextDelimitedChunkAsDecimal());
            for (int i = 1; i <= intNumberOfSeatGroups; i++) {
                SeatGroup sg = new SeatGroup();
                while (_delimitedStringReader.HasMoreDataInChunk()) {
                    ReadSeatGroupChunk(sg, Area);
                }
                _delimitedStringReader.Skip(1);
            }
        }

        /// <summary>
        /// Each member is 5 characters: 2 hex digits of row, 2 of seat (both 1-based), then the
        /// group type character. Members pointing at empty slots are skipped.
        /// </summary>
        private void ReadSeatGroupChunk(SeatGroup group, Area area) {
            int intRow = Convert.ToInt32(_delimitedStringReader.Read(2), 16);
            int intSeat = Convert.ToInt32(_delimitedStringReader.Read(2), 16);
            char type = Conversions.ToChar(_delimitedStringReader.Read(1));
            Seat seat = area.get_Seats(intRow - 1, intSeat - 1);
            if (seat == null) {
                return;
            }
            group.Add(seat);
            seat.Group = group;
            seat.GroupType = type;
        }

        private void ReadAreaCategorySummary() {
            ReadDifferentialData();

            // Pairs of category code and extra seat count repeat until the chunk ends. A code
            // missing from AreaCategories throws KeyNotFoundException, but only when its count is
            // above zero.
            do {
                string ac = _delimitedStringReader.ReadNextDelimitedChunk();
                int counttoAdd = Convert.ToInt32(_delimitedStringReader.ReadNextDelimitedChunkAsDecimal());
                if (counttoAdd > 0) {
                    AreaCategory areaCate = _seatDataModel.AreaCategories[ac];
                    areaCate.SeatsToAllocate += counttoAdd;
                }
            } while (_delimitedStringReader.HasMoreDataInChunk());
        }

        /// <summary>
        /// Most significant digit first, case-sensitive: "1A" gives 1*62 + 10 = 72. Characters
        /// outside the digit set count as -1.
        /// </summary>
        private int DecodeBase62(string input) {
            const string digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            int rtn = 0;
            for (int i = 0; i < input.Length; i++) {
                rtn += (int)Math.Round(digits.IndexOf(input[i]) *
                                       Math.Pow(digits.Length, input.Length - (i + 1)));
            }
            return rtn;
        }
    }
}
