/*
 * Tests for SalesServerSeatLayoutParser, which turns seat-plan strings into a Theatre of areas,
 * rows and seats. Each test builds a parser through the Parser helper, whose optional flags turn
 * on seat numbers, priorities for sofa grouping, or a differential summary. It then calls
 * LoadSeatingLayout and checks the areas, seat statuses, seat groups and each category's
 * SeatsToAllocate. The layout plan yields the bounded theatre and sized area types, and the sales
 * plans yield plain ones. The last tests write selected seats back through the same parser and
 * reject an empty plan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.SalesServer.Client.Seating;
using visSeatingData;
using Xunit;

namespace Calrevel.Tests {
    public class SeatingTests {
        /// <summary>
        /// Shared fixtures: several tests assert exact positions and counts taken from these plans,
        /// so changing a plan means updating those tests too.
        /// </summary>
        private const string SalesPlan = "|0||2|1|STD|0|0|Y|Stalls|Parterre|2|1|A|0100000020000603000080400005|2|B|01000000A00001|2|VIP|0|0|N|Balcony|Balcon|1|3|C|01000070200009030000304000020500004|";
        private const string SofaPlan = "|0||2|1|SOF|0|0|Y|Y|Sofas|Canapes|2|1|A|01000001020000010300008104000001050000020600000207000003|2|B|0100000102000001040000010500000106000001|2|STD|0|0|Y|N|Plain|Simple|1|1|C|0100000102000001|";
        private const string LayoutPlan = "0.25|0.5|0|0|100|2|S|Sofa start|E|Sofa end|2|1|STD|10|5|80|40|2|4|Y|Stalls|Parterre|2|1|A|010020036048|2|B|015020|2|0101S0102E|0201S0202M0203E|2|STD|60|5|80|20|1|3|N|Rear|Arriere|1|1|R|017027037|0|";

        /// <summary>
        /// Arguments are passed in the order the settings constructor takes them, and tests use
        /// named arguments to set a single flag.
        /// </summary>
        private static SalesServerSeatLayoutParser Parser(string plan, string summary = null, bool seatNumbers = false, bool priorities = false, bool differential = false) {
            return new SalesServerSeatLayoutParser(new SalesServerSeatLayoutParserSettings(plan, summary, seatNumbers, priorities, differential));
        }

        /// <summary>
        /// Columns with no seat map to null, so the array shows gaps and trailing empty columns out
        /// to the area's width.
        /// </summary>
        private static SeatStatus?[] Statuses(Row row) {
            return row.Seats.Select(s => s == null ? (SeatStatus?)null : s.Status).ToArray();
        }

        [Fact]
        public void LoadsSalesSeatData() {
            Theatre theatre = Parser(SalesPlan).LoadSeatingLayout();

            // A sales plan yields a plain Theatre, not the bounded subtype that a layout plan
            // produces.
            Assert.IsNotType<TheatreWithBounds>(theatre);
            Area stalls = theatre.Areas[0];
            Assert.Equal(new object[] { 1, "STD", "Stalls", "Parterre", true, 2, 10 },
                new object[] { stalls.AreaNumber, stalls.AreaCategoryCode, stalls.AreaDescription, stalls.AreaDescriptionAlt, stalls.IsAllocatedSeating, stalls.RowCount, stalls.ColumnCount });
            Assert.Equal("A", stalls.Rows[0].PhysicalName);
            // The array has ten entries to match ColumnCount, with null for each column that holds
            // no seat.
            Assert.Equal(new SeatStatus?[] { SeatStatus.Vacant, SeatStatus.Sold, SeatStatus.Aisle, SeatStatus.Allocated, null, null, null, null, null, null }, Statuses(stalls.Rows[0]));
            // get_Seats takes a zero-based row index and then a zero-based column index.
            Assert.Equal(SeatStatus.Blocked, stalls.get_Seats(1, 9).Status);

            // The row number 3 grows the balcony past the one row its header gives; the seat with
            // status 2 is dropped.
            Area balcony = theatre.Areas[1];
            Assert.Equal(3, balcony.RowCount);
            Assert.Equal(new SeatStatus?[] { SeatStatus.Allocated, SeatStatus.NoSeatReserved, SeatStatus.Damaged, null, SeatStatus.Restricted }, Statuses(balcony.Rows[2]));
            // Same checks that the area points to the very category object held in the theatre's
            // dictionary.
            Assert.Same(theatre.AreaCategories["VIP"], balcony.AreaCategory);
            // With no summary, these counts come from the plan alone, and the summary tests below
            // add to them.
            Assert.Equal(1, theatre.AreaCategories["STD"].SeatsToAllocate);
            Assert.Equal(1, theatre.AreaCategories["VIP"].SeatsToAllocate);
        }

        [Fact]
        public void ReadsSeatNumbersWhenTheDataIncludesThem() {
            // With seatNumbers set, each seat's Id is read from the data as well, and ids and
            // statuses are checked together.
            Theatre theatre = Parser("|0||1|1|STD|0|0|Y|Stalls|Parterre|1|1|A|A1   0100000A2   0200006 A-3 0300005|", seatNumbers: true).LoadSeatingLayout();

            Row row = theatre.Areas[0].Rows[0];
            Assert.Equal(new[] { "A1", "A2", "A-3" }, row.Seats.Select(s => s.Id));
            Assert.Equal(new SeatStatus?[] { SeatStatus.Vacant, SeatStatus.Sold, SeatStatus.Allocated }, Statuses(row));
        }

        [Fact]
        public void PositionsAreBase62() {
            // "0a" is 36 and "10" is 62: lower case letters follow the capitals.
            Area area = Parser("|0||1|1|STD|0|0|Y|Stalls|Parterre|1|1|A|0a000001000000|").LoadSeatingLayout().Areas[0];

            // Position 36 lands at column index 35 and position 62 at index 61, so the highest
            // position gives a width of 62.
            Assert.Equal(62, area.ColumnCount);
            Assert.NotNull(area.get_Seats(0, 35));
            Assert.NotNull(area.get_Seats(0, 61));
        }

        [Fact]
        public void GroupsRunsOfOnePriorityIntoSofas() {
            // The priorities flag turns on grouping of seats into sofas.
            Theatre theatre = Parser(SofaPlan, priorities: true).LoadSeatingLayout();

            Area sofas = theatre.Areas[0];
            Assert.True(sofas.HasSofaSeatingEnabled);
            // S marks the start of a group, M a middle seat and E the end, and '\0' marks a seat
            // in no group.
            Assert.Equal("SM\0ESE\0", new string(sofas.Rows[0].Seats.Select(s => s.GroupType).ToArray()));
            // The aisle at seat 3 is left out and the priority change at seat 5 starts a new run.
            Seat first = sofas.get_Seats(0, 0);
            Assert.Equal(new[] { first, sofas.get_Seats(0, 1), sofas.get_Seats(0, 3) }, first.Group);
            // An aisle gets no group and does not end the run around it.
            Assert.Null(sofas.get_Seats(0, 2).Group);
            Assert.Null(sofas.get_Seats(0, 6).Group);

            // The empty place at seat 3 of row B breaks the run.
            Assert.Equal(new[] { 'S', 'E', 'S', 'M', 'E' }, sofas.Rows[1].Seats.Where(s => s != null).Select(s => s.GroupType));
            // Row B splits into a pair and a trio around the empty place.
            Assert.Equal(2, sofas.get_Seats(1, 0).Group.Count);
            Assert.Equal(3, sofas.get_Seats(1, 3).Group.Count);

            Area plain = theatre.Areas[1];
            Assert.False(plain.HasSofaSeatingEnabled);
            // The area's sofa flag is off here, so no seat gets a group even though priorities are
            // on.
            Assert.All(plain.Rows[0].Seats, s => Assert.Null(s.Group));
        }

        [Fact]
        public void LoadsLayoutData() {
            // IsType returns the cast value, which gives the later checks access to the bounds.
            TheatreWithBounds theatre = Assert.IsType<TheatreWithBounds>(Parser(LayoutPlan).LoadSeatingLayout());

            Assert.Equal(new[] { 0.25m, 0.5m, 0m, 0m, 100m },
                new[] { theatre.ScreenStart, theatre.ScreenWidth, theatre.BoundaryLeft, theatre.BoundaryTop, theatre.BoundaryRight });
            AreaWithSize stalls = Assert.IsType<AreaWithSize>(theatre.Areas[0]);
            Assert.Equal(new[] { 10f, 5f, 80f, 40f }, new[] { stalls.Top, stalls.Left, stalls.Width, stalls.Height });
            Assert.Equal(4, stalls.ColumnCount);
            Assert.Equal(new SeatStatus?[] { SeatStatus.Vacant, SeatStatus.Vacant, SeatStatus.Sold, SeatStatus.Aisle }, Statuses(stalls.Rows[0]));

            Seat a1 = stalls.get_Seats(0, 0);
            // A layout plan forms groups without the priorities flag.
            Assert.Equal(new[] { a1, stalls.get_Seats(0, 1) }, a1.Group);
            Assert.Equal('E', stalls.get_Seats(0, 1).GroupType);
            // B3 is an empty place, so the three-member group keeps two seats.
            Seat b1 = stalls.get_Seats(1, 0);
            Assert.Equal(new[] { b1, stalls.get_Seats(1, 1) }, b1.Group);
            Assert.Equal('M', stalls.get_Seats(1, 1).GroupType);

            // Both areas have category STD and so share one category.
            Assert.Single(theatre.AreaCategories);
            Assert.Same(stalls.AreaCategory, theatre.Areas[1].AreaCategory);
            Assert.Equal(4, theatre.AreaCategories["STD"].SeatsToAllocate);
        }

        [Fact]
        public void AreaSummaryAddsToSeatsToAllocate() {
            // Each code and count pair adds to the plan's counts: STD 1 + 2 = 3 and VIP 1 + 0 = 1.
            Theatre theatre = Parser(SalesPlan, "STD|2|VIP|0").LoadSeatingLayout();

            Assert.Equal(3, theatre.AreaCategories["STD"].SeatsToAllocate);
            Assert.Equal(1, theatre.AreaCategories["VIP"].SeatsToAllocate);
        }

        [Fact]
        public void AreaSummaryLooksUpOnlyCategoriesWithSeats() {
            // A zero count for an unknown code passes, but a nonzero count looks the code up and
            // throws KeyNotFoundException.
            Parser(SalesPlan, "XXX|0").LoadSeatingLayout();

            Assert.Throws<KeyNotFoundException>(() => Parser(SalesPlan, "XXX|1").LoadSeatingLayout());
        }

        [Fact]
        public void DifferentialSummaryUpdatesSeatsFirst() {
            // The totals 3 and 5 are higher than the plan counts plus the trailing pairs (1 + 1
            // and 1 + 3), so the seat updates also add to SeatsToAllocate.
            Theatre theatre = Parser(SalesPlan, "2|1|2|1|016025|2|0A0|2|1|3|037|STD|1|VIP|3", differential: true).LoadSeatingLayout();

            Area stalls = theatre.Areas[0];
            Assert.Equal(SeatStatus.Sold, stalls.get_Seats(0, 0).Status);
            Assert.Equal(SeatStatus.Allocated, stalls.get_Seats(0, 1).Status);
            // Vacant replaces the Blocked status that the plan gives this seat.
            Assert.Equal(SeatStatus.Vacant, stalls.get_Seats(1, 9).Status);
            Assert.Equal(SeatStatus.Allocated, theatre.Areas[1].get_Seats(2, 2).Status);
            Assert.Equal(3, theatre.AreaCategories["STD"].SeatsToAllocate);
            Assert.Equal(5, theatre.AreaCategories["VIP"].SeatsToAllocate);
        }

        [Fact]
        public void WritesSelectedSeats() {
            SalesServerSeatLayoutParser parser = Parser(SalesPlan);
            Theatre theatre = parser.LoadSeatingLayout();
            // With nothing selected, the output is a single separator.
            Assert.Equal("|", parser.GetSelectedSeatsString());

            theatre.AreaCategories["STD"].SelectedSeats.Add(theatre.Areas[0].get_Seats(0, 0));
            theatre.AreaCategories["VIP"].SelectedSeats.Add(theatre.Areas[1].get_Seats(2, 4));

            // Seat (0, 0) of area 1 comes out as 1|1|1 and seat (2, 4) of area 2 as 2|3|5, so the
            // area number, row and column are written one-based after each category code.
            Assert.Equal("|2|STD|1|1|1|VIP|2|3|5|", parser.GetSelectedSeatsString());
        }

        [Fact]
        public void EmptySeatPlanThrows() {
            // Assert.Throws matches the exact type, so the parser must throw a plain Exception and
            // not a subclass.
            Exception error = Assert.Throws<Exception>(() => Parser("").LoadSeatingLayout());

            Assert.Equal("Seat plan data cannot be empty.", error.Message);
        }
    }
}
